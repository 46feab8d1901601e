using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using PUBGSensor;
using SensorCore;
using SensorShared.SensorId;

namespace SensorShared
{
    /// <summary>
    /// Supplies recorded screenshots in place of live screen captures.
    /// </summary>
    public class FakeScreen
    {
        private List<string> FakeImages = new List<string>();
        public string CurrentFakeImageName = "";
        private Bitmap lastFakeImage;
        private Image lastFakeImg;
        private DateTime actualLastFakeFrame = DateTime.Now;
        

        public void Init()
        {
            if (DebugSettings.FakeMode)
            {
                if (DebugSettings.FakeFolder != null)
                {
                    DebugSettings.FakeIdx = DebugSettings.FakeStartIdx;
                    if (DebugSettings.IsFakeGame)
                    {
                        var di = new DirectoryInfo(DebugSettings.FakeFolder);

                        // Files containing "_data" are skipped. The creation-time order is
                        // replaced by the name sort below.
                        foreach (var file in di.GetFiles().OrderBy(p => p.CreationTime).Select(info => info.FullName))
                        {
                            if (!file.Contains("_data"))
                            {
                                FakeImages.Add(file);
                            }
                        }

                        FakeImages.Sort((s, s1) => s.CompareTo(s1));
                    }
                    else
                    {
                        // The fixed file is added twice, so it comes up on the first two frames.
                        FakeImages.Add(DebugSettings.FakeFile);
                        FakeImages.Add(DebugSettings.FakeFile);
                        if (Directory.Exists(DebugSettings.FakeFolder))
                        {
                            FakeImages.AddRange(Directory.GetFiles(DebugSettings.FakeFolder));
                        }
                    }
                }

                LoadFakeImage();
            }
        }

        /// <summary>
        /// Cycles through the images endlessly. This throws if the list is empty.
        /// </summary>
        public Bitmap LoadFakeImage(int retry = 0)
        {
            var fakeImageName = FakeImages[DebugSettings.FakeIdx++%FakeImages.Count];
            // Only names with at least two underscores carry a timestamp. From
            // month_day_hour_minute_second_millis the fake clock is set, in year 2017.
            if (fakeImageName.IndexOf("_", StringComparison.Ordinal) !=
                fakeImageName.LastIndexOf("_", StringComparison.Ordinal))
            {
                var split = Path.GetFileNameWithoutExtension(fakeImageName).Split('_');
                if (split.Length > 5)
                {
                    var counter = 0;
                    var month = int.Parse(split[counter++]);
                    var day = int.Parse(split[counter++]);
                    var hour = int.Parse(split[counter++]);
                    var minute = int.Parse(split[counter++]);
                    var second = int.Parse(split[counter++]);
                    var millisecond = int.Parse(split[counter++]);


                    var dt = new DateTime(2017, month, day, hour, minute, second);
                    var andAdd = dt.AddMilliseconds(millisecond);

                    var tm = andAdd - TimeGiver.GetNow;
                    if (DebugSettings.FakeActualGameSpeed)
                    {
                        var dps = (DateTime.Now - actualLastFakeFrame).TotalMilliseconds;
                        actualLastFakeFrame = DateTime.Now;
                        // Sleeps only when the recorded gap is between 0 and 1000 ms longer than
                        // the real gap, so the replay follows real game speed.
                        var fakeTime = (int)(tm.TotalMilliseconds - dps);
                        if (fakeTime > 0 && fakeTime < 1000)
                        {
                            System.Threading.Thread.Sleep(fakeTime);
                        }
                    }

                    TimeGiver.SetNow(andAdd);
                }
            }

            CurrentFakeImageName = fakeImageName;

            // The previous frame is freed here, so a caller must not keep using an earlier
            // returned bitmap.
            if (lastFakeImage != null)
            {
                lastFakeImg.Dispose();
                lastFakeImg = null;
                lastFakeImage.Dispose();
                lastFakeImage = null;
            }


            lastFakeImg = Image.FromFile(fakeImageName);
            lastFakeImage = new Bitmap(lastFakeImg);


            return lastFakeImage;
        }
    }
}
