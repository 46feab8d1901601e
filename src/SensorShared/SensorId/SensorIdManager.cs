using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using SensorCore;
using SensorShared.NetworkCore;

namespace SensorShared.SensorId
{
    public class SensorIdManager
    {
        public static SensorIdManager Instance = new SensorIdManager();

        public static SensorIdData SensorId { get; set; }

        private string SensorFileNameOld => Directories.AppData + "\\sensor_id_dev.dat";

        private string SensorFileName =>
            Directories.AppData + "\\sensor_id" + ReleaseSettings.DeploymentPrefix + ".dat";

        /// <summary>
        /// A sensor with no loaded data, or a token shorter than 3 characters, needs activation.
        /// </summary>
        public bool RequiresActivation => SensorId == null || SensorId.Uuid.Length < 3;

        public void Init()
        {
            // The old file is deleted before it is parsed. If parsing fails, the data is lost and
            // loading moves on to the current file.
            if (File.Exists(SensorFileNameOld))
            {
                try
                {
                    Logging.Info("Converting old sensor data");
                    var oldLines = File.ReadAllLines(SensorFileNameOld);
                    File.Delete(SensorFileNameOld);
                    // The converted data is saved to the current file, which the next start loads.
                    SetActivated(new SensorIdData {Digits = oldLines[0], Uuid = oldLines[1], AccountId = oldLines[2]});
                    return;
                }
                catch (Exception e)
                {
                    Logging.Error("error in old data conversion", e);
                }
            }

            if (File.Exists(SensorFileName))
            {
                try
                {
                    var lines = File.ReadAllLines(SensorFileName);
                    // A file with fewer than three lines throws, and SensorId keeps its earlier
                    // value.
                    SensorId = new SensorIdData {Digits = lines[0], Uuid = lines[1], AccountId = lines[2]};
                }
                catch (Exception e)
                {
                    Logging.Error("Error in Loading sensor id settings", e);
                }
            }
            else
            {
                SensorId = null;
            }

            // Without real activation, a test id is used and all requests get an empty "{}" OK
            // reply.
            if (!ReleaseSettings.RequiresActivation)
            {
                Logging.Info("using test activation instead of real activation");
                SensorId = new SensorIdData {AccountId = "Test", Digits = "Test", Uuid = "test"};
                SensorNetworkCore.SetFakePost((uri, s) =>
                    new HttpResponseMessage(HttpStatusCode.OK) {Content = new StringContent("{}")});
                SensorNetworkCore.SetFakeGet(uri =>
                    new HttpResponseMessage(HttpStatusCode.OK) {Content = new StringContent("{}")});
            }
        }

        public void SetActivated(SensorIdData sensorId)
        {
            SensorId = sensorId;
            // Keeps the three-line format that Init reads back.
            File.WriteAllLines(SensorFileName,
                new List<string> {sensorId.Digits, sensorId.Uuid, sensorId.AccountId});
        }

        public static string GetSensorId()
        {
            if (Instance != null && SensorId != null)
                return SensorId.Uuid;
            return null;
        }

        /// <summary>
        /// Deletes the saved id so that the next start asks for activation again.
        /// </summary>
        public void ResetCauseOfUnauth()
        {
            File.Delete(SensorFileName);
            SensorId = null;
        }

        public static string GetAccountId()
        {
            if (Instance != null && SensorId != null)
                return SensorId.AccountId;
            return null;
        }
    }
}
