namespace SensorShared
{
    //Container for label strings.
    public class SensorI18n
    {
        public static string CouldNotAccessAutostart = "Could not enable autostart. Most likely your antivirus blocked the sensor.";
    }
}
