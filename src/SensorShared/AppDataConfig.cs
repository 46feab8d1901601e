using System;
using System.Collections.Generic;
using System.IO;
using SensorCore;
using SensorSystem;

namespace SensorShared
{
    public class AppDataConfig
    {
        public static AppDataConfig Instance;
        public bool IsFirstStart;
        public string DeviceId;
        public bool _alternateRecognitionMode = false;

        /// <summary>
        /// If the config cannot be read, autostart falls back to on and the autostart and
        /// first-start steps still run.
        /// </summary>
        public AppDataConfig()
        {
            try
            {
                LoadFromFile();
                SetCorrectAutoStartValue();
                CheckForFirstStart();
            }
            catch (Exception e)
            {
                Logging.Error("could not load appdataConfig", e);
                _enableAutoStart = true;
                SetCorrectAutoStartValue();
                CheckForFirstStart();
            }
        }

        /// <summary>
        /// A missing or too-short DeviceId means first start. A new GUID is then saved at once, so
        /// the next launch is not a first start.
        /// </summary>
        private void CheckForFirstStart()
        {
            IsFirstStart = DeviceId == null;
            if (DeviceId == null)
            {
                DeviceId = Guid.NewGuid().ToString();
                SaveToFile();
            }
        }

        /// <summary>
        /// Writes key=value lines that LoadFromFile reads back. Unknown keys in the file are lost.
        /// </summary>
        public void SaveToFile()
        {
            Directories.EnsureExistance(Directories.AppData);
            File.WriteAllText(FileName,
                "EnableAutoStart=" + EnableAutoStart.ToString().ToLower() +
                "\nDeviceId=" + DeviceId + "\nAlternateRecognition=" + _alternateRecognitionMode.ToString().ToLower()+"\n");
        }

        /// <summary>
        /// Lines are split at the first "=" and unknown keys are ignored. A DeviceId of 10
        /// characters or fewer is rejected, which leads to a new one.
        /// </summary>
        private void LoadFromFile()
        {
            if (File.Exists(FileName))
            {
                var lines = File.ReadAllLines(FileName);
                _alternateRecognitionMode = false;
                var map = new Dictionary<string, Action<string>>();
                map.Add("EnableAutoStart", (value) => {
                     _enableAutoStart =  value.ToLower() == "true";
                });
                map.Add("DeviceId", (value) => {
                    if(value.Length>10)
                    DeviceId = value;
                });
                map.Add("AlternateRecognition", (value) => {
                    _alternateRecognitionMode = value.Trim().ToLower() == "true";
                });
                foreach (var t in lines)
                {
                    if (t.Contains("="))
                    {
                        var str = t.Substring(0, t.IndexOf("=", StringComparison.CurrentCulture));
                        var str2 = t.Substring(t.IndexOf("=", StringComparison.CurrentCulture) + 1);
                        str = str.Trim();
                        str2 = str2.Trim();
                        if (map.ContainsKey(str))
                        {
                            map[str].Invoke(str2);
                        }
                    }
                }
            }
        }

        private string FileName => Directories.AppData + "config.cfg";
        private bool _enableAutoStart = true;
        public bool EnableAutoStart
        {
            get { return _enableAutoStart; }
            // Setting the value updates the registry and the file at once.
            set
            {
                _enableAutoStart = value;
                SetCorrectAutoStartValue();
                SaveToFile();
            }
        }

        public bool AlternateRecognitionMode
        {
            get { return _alternateRecognitionMode; }
            set
            {
                _alternateRecognitionMode = value;
                // This also switches SystemAnalyzer mode. Loading from file only sets the field
                // and leaves that mode unchanged.
                if (_alternateRecognitionMode)
                {
                    SystemAnalyzer.NotWindows10Mode = true;
                    Logging.Info("Enabled alternate recognition mode");
                }
                else
                {
                    Logging.Info("Disabled alternate recognition mode");
                    SystemAnalyzer.NotWindows10Mode = false;
                }
                SaveToFile();
            }
        }

        /// <summary>
        /// Writes the registry entry to match EnableAutoStart, and shows an error box on failure.
        /// </summary>
        private void SetCorrectAutoStartValue()
        {
            var setAutoStartSucessfull = RunAtStartup.RegisterInStartup("EvdeNexSensor", EnableAutoStart);
            if (!setAutoStartSucessfull)
            {
                MainApplication.ShowErrorMessageBox(SensorI18n.CouldNotAccessAutostart);
            }
        }
    }
}
