using System;
using System.Threading;
using Newtonsoft.Json.Linq;
using SensorCore;
using SensorShared.NetworkCore;

namespace SensorShared.Integrations.Amplitude
{
    /// <summary>
    /// Sends analytics events to the analytics service's HTTP API.
    /// </summary>
    public class AmpltideConnection
    {
        public static string ApiUrl = "https://api2.amplitude.com/2/httpapi";

        /// <summary>
        /// Set by Init; SendEventAndIgnoreResult reads it without a null check, so Init must run
        /// first.
        /// </summary>
        public static AmpltideConnection Instance;

        private readonly string _apiKey;
        private readonly string _deviceId;

        /// <summary>
        /// Settable, so an account can be attached later; events built after the change carry the
        /// new value.
        /// </summary>
        public string UserId { get; set; }

        private AmpltideConnection(string apiKey, string userId, string deviceId)
        {
            _apiKey = apiKey;
            UserId = userId;
            _deviceId = deviceId;
        }

        public static void Init(string apiKey, string userId, string deviceId)
        {
            Instance = new AmpltideConnection(apiKey, userId, deviceId);
        }

        /// <summary>
        /// Posts the event on a foreground thread, so an event sent just before the program ends
        /// still goes out. Failures are logged, the reply is ignored.
        /// </summary>
        public static void SendEventAndIgnoreResult(string eventType, JObject eventProperties,
            JObject userProperties = null)
        {
            // Built on the calling thread, so user id and time are taken when the call is made,
            // not when the thread runs.
            var json = new JObject
            {
                ["api_key"] = Instance._apiKey,
                ["events"] = new JArray
                {
                    new JObject
                    {
                        ["event_type"] = eventType,
                        ["user_id"] = Instance.UserId,
                        ["device_id"] = Instance._deviceId,
                        ["time"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                        ["event_properties"] = eventProperties,
                        ["user_properties"] = userProperties
                    }
                }
            }.ToString();
            // Each call starts its own thread, so events may reach the server in any order.
            new Thread(() =>
            {
                try
                {
                    // Wait wraps a failed post in an AggregateException, which the catch below
                    // logs.
                    SensorNetworkCore.PostJson(new Uri(ApiUrl), json).Wait();
                }
                catch (Exception e)
                {
                    Logging.Error("could not send event " + eventType, e);
                }
            }).Start();
        }
    }
}
