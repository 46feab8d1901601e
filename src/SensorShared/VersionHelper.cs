using System.Windows.Forms;

namespace SensorShared
{
    public static class VersionHelper
    {
        public static string Version => Application.ProductVersion;

        /// <summary>
        /// The title is built from the assembly's product version.
        /// </summary>
        public static string FullTitle => "Sensor Beta " + Version;
    }
}
