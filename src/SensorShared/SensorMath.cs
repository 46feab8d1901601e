using SensorShared;

namespace SensorShared
{
    public class SensorMath
    {
        /// <summary>
        /// Brings a negative value into [0, modval) for a positive modval. For example -30 with 360
        /// gives 330.
        /// </summary>
        public static float ModWithNegative(float val, float modval)
        {
            while (val < modval)
            {
                val += modval;
            }

            return val % modval;
        }
    }
}
