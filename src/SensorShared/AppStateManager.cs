namespace SensorShared
{
    /// <summary>
    /// Static flags for the app's state at startup.
    /// </summary>
    public class AppStateManager
    {
        public static bool IsStartAfterInstall { get; set; }

        public static bool IsOldVersionStillInstalled { get; set; }
    }
}
