using System;
using PUBGSensor;

namespace SensorShared
{
    public class TimeGiver
    {
        private static DateTime forcedNow = DateTime.MinValue;

        /// <summary>
        /// In fake-game replay this returns the time from the last frame. Before any frame it
        /// returns today plus FakeIdx seconds.
        /// </summary>
        public static DateTime GetNow
        {
            get
            {
                if (DebugSettings.IsFakeGame && DebugSettings.FakeMode)
                {
                    if (forcedNow != DateTime.MinValue)
                    {
                        return forcedNow;
                    }
                    return DateTime.Today.AddSeconds(DebugSettings.FakeIdx);
                }
                return DateTime.Now;
            }
        }

        public static void SetNow(DateTime addMilliseconds)
        {
            forcedNow = addMilliseconds;
        }
    }
}
