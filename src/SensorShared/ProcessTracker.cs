namespace SensorShared
{
    /// <summary>
    /// Holds no state or behavior.
    /// </summary>
    public class ProcessTracker
    {
        public ProcessTracker()
        {
        }
    }
}
