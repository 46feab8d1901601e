using System.Drawing;
using System.Drawing.Imaging;
using SensorCore;
using SensorShared.Analyzer;
using SensorShared.Analyzer.img;
using SensorShared.ScreenStates;
using Xunit;

public class AnalyzerTests
{
    /// <summary>
    /// HSV of this red: max 200, min 50, delta 150; hue = 60·(100−50)/150 = 20, saturation =
    /// 150/200 = 0.75, brightness = 200/255.
    /// </summary>
    private static readonly Color Red = Color.FromArgb(200, 100, 50);
    /// <summary>
    /// Fits exactly the red above and nothing else in these tests.
    /// </summary>
    private static readonly SimpleColorTester RedTester = new SimpleColorTester(200, 200, 100, 100, 50, 50);
    private static readonly SimpleColorTester WhiteTester = new SimpleColorTester(255, 255, 255, 255, 255, 255);
    /// <summary>
    /// An empty combined tester fits every pixel, so its inverse fits none.
    /// </summary>
    private static readonly ColorTester Never = new InverseColorTester(new CombinedColorTester(new List<ColorTester>()));

    /// <summary>
    /// A black bitmap with the given pixels set, begun in a new analyzer.
    /// </summary>
    private static BitmapAnalyzer Analyze(int width, int height, params (int x, int y, Color c)[] pixels)
    {
        // 32 bits with alpha, so the colours set here read back exactly.
        var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
        using (var g = Graphics.FromImage(bitmap))
        {
            g.Clear(Color.Black);
        }
        foreach (var p in pixels)
        {
            bitmap.SetPixel(p.x, p.y, p.c);
        }
        var analyzer = new BitmapAnalyzer();
        analyzer.Begin(bitmap);
        return analyzer;
    }

    /// <summary>
    /// Red on row 5 at x 2 to 6: Range(2, 5) gives 2, 3, 4, 5, 6.
    /// </summary>
    private static BitmapAnalyzer RedLine() =>
        Analyze(10, 10, Enumerable.Range(2, 5).Select(x => (x, 5, Red)).ToArray());

    [Fact]
    public void ReadsPixelsAndTracesLines()
    {
        var a = RedLine();
        var hsv = a.GetFullColor(3, 5);
        Assert.Equal((200, 100, 50), (hsv.R, hsv.G, hsv.B));
        Assert.Equal(20f, hsv.Hue, 3);
        Assert.Equal(0.75f, hsv.Saturation, 3);
        Assert.Equal(200 / 255f, hsv.Brightness, 3);
        Assert.Equal(Color.FromArgb(255, 200, 100, 50), a.GetColorWithAlpha(3, 5));
        // Combined colour is R+G+B: 200+100+50 = 350.
        Assert.Equal(350, a.GetCombinedColor(3, 5));
        Assert.Equal(100, a.GetGreen(3, 5));
        Assert.Equal(100, a.GetAverageGreen(2, 5, 5, 1));
        Assert.Equal(100f, a.GetGreyNessDifference(3, 5));

        // Outside the image: black, and Aqua with alpha.
        Assert.Same(ColorCache.NotFound, a.GetFullColor(-1, 0));
        Assert.Equal(0, a.GetCombinedColor(10, 0));
        Assert.Equal(Color.Aqua, a.GetColorWithAlpha(0, 10));

        // Counts the five red pixels from x 6 down to 2 and stops at the black one at x 1.
        Assert.Equal(5, a.TraceXLineRightToLeftWithCombinedColor(6, 5, 0, c => c > 0));
        // From y 9 up, rows 9, 8, 7 and 6 are black; row 5 is red at x 3.
        Assert.Equal(4, a.TraceYLineBottomToTopWithCombinedColor(3, 9, 0, c => c == 0));
        Assert.Equal(1, a.TraceLineUntilCombinedChange(0, 5, 1, 0, 10, (n, c, x, y) => n != c));
        // Row 0 is all black, so nothing changes and the limit of 10 comes back.
        Assert.Equal(10, a.TraceLineUntilCombinedChange(0, 0, 1, 0, 10, (n, c, x, y) => n != c));
        Assert.Equal(2, a.TraceLineUntilPositionComparator(0, 0, 1, 1, 10, (x, y) => x == 3));
        Assert.Equal(1, a.TraceLineUntil(0, 5, 1, 0, 10, (x, y, px, py) => a.GetCombinedColor(x, y) > 0));
        Assert.True(a.IsBrighterThenSurrounding(3, 5, 0, 1));
    }

    [Fact]
    public void CountsAndComparesAreas()
    {
        var a = RedLine();
        // The five red pixels pass a count of 4 but not of 5.
        Assert.True(a.CountColor(0, 10, 0, 10, RedTester, 4));
        Assert.False(a.CountColor(0, 10, 0, 10, RedTester, 5));
        Assert.Equal(1f, a.CountRectCompare(2, 5, 6, 5, 1, 1, c => c > 0));
        // x 0 to 9 is ten pixels, five of them red: 5/10 = 0.5.
        Assert.Equal(0.5f, a.CountRectCompare(0, 5, 9, 5, 1, 1, c => c > 0));
        // x 2 to 6 on row 5 is all red; starting at x 1 takes in a black pixel.
        Assert.True(a.AllColorsFit(2, 5, 7, 6, RedTester));
        Assert.False(a.AllColorsFit(1, 5, 7, 6, RedTester));
    }

    [Fact]
    public void ShrinksToAScaledImageOnlyWhenBothSidesShrinkAlike()
    {
        // A white block w by h in the top-left corner of a black 100×100 image.
        Func<int, int, BitmapAnalyzer> lit = (w, h) => Analyze(100, 100,
            (from x in Enumerable.Range(0, w) from y in Enumerable.Range(0, h) select (x, y, Color.White)).ToArray());
        var scaled = lit(75, 75);
        scaled.AdaptToScaledImage();
        Assert.Equal((75, 75), (scaled.Width, scaled.Height));
        var cut = lit(75, 50);
        cut.AdaptToScaledImage();
        Assert.Equal((100, 100), (cut.Width, cut.Height));
    }

    [Fact]
    public void SetsDrawsAndReplacesColours()
    {
        // A static flag, reset in finally so later tests run without it.
        ReleaseSettings.FullDebugMode = true;
        try
        {
            var a = RedLine();
            a.SetColor(1, 1, Color.Blue, 1);
            a.ReplaceColor(RedTester, Color.Lime);
            a.DrawRectangle(new Rectangle(2, 2, 4, 4), Color.White, 1);
            a.DrawRectangle(new Rectangle(0, 0, 4, 4), Color.Yellow, 1);
            a.End();
            var b = a.Bitmap;
            Assert.Equal(Color.Blue.ToArgb(), b.GetPixel(0, 0).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), b.GetPixel(1, 1).ToArgb());
            Assert.Equal(Color.Black.ToArgb(), b.GetPixel(2, 1).ToArgb());
            // (4,5) was red and became lime; the rectangle then draws its outline at x 2 and 6 and
            // y 2 and 6, leaving (4,4) black.
            Assert.Equal(Color.Lime.ToArgb(), b.GetPixel(4, 5).ToArgb());
            Assert.Equal(Color.White.ToArgb(), b.GetPixel(6, 5).ToArgb());
            Assert.Equal(Color.White.ToArgb(), b.GetPixel(4, 6).ToArgb());
            Assert.Equal(Color.Black.ToArgb(), b.GetPixel(4, 4).ToArgb());
        }
        finally
        {
            ReleaseSettings.FullDebugMode = false;
        }
    }

    [Fact]
    public void ColourRulesTestHsvRgbAndNeighbours()
    {
        // Red (hue 20), grey, a red of hue 350, black.
        var a = Analyze(4, 2, (0, 0, Red), (1, 0, Color.FromArgb(100, 100, 100)), (2, 0, Color.FromArgb(200, 50, 75)));
        Func<ColorTester, bool[]> row = t => Enumerable.Range(0, 4).Select(x => t.FitsColor(a, x, 0)).ToArray();

        Assert.Equal(new[] {true, false, false, false}, row(RedTester));
        // A hue range from −20 to 30 takes in hue 350; grey, with saturation 0, and black fall
        // out.
        Assert.Equal(new[] {true, false, true, false}, row(new SaturationAndHueColorTesterHSV(-20, 30, 0.5f, 1, 0, 1)));
        // From 0 to 30, hue 350 is no longer inside.
        Assert.Equal(new[] {true, false, false, false}, row(new SaturationAndHueColorTesterHSV(0, 30, 0.5f, 1, 0, 1)));
        Assert.Equal(new[] {true, false, true, false}, row(new SatAndBrigthnessColorTesterHSV(0.5f, 1, 0.5f, 1, 0.5f, 1)));
        Assert.Equal(new[] {false, false, false, false}, row(new SatAndBrigthnessColorTesterHSV(0.6f, 1, 0.5f, 1, 0.5f, 1)));
        // Sums are red 350, grey 300 and the other red 325, all between 300 and 400; only the last
        // pair of bounds tells them apart.
        Assert.Equal(new[] {false, true, false, false}, row(new BrightnessAndAddedColorTester(0.3f, 1, 300, 400, 0, 10)));
        Assert.Equal(new[] {true, false, true, false}, row(new BrightnessAndAddedColorTester(0.3f, 1, 300, 400, 250, 300)));
        Assert.Equal(new[] {true, false, true, false}, row(new BrightnessDifferenceTester(0.3f, 1, 1, 0)));
        Assert.Equal(new[] {false, true, true, true}, row(new InverseColorTester(RedTester)));
        // Outside the image the black NotFound colour is read, which the red tester rejects.
        Assert.True(new InverseColorTester(RedTester).FitsColor(a, -1, 0));
        Assert.Equal(new[] {true, true, true, true}, row(new CombinedColorTester(new List<ColorTester>())));
        // All testers must fit: only the hue-350 pixel is in the hue range and is not exactly red.
        Assert.Equal(new[] {false, false, true, false},
            row(new CombinedColorTester(new List<ColorTester> {new SaturationAndHueColorTesterHSV(-20, 30, 0.5f, 1, 0, 1), new InverseColorTester(RedTester)})));

        // Only straight neighbours count: (1,1) misses the diagonal red at (0,0), and (2,0)
        // reaches it only at distance 2.
        Assert.True(RedTester.FitsColorAround(a, 0, 1, 1));
        Assert.False(RedTester.FitsColorAround(a, 1, 1, 1));
        Assert.False(RedTester.FitsColorAround(a, 2, 0, 1));
        Assert.True(RedTester.FitsColorAround(a, 2, 0, 2));
    }

    [Fact]
    public void FindsImagesByEntriesAndByImportantAndOtherPixels()
    {
        var a = Analyze(20, 20, (5, 5, Color.White), (7, 5, Color.White), (5, 7, Red));
        var byEntries = new ImgRecognizer
        {
            MainEntry = new ImgRecEntry {Position = new Point(10, 10), ColorTester = WhiteTester},
            Entries =
            {
                new ImgRecEntry {Position = new Point(12, 10), ColorTester = WhiteTester},
                new ImgRecEntry {Position = new Point(10, 12), ColorTester = RedTester}
            },
            MainPixel = new RecPixelInfo {Pixel = new Point(0, 0), Tester = Never}
        };
        var byPixels = new ImgRecognizer
        {
            MainEntry = new ImgRecEntry {Position = new Point(0, 0), ColorTester = Never},
            MainPixel = new RecPixelInfo {Pixel = new Point(20, 20), Tester = WhiteTester},
            Important = {new RecPixelInfo {Pixel = new Point(22, 20), Tester = WhiteTester}},
            Other =
            {
                new RecPixelInfo {Pixel = new Point(20, 22), Tester = RedTester},
                new RecPixelInfo {Pixel = new Point(21, 21), Tester = RedTester}
            }
        };
        // Each rect is the match minus the main point: 5 − 10 = −5 and 5 − 20 = −15, size 64.
        var found = a.FindOccurencesInSameSize(new List<ImgRecognizer> {byEntries, byPixels}, 1);
        Assert.Equal(2, found.Count);
        Assert.Same(byEntries, found[0].Recognizer);
        Assert.Equal(new Rectangle(-5, -5, 64, 64), found[0].Rect);
        Assert.Same(byPixels, found[1].Recognizer);
        Assert.Equal(new Rectangle(-15, -15, 64, 64), found[1].Rect);

        // Found while one of the two Other pixels failed; with both failing it is not.
        byPixels.Other[0].Tester = WhiteTester;
        Assert.Empty(a.FindOccurencesInSameSize(new List<ImgRecognizer> {byPixels}, 1));
        // At scale 0.5: 5 − 10·0.5 = 0, and 64·0.5 = 32.
        Assert.Equal(new Rectangle(0, 0, 32, 32), a.FindOccurencesInSameSize(new List<ImgRecognizer> {byEntries}, 0.5f).Single().Rect);
    }

    [Fact]
    public void DebugDrawingPausesTheAnalyzerAndItSeesTheDrawing()
    {
        var a = RedLine();
        // Drawing goes onto the analyzer's bitmap; after StopDebugGraphics the analyzer reads the
        // white square at (0,0)–(1,1) and the red line still at (2,5) and beyond.
        DebugScreen.DebugImage = a.Bitmap;
        DebugScreen.DebugAnalyzer = new SimpleShapeAnalyzer {Analyzer = a};
        var g = DebugScreen.StartDebugGraphics();
        g.FillRectangle(Brushes.White, 0, 0, 2, 2);
        DebugScreen.StopDebugGraphics(g);
        Assert.Equal(255, a.GetFullColor(1, 1).G);
        Assert.Equal(0, a.GetFullColor(2, 2).G);
    }
}
