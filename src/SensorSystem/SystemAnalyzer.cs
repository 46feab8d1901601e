namespace SensorSystem
{
    public class SystemAnalyzer
    {
        /// <summary>
        /// Alternate recognition for systems other than Windows 10; AppDataConfig switches it.
        /// </summary>
        public static bool NotWindows10Mode = false;
    }
}
