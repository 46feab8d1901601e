using Newtonsoft.Json.Linq;
using SensorShared;
using SensorShared.Integrations.Amplitude;
using SensorShared.SensorId;

namespace PUBGSensor.Amplitude
{
    public class SensorAmplitude
    {
        /// <summary>
        /// These user properties are shared by every event; Init sets app_version, and
        /// SetUserProperty adds more later.
        /// </summary>
        private static JObject _userProperties = new JObject();

        public static void Init(string amplitudeId, string instanceDeviceId)
        {
            _userProperties["app_version"] = VersionHelper.Version;
            AmpltideConnection.Init(amplitudeId, null, instanceDeviceId);
        }

        public static void SetUserProperty(string key, string value)
        {
            _userProperties[key] = value;
        }

        public static void MatchStart()
        {
            AmpltideConnection.SendEventAndIgnoreResult("Match Start", GetStdSensorJson(), _userProperties);
        }

        public static void MatchEnded()
        {
            AmpltideConnection.SendEventAndIgnoreResult("Match End", GetStdSensorJson(), _userProperties);
        }

        public static void PlaneJump()
        {
            AmpltideConnection.SendEventAndIgnoreResult("Plane Jump", GetStdSensorJson(), _userProperties);
        }

        public static void SensorStart()
        {
            AmpltideConnection.SendEventAndIgnoreResult("Sensor Start", GetStdSensorJson(), _userProperties);
        }

        /// <summary>
        /// Sets the account as the user id as a side effect, so events after activation carry it.
        /// </summary>
        private static JObject GetStdSensorJson()
        {
            if (SensorIdManager.GetAccountId() != null)
            {
                AmpltideConnection.Instance.UserId = SensorIdManager.GetAccountId();
            }
            return new JObject()
            {
                ["sensor_id"] = SensorIdManager.GetSensorId()
            };
        }

        /// <summary>
        /// autostartEnabled is not sent.
        /// </summary>
        public static void SensorInstalled(bool autostartEnabled)
        {
            AmpltideConnection.SendEventAndIgnoreResult("Sensor Installed", null, _userProperties);
        }

        public static void SensorActivationCanceled()
        {
            // Sent without user properties.
            AmpltideConnection.SendEventAndIgnoreResult("Sensor Activation Canceled", null);
        }
    }
}
