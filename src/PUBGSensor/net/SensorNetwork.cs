using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PUBGSensor;
using SensorShared;
using SensorShared.NetworkCore;
using SensorShared.SensorId;

namespace PUBGSensor.net
{
    public class SensorNetwork
    {
        /// <summary>
        /// Both base fields are built from the deployment prefix, so every endpoint follows the
        /// current deployment.
        /// </summary>
        public static Uri BaseAddress = new Uri("https://api" + SensorCore.ReleaseSettings.DeploymentPrefix + ".sensorstats.example/");
        public static string ServerUrl = "https://api" + SensorCore.ReleaseSettings.DeploymentPrefix + ".sensorstats.example/";
        public static string CreateSensorUrl = ServerUrl + "api/sensor";
        /// <summary>
        /// "$sensorId" is a placeholder that ReplaceUrl fills in just before each request.
        /// </summary>
        public static string InfoUrl = ServerUrl + "api/live/?sensor_id=$sensorId";
        public static string IsSensorActivatedUrl = ServerUrl + "api/sensor/?sensor_id=$sensorId";
        public static string SpawnUrl = ServerUrl + "api/spawns/?sensor_id=$sensorId";
        public static string UploadReplayUrl = ServerUrl + "api/replays/?sensor_id=$sensorId";

        public static string VersionBase = "https://sensorstats.example/";
        public static string VersionUrl =  "https://sensorstats.example/sensor/sensorVersion.json";

        /// <summary>
        /// async void: callers cannot await it or see failures. PostSensorJson logs errors and
        /// swallows them.
        /// </summary>
        public static async void SendSpwan(int x, int y, string type, float timeSinceLand, float timeSinceJumpOut)
        {

            var d = new JObject
            {
                ["x"] = x,
                ["y"] = y,
                ["map_id"] = 1,
                ["land_time"] = timeSinceLand,
                ["jump_time"] = timeSinceJumpOut,
                ["type"] = type
            };
            await PostSensorJson(SpawnUrl, new JObject
            {
                ["spawn"] = d
            });
        }

        /// <summary>
        /// Unlike the JSON posts, this does not catch exceptions, so network errors reach the
        /// caller.
        /// </summary>
        public static async Task<bool> SendReplayData(byte[] data)
        {
            var result = await SensorNetworkCore.PostFile(new Uri(ReplaceUrl(UploadReplayUrl)), new Dictionary<string, string>(), data, "file");
            return result.IsSuccessStatusCode;
        }

        /// <summary>
        /// Changes the given object: it adds "temp", a string copy of the object with last_update
        /// set to the current Unix time in milliseconds. The copy is parsed before "temp" is added,
        /// so "temp" never nests itself.
        /// </summary>
        public static JObject GetFullLiveJson(JObject makeRelative)
        {
            var timeIt = JObject.Parse(makeRelative + "");
            timeIt["last_update"] = (long)DateTime.Now.ToUniversalTime().Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
            makeRelative["temp"] = timeIt + "";
            return new JObject
            {
                ["live"] = makeRelative
            };
        }

        public static async void SendInfo(JObject makeRelative)
        {
            await PostSensorJson(InfoUrl, makeRelative);
        }

        /// <summary>
        /// Registers a new sensor and returns its code and token. Throws on a non-success status,
        /// so callers must handle failure.
        /// </summary>
        public static async Task<SensorIdData> CreateSensor()
        {

            SensorCore.Logging.Trace("PostSensorJson");
            var res = await SensorNetworkCore.PostJson(new Uri(CreateSensorUrl), "");
            if (res.IsSuccessStatusCode)
            {
                var postJson = await res.Content.ReadAsStringAsync();
                if (postJson != null)
                {
                    var jsonObject = JObject.Parse(postJson);
                    var sen = ((JObject) jsonObject["sensor"]);
                    var token = (string) sen["token"];
                    return new SensorIdData() {Digits = (string) sen["code"], Uuid = token};
                }
            }

            throw new Exception(res.StatusCode+" "+res.ToString());
        }

        public static bool IsUnauthorized { get; set; } = false;

        /// <summary>
        /// Returns null when the sensor is not activated, on a missing or malformed reply, or when
        /// the request failed. A null reply makes the cast below throw, and that is logged here.
        /// </summary>
        public static async Task<SensorIdData> IsSensorActivated()
        {
            var res = await GetSensorJson(IsSensorActivatedUrl);
            try
            {
                var sen = ((JObject) res["sensor"]);
                if (sen["activated"] != null && (bool) sen["activated"])
                {
                    var sid = new SensorIdData()
                    {
                        Uuid = (string) sen["token"]
                    };
                    if (sen["user"] != null)
                    {
                        sid.AccountId = (string) ((JObject)sen["user"])["uid"];
                    }
                    return sid;
                }
            }
            catch (Exception e)
            {
                SensorCore.Logging.Error("IsSensorActivated failed", e);
            }

            return null;
        }

        /// <summary>
        /// Returns null on any error. Sets IsUnauthorized when the error status is 401 and clears
        /// it on any reply without an error. Other errors leave it unchanged.
        /// </summary>
        private static async Task<JObject> PostSensorJson(string url, object json)
        {
            SensorCore.Logging.Trace("PostSensorJson");

            var logUrl = url;
            url = ReplaceUrl(url);
            try
            {
                var postJsonResult = await SensorNetworkCore.PostJson(new Uri(url), json.ToString());
                if(SensorCore.Logging.IsTraceEnabled)
                    SensorCore.Logging.Trace("PostSensorJson finished "+logUrl+" "+json);
                var postJson = await postJsonResult.Content.ReadAsStringAsync();
                if (postJson != null)
                {
                    var jsonObject = JObject.Parse(postJson);
                    if (jsonObject["error"] != null)
                    {
                        // Throws if "error" has no status, and the catch below turns that into a
                        // null result.
                        if ((int) ((JObject) jsonObject["error"])["status"] == 401)
                        {
                            IsUnauthorized = true;
                        }
                    }
                    else
                    {
                        IsUnauthorized = false;
                    }

                    return jsonObject;
                }
            }
            catch (Exception e)
            {
                SensorCore.Logging.Error("PostSensorJson ", e);
            }

            return null;
        }


        /// <summary>
        /// With no sensor id loaded the placeholder becomes empty.
        /// </summary>
        private static string ReplaceUrl(string url)
        {
            return url.Replace("$sensorId", SensorIdManager.GetSensorId());
        }

        private static async Task<JObject> GetSensorJson(string url)
        {
            try
            {
                SensorCore.Logging.Trace("GetSensorJson");

                url = ReplaceUrl(url);
                var postJsonResult = await SensorNetworkCore.GetJson(new Uri(url));
                SensorCore.Logging.Trace("GetSensorJson finished");

                var getJson = await postJsonResult.Content.ReadAsStringAsync();
                if (getJson != null)
                {
                    var jsonObject = JObject.Parse(getJson);
                    return jsonObject;
                }
            }
            catch (Exception e)
            {
                SensorCore.Logging.Error("GetSensorJson ", e);
            }

            return null;
        }
    }
}
