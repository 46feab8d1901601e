using System;
using System.IO;

namespace SensorCore
{
    public class Directories
    {
        /// <summary>
        /// The sensor's folder under the user's application data, ending in a separator.
        /// </summary>
        public static string AppData =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Sensor") +
            Path.DirectorySeparatorChar;

        public static void EnsureExistance(string path)
        {
            Directory.CreateDirectory(path);
        }
    }
}
