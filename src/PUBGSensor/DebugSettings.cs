using SensorShared;

namespace PUBGSensor
{
    public class DebugSettings
    {
        public static bool FakeMode = SensorCore.ReleaseSettings.IsRealDebugVersion;
        public static double TimeFactor => 1;
        public static bool IsFakeGame = SensorCore.ReleaseSettings.IsRealDebugVersion;

        /// <summary>
        /// The "&amp;&amp; false" keeps this off even in full debug mode, so full debug mode alone
        /// does not turn it on.
        /// </summary>
        public static bool BrightnessLineDetectionDebug { get; set; } =
            SensorCore.ReleaseSettings.FullDebugMode && false;

        public static bool BrightnessQuadrantDetectionDebug { get; set; } =
            SensorCore.ReleaseSettings.FullDebugMode && false;

        public static bool FakeActualGameSpeed = false;
        /// <summary>
        /// Because of "|| true" this is always true.
        /// </summary>
        public static bool ForceDownload = !SensorCore.ReleaseSettings.IsRealDebugVersion || true;
        public static bool CompileMap = false;

        /// <summary>
        /// Circle debugging runs only in full debug mode while replaying a real capture, never in
        /// fake-game mode.
        /// </summary>
        public static bool MapCircleDetectionDebug => SensorCore.ReleaseSettings.FullDebugMode && !IsFakeGame;

        public static int FakeStartIdx = 0;
        public static string FakeFile = @"C:\dev\workspace\pubg\good\111.jpg";
        public static int FakeTimePerFrameInMs = 10000;
        public static int FakeGameTimePerFrameInMs = 50;
        public static string FakeFolder = @"C:\dev\workspace\pubg\games\okt_sample_2";

        public static string MapFileName { get; set; } = @"C:\dev\workspace\pubg\map.png";

        public static bool ShapeDebug = false;
        public static bool AllowStoreScreenshots = true;
        public static bool ScreenshotStorageEnabled = false;

        public static bool MapIndexColorDebug { get; set; } = false;

        public static bool DisableBadCheck { get; set; } = false;


        public static bool FullDebugImage { get; set; } = SensorCore.ReleaseSettings.IsRealDebugVersion;
        public static string CurrentFakeImageName { get; set; }


        public static bool FullCircleDebugEnsure => FullDebugImage && false;
        public static bool FullCircleDebugDisplayLineHits => FullDebugImage && false;
        public static double TestCaseResendTime = -1;

        public static int TimeBetweenProcessEnumInMs => 10000;
        public static bool CircleIdentificationDebug = SensorCore.ReleaseSettings.FullDebugMode && false;

        public static double TimeBetweenForcedGcInSec = 5;

        public static int FakeIdx = 0;

        /// <summary>
        /// In fake-game mode every frame counts as exactly one second, whatever the measured gap.
        /// Otherwise the gap is taken as milliseconds, so 2500 gives 2.5 seconds.
        /// </summary>
        public static float GetTimeDifInSec(int timeDif)
        {
            if (IsFakeGame)
                return 1f;
            return timeDif / 1000f;
        }
    }
}
