namespace SensorShared.SensorId
{
    /// <summary>
    /// Digits is the code shown to the user, Uuid the token used in URLs, and AccountId the linked
    /// user.
    /// </summary>
    public class SensorIdData
    {
        public string Digits;
        public string Uuid;
        public string AccountId;
    }
}
