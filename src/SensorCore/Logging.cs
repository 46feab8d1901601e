using System;

namespace SensorCore
{
    /// <summary>
    /// Writes each message with its time and level to the console.
    /// </summary>
    public class Logging
    {
        /// <summary>
        /// Off by default, so Trace writes nothing until this is set; every other level always
        /// writes.
        /// </summary>
        public static bool IsTraceEnabled { get; set; } = false;

        public static void Trace(string message)
        {
            if (IsTraceEnabled)
            {
                Write("TRACE", message);
            }
        }

        public static void Debug(string message)
        {
            Write("DEBUG", message);
        }

        public static void Info(string message)
        {
            Write("INFO", message);
        }

        public static void Warn(string message)
        {
            Write("WARN", message);
        }

        public static void Error(string message, Exception e)
        {
            // The exception is appended through its ToString, so the log line carries its type,
            // message and stack trace.
            Write("ERROR", message + " " + e);
        }

        private static void Write(string level, string message)
        {
            // Local time to the millisecond, so lines written within one second still show their
            // order.
            Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + message);
        }
    }
}
