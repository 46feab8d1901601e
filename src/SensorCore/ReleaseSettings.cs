using System;

namespace SensorCore
{
    /// <summary>
    /// Settings that differ between release and debug builds. Static fields, so a test can switch
    /// them.
    /// </summary>
    public class ReleaseSettings
    {
        public static bool IsRealDebugVersion = false;
        public static bool FullDebugMode = false;

        /// <summary>
        /// Empty for the live deployment; it is part of the server address and the sensor file name.
        /// </summary>
        public static string DeploymentPrefix = "";

        public static bool RequiresActivation = true;

        public static string AmplitudeApiKey = "sensor-amplitude-key";

        /// <summary>
        /// When set, such as http://127.0.0.1:8765/, every request goes to this server with its own
        /// path and query.
        /// </summary>
        public static string ServerOverride = Environment.GetEnvironmentVariable("SENSOR_SERVER");
    }
}
