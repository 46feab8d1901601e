using System.Drawing;
using System.Drawing.Imaging;
using PUBGSensor;
using PUBGSensor.Common.SensorMath;
using SensorShared;
using Xunit;

public class MathAndReplayTests
{
    [Fact]
    public void CircleThroughThreePointsAndNoneThroughALine()
    {
        // Centre (1,1) is √2 from all three points.
        Assert.True(CircleByPoints.CircleFromPoints(new Point(0, 0), new Point(2, 0), new Point(0, 2), out var x, out var y, out var r));
        Assert.Equal((1f, 1f), (x, y));
        Assert.Equal(Math.Sqrt(2), r, 4);
        // Collinear points have no circle: false, and all outputs are 0.
        Assert.False(CircleByPoints.CircleFromPoints(new Point(0, 0), new Point(1, 1), new Point(2, 2), out x, out y, out r));
        Assert.Equal((0f, 0f, 0f), (x, y, r));
    }

    [Fact]
    public void RegressionLineAndItsFallbackForAVerticalLine()
    {
        LinearRegression.CalculateRegressionLine(new List<PointF> {new PointF(0, 1), new PointF(1, 3), new PointF(2, 5)},
            out var rsquared, out var intercept, out var slope);
        // The points lie exactly on y = 1 + 2x, so r² is 1.
        Assert.Equal((1.0, 1.0, 2.0), (Math.Round(rsquared, 6), Math.Round(intercept, 6), Math.Round(slope, 6)));
        // Both points share x 3, a vertical line; the fallback gives intercept 0 and slope 1.
        LinearRegression.CalculateRegressionLineAndRemoveBadValues(new List<PointF> {new PointF(3, 1), new PointF(3, 7)},
            out intercept, out slope);
        Assert.Equal((0.0, 1.0), (intercept, slope));
    }

    [Fact]
    public void ModWithNegativeWrapsIntoTheRange()
    {
        // C# % would give −30 here; the result is wrapped to 330.
        Assert.Equal(330f, SensorMath.ModWithNegative(-30, 360));
        Assert.Equal(40f, SensorMath.ModWithNegative(400, 360));
    }

    [Fact]
    public void ReplayCyclesThroughRecordedFramesAndSetsTheFakeClock()
    {
        var dir = Path.Combine(Path.GetTempPath(), "sensor-tests", Guid.NewGuid().ToString());
        Directory.CreateDirectory(dir);
        // Names give month, day, hour, minute, second and milliseconds. frame_data.png does not
        // fit that pattern and is never shown: the frames go red, lime, red.
        var frames = new[] {("01_02_03_04_05_600.png", Color.Red), ("01_02_03_04_06_100.png", Color.Lime), ("frame_data.png", Color.Blue)};
        foreach (var (name, color) in frames)
        {
            using (var b = new Bitmap(2, 2, PixelFormat.Format32bppArgb))
            {
                b.SetPixel(0, 0, color);
                b.Save(Path.Combine(dir, name), ImageFormat.Png);
            }
        }
        DebugSettings.FakeMode = DebugSettings.IsFakeGame = true;
        DebugSettings.FakeFolder = dir;
        try
        {
            var screen = new FakeScreen();
            screen.Init();
            // Init shows the first frame and sets the fake clock from its name; each LoadFakeImage
            // moves to the next and wraps.
            Assert.EndsWith(frames[0].Item1, screen.CurrentFakeImageName);
            Assert.Equal(new DateTime(2017, 1, 2, 3, 4, 5, 600), TimeGiver.GetNow);
            Assert.Equal(Color.Lime.ToArgb(), screen.LoadFakeImage().GetPixel(0, 0).ToArgb());
            Assert.Equal(new DateTime(2017, 1, 2, 3, 4, 6, 100), TimeGiver.GetNow);
            Assert.Equal(Color.Red.ToArgb(), screen.LoadFakeImage().GetPixel(0, 0).ToArgb());
            // The same 2500 ms give 1 s in fake mode and 2.5 s outside it.
            Assert.Equal(1f, DebugSettings.GetTimeDifInSec(2500));
        }
        finally
        {
            DebugSettings.FakeMode = DebugSettings.IsFakeGame = false;
        }
        Assert.Equal(2.5f, DebugSettings.GetTimeDifInSec(2500));
        Assert.NotEqual(new DateTime(2017, 1, 2, 3, 4, 5, 600), TimeGiver.GetNow);
    }

    [Fact]
    public void TitleCarriesTheProductVersion()
    {
        Assert.Equal("Sensor Beta " + typeof(VersionHelper).Assembly.GetName().Version.ToString(3), VersionHelper.FullTitle);
    }
}
