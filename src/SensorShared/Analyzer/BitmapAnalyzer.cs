/*
 * Gives pixel-level read and write access to a System.Drawing bitmap through a raw pointer into
 * its locked bits, with scanning helpers built on top. Callers must call Begin before any pixel
 * access and End afterwards. Every reader and writer computes an offset from Stride and bytes per
 * pixel and goes through CheckPosition, which treats coordinates outside Width and Height as
 * missing. The trace, count and compare methods step over pixels and hand the per-pixel decision
 * to callbacks or ColorTester objects, which call back into GetFullColor. AdaptToScaledImage can
 * shrink Width and Height, which narrows every later bounds check and full-image scan.
 */
using System.Drawing;
using System.Drawing.Imaging;
using SensorCore;
using SensorShared.Analyzer.img;

namespace SensorShared.Analyzer;

public class BitmapAnalyzer
{
    private Bitmap _bitmap;
    private int _bitsPerPixel;
    private BitmapData _bmpData;
    /// <summary>
    /// Bytes per pixel, used as the column stride in every offset. The pointer reads need at least
    /// 3 bytes per pixel, and the alpha reads and writes need 4.
    /// </summary>
    private int _bpp;
    /// <summary>
    /// Throttle state for CheckPosition: the time of the last logged failure, and how many failures
    /// were suppressed since then.
    /// </summary>
    private DateTime _lastFailedCheckPos = DateTime.MinValue;
    private int _skippedFailedCheckPos = 0;

    /// <summary>
    /// Bounds used by CheckPosition and by the full-image loops. They start at the bitmap size, but
    /// AdaptToScaledImage may reduce them.
    /// </summary>
    public int Width { get; set; }
    public int Height { get; set; }

    /// <summary>
    /// Locks the whole bitmap in its own pixel format, writable only when
    /// ReleaseSettings.FullDebugMode is set. The lock stays held until End, and all pointer access
    /// depends on it.
    /// </summary>
    public void Begin(Bitmap bitmap)
    {
        _bitmap = bitmap;
        Width = bitmap.Width;
        Height = bitmap.Height;
        _bmpData = bitmap.LockBits(
            new Rectangle(0, 0, bitmap.Width, bitmap.Height),
            ReleaseSettings.FullDebugMode ? ImageLockMode.ReadWrite : ImageLockMode.ReadOnly,
            bitmap.PixelFormat
        );
        // GDI+ stores bits per pixel in bits 8 to 15 of the PixelFormat value, so a 32-bit format
        // gives 32 here and 4 in _bpp.
        _bitsPerPixel = ((int)_bmpData.PixelFormat >> 8) & 255;
        _bpp = _bitsPerPixel / 8;
    }

    /// <summary>
    /// Releases the lock taken by Begin; the Scan0 pointer must not be used after this.
    /// </summary>
    public void End()
    {
        _bitmap.UnlockBits(_bmpData);
    }

    /// <summary>
    /// Sums the first three bytes of the pixel, giving 0 to 765 for 8-bit channels; the sum does
    /// not depend on channel order. Out-of-range positions return 0, the same as a black pixel.
    /// </summary>
    public unsafe int GetCombinedColor(int x, int y)
    {
        if (!CheckPosition(x, y))
        {
            return 0;
        }

        int p = (y * _bmpData.Stride) + (x * _bpp);
        byte* ptr = (byte *)_bmpData.Scan0.ToPointer();
        var readB = ptr[p + 2];
        var readG = ptr[p + 1];
        var readR = ptr[p + 0];
        return readB + readG + readR;
    }

    /// <summary>
    /// Returns the RGB part of GetFullColor, so an out-of-range position yields the Color of
    /// ColorCache.NotFound.
    /// </summary>
    public Color GetColor_(int x, int y)
    {
        return GetFullColor(x, y).Color;
    }
    
    /// <summary>
    /// Reads the fourth byte as alpha, so it needs a 4-byte pixel format. Out-of-range positions
    /// return Color.Aqua.
    /// </summary>
    public unsafe Color GetColorWithAlpha(int x, int y)
    {
        if (!CheckPosition(x, y))
        {
            return Color.Aqua;
        }

        int p = (y * _bmpData.Stride) + (x * _bpp);
        byte* ptr = (byte *)_bmpData.Scan0.ToPointer();
        var readB = ptr[p + 2];
        var readG = ptr[p + 1];
        var readR = ptr[p + 0];
        // Passes the bytes in the same order GetFullColor does: offset 2 first and offset 0 last.
        return Color.FromArgb(ptr[p + 3], ColorCache.GetColor(readB, readG, readR));
    }

    /// <summary>
    /// Logs at most one failure per second, with a stack trace and the number of failures
    /// suppressed since the last log. The first failure always logs because the last time starts at
    /// DateTime.MinValue.
    /// </summary>
    private bool CheckPosition(int x, int y)
    {
        if (x < 0 || y < 0 || x >= Width || y >= Height)
        {
            if ((DateTime.Now - _lastFailedCheckPos).TotalMilliseconds > 1000)
            {
                _lastFailedCheckPos = DateTime.Now;
                var trace = new System.Diagnostics.StackTrace();
                Logging.Debug("position check failed (" + _skippedFailedCheckPos + " skipped) " 
                              + x + " " + y + " " + trace);
                _skippedFailedCheckPos = 0;
            }
            else
            {
                _skippedFailedCheckPos++;
            }
            return false;
        }
        return true;
    }

    /// <summary>
    /// Writes bytes 0 to 3 in the layout GetFullColor reads, so it needs 4 bytes per pixel.
    /// Out-of-range positions are ignored.
    /// </summary>
    public unsafe void SetColor(int x, int y, Color color)
    {
        if (!CheckPosition(x, y))
        {
            return;
        }

        int p = (y * _bmpData.Stride) + (x * _bpp);
        byte* ptr = (byte *)_bmpData.Scan0.ToPointer();
        ptr[p + 0] = color.B; // b
        ptr[p + 1] = color.G; // g
        ptr[p + 2] = color.R; // r
        ptr[p + 3] = color.A; // a
    }
    
    /// <summary>
    /// Performs the same write as SetColor, alpha included.
    /// </summary>
    public unsafe void SetColorWithAlpha(int x, int y, Color color)
    {
        if (!CheckPosition(x, y))
        {
            return;
        }

        int p = (y * _bmpData.Stride) + (x * _bpp);
        byte* ptr = (byte *)_bmpData.Scan0.ToPointer();
        ptr[p + 0] = color.B; // b
        ptr[p + 1] = color.G; // g
        ptr[p + 2] = color.R; // r
        ptr[p + 3] = color.A; // a
    }

    /// <summary>
    /// Fills a square from x - radius to x + radius - 1 on each axis. Radius 2 at (10, 10) paints x
    /// and y from 8 to 11, 16 pixels, while radius 0 paints nothing. CheckPosition skips pixels
    /// that fall off the image.
    /// </summary>
    public void SetColor(int x, int y, Color color, int radius)
    {
        for (int i = x - radius; i < x + radius; i++)
        {
            for (int q = y - radius; q < y + radius; q++)
            {
                SetColor(i, q, color);
            }
        }
    }

    /// <summary>
    /// Steps by (dx, dy) before each test, so the start point is never tested. Returns the number
    /// of steps taken before the matching one: 0 if the first stepped point matches, maxLen if none
    /// does.
    /// </summary>
    public int TraceLineUntilPositionComparator(int sx, int sy, int dx, int dy, int maxLen, Func<int, int, bool> positionComparator)
    {
        int res = 0;
        int rx = sx;
        int ry = sy;
        for (; res < maxLen; res++)
        {
            rx = rx + dx;
            ry = ry + dy;
            if (positionComparator.Invoke(rx, ry))
            {
                return res;
            }
        }
        return res;
    }

    /// <summary>
    /// Gives the comparator the new pixel's channel sum, the previous pixel's sum and the new
    /// position. The first comparison is against the start pixel. A change at the second step
    /// returns 1; no change at all returns maxLen.
    /// </summary>
    public int TraceLineUntilCombinedChange(int sx, int sy, int dx, int dy, int maxLen, Func<int, int, int, int, bool> combinedColorComparator)
    {
        int res = 0;
        int rx = sx;
        int ry = sy;
        var curc = GetCombinedColor(rx, ry);
        while (res < maxLen)
        {
            rx = rx + dx;
            ry = ry + dy;
            var newc = GetCombinedColor(rx, ry);
            if (combinedColorComparator.Invoke(newc, curc, rx, ry))
            {
                return res;
            }
            res++;
            curc = newc;
        }
        return res;
    }

    /// <summary>
    /// Passes the current and previous stepped positions to the comparator but skips the first
    /// step, so the start point is never used. The first test is step 2 against step 1 and returns
    /// 1 if it matches. No pixels are read here; the comparator does that.
    /// </summary>
    public int TraceLineUntil(int sx, int sy, int dx, int dy, int maxLen, Func<int, int, int, int, bool> combinedColorComparator)
    {
        var res = 0;
        var tx = sx;
        var ty = sy;
        int rx = tx;
        int ry = ty;
        while (res < maxLen)
        {
            tx = tx + dx;
            ty = ty + dy;
            if (res > 0)
            {
                if (combinedColorComparator.Invoke(tx, ty, rx, ry))
                {
                    return res;
                }
            }

            res++;
            rx = tx;
            ry = ty;

        }
        return res;
    }

    /// <summary>
    /// Counts the run of pixels from sx leftward down to minX, inclusive, whose channel sum the
    /// comparator accepts, and stops at the first rejection. The start pixel is included, so a
    /// rejected start returns 0. Off-image pixels are tested as sum 0.
    /// </summary>
    public int TraceXLineRightToLeftWithCombinedColor(int sx, int sy, int minX, Func<int, bool> combinedColorComparator)
    {
        var cnt = 0;
        for (int i = sx; i >= minX; i--)
        {
            var c = GetCombinedColor(i, sy);
            if (!combinedColorComparator.Invoke(c))
            {
                return cnt;
            }
            cnt++;
        }
        return cnt;
    }
    
    /// <summary>
    /// Gives the same run count as the X version, moving up column sx from sy to minY.
    /// </summary>
    public int TraceYLineBottomToTopWithCombinedColor(int sx, int sy, int minY, Func<int, bool> combinedColorComparator)
    {
        var cnt = 0;
        for (int i = sy; i >= minY; i--)
        {
            var c = GetCombinedColor(sx, i);
            if (!combinedColorComparator.Invoke(c))
            {
                return cnt;
            }
            cnt++;
        }
        return cnt;
    }
    
    /// <summary>
    /// Samples a grid with inclusive ends and returns the fraction of samples accepted; from 0 to
    /// 10 with step 5 tests 3 values per axis, 9 pixels. Steps must be positive for the loops to
    /// end. An empty range gives 0f/0f, which is NaN.
    /// </summary>
    public float CountRectCompare(int sx, int sy, int ex, int ey, int stepX, int stepY, Func<int, bool> func)
    {
        var correct = 0;
        var total = 0;
        for (int x = sx; x <= ex; x += stepX)
        {
            for (int y = sy; y <= ey; y += stepY)
            {
                total++;
                var comb = GetCombinedColor(x, y);
                if (func.Invoke(comb))
                {
                    correct++;
                }
            }
        }
        return (float) correct / (float) total;
    }

    /// <summary>
    /// Averages the three pairwise channel differences. Any grey gives 0, and R 200, G 100, B 100
    /// gives (100 + 0 + 100) / 3, about 66.7.
    /// </summary>
    public float GetGreyNessDifference(int x, int y)
    {
        var c = GetColor_(x, y);
        return (Math.Abs(c.R - c.G) + Math.Abs(c.G - c.B) + Math.Abs(c.B - c.R)) / 3f;
    }

    public HsvColor GetHsv(int x, int y)
    {
        return GetFullColor(x, y);
    }

    public Bitmap GetBitmap()
    {
        return _bitmap;
    }

    /// <summary>
    /// Writes the colour at every pixel within Width and Height that the tester accepts, scanning
    /// column by column. Testers that read neighbouring pixels can see pixels already replaced
    /// earlier in the scan.
    /// </summary>
    public void ReplaceColor(ColorTester colorTester, Color fromArgb)
    {
        for (int x = 0; x < Width; x++)
        {
            for (int y = 0; y < Height; y++)
            {
                var fits = colorTester.FitsColor(this, x, y);
                if (fits)
                {
                    SetColor(x, y, fromArgb);
                }
            }
        }
    }

    /// <summary>
    /// Does nothing unless the rectangle lies at least border pixels inside every image edge. The
    /// top and left bands grow inward from Y and X. The bottom and right bands start at Bottom and
    /// Right, one pixel past the rectangle, and grow inward. So border 1 on (10, 10, 5, 5) draws
    /// rows 10 and 15 over x 10 to 14, and columns 10 and 15 over y 10 to 14.
    /// </summary>
    public void DrawRectangle(Rectangle rect, Color fromArgb, int border)
    {
        if (rect.Right >= Width - border || rect.Left < border || rect.Bottom >= Height - border || rect.Y < border)
        {
            return;
        }
        for (int i = rect.X; i < rect.Right; i++)
        {
            for (int q = 0; q < border; q++)
            {
                SetColor(i, rect.Y + q, fromArgb);
                SetColor(i, rect.Bottom - q, fromArgb);
            }
        }
        for (int i = rect.Y; i < rect.Bottom; i++)
        {
            for (int q = 0; q < border; q++)
            {
                SetColor(rect.X + q, i, fromArgb);
                SetColor(rect.Right - q, i, fromArgb);
            }
        }
    }

    /// <summary>
    /// Upper bounds are exclusive, and both X bounds come before the Y bounds. Returns as soon as
    /// the count exceeds minCount, so minCount 0 needs one match and minCount 3 needs four.
    /// </summary>
    public bool CountColor(int firstX, int lastX, int firstY, int lastY, ColorTester simpleColorTester, int minCount)
    {
        var foundCnt = 0;
        for (int x = firstX; x < lastX; x++)
        {
            for (int y = firstY; y < lastY; y++)
            {
                var fit = simpleColorTester.FitsColor(this, x, y);
                if (fit)
                {
                    foundCnt++;
                    if (foundCnt > minCount)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Compares the HSV brightness of (x, y) with that of the pixel offset by (facX, facY); equal
    /// brightness returns false.
    /// </summary>
    public bool IsBrighterThenSurrounding(int x, int y, int facX, int facY)
    {
        var center = GetFullColor(x, y);
        var around = GetFullColor(x + facX, y + facY);
        return center.Brightness > around.Brightness;
    }

    /// <summary>
    /// Unlike CountColor, takes the first corner and then the last corner. Upper bounds are
    /// exclusive, and an empty range returns true.
    /// </summary>
    public bool AllColorsFit(int firstX, int firstY, int lastX, int lastY, ColorTester simpleColorTester)
    {
        for (int x = firstX; x < lastX; x++)
        {
            for (int y = firstY; y < lastY; y++)
            {
                var fit = simpleColorTester.FitsColor(this, x, y);
                if (!fit)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Looks for a black band along the right and bottom edges. Rows at every tenth of the height
    /// below 40 percent are scanned from the right for the first non-black pixel; a row with none,
    /// or with only x 0, ends the method. Columns are then sampled the same way across the width
    /// and scanned up from the bottom. Each step is a tenth of the size cast to int, so a size
    /// below 10 gives step 0 and the loop does not advance.
    /// </summary>
    public void AdaptToScaledImage()
    {
        var maxXF = 0;
        for (int y = 0; y < Height * 0.4f; y += (int)(Height * 0.1f))
        {
            var lastXF = 0;
            for (int x = Width - 1; x >= 0; x--)
            {
                var c = GetColor_(x, y);
                if (c.R != 0 || c.G != 0 || c.B != 0)
                {
                    lastXF = x;
                    break;
                }
            }

            if (lastXF == 0)
            {
                return;
            }
            if (lastXF != 0 && lastXF > maxXF)
            {
                // Stores the content width, one past the rightmost non-black pixel.
                maxXF = lastXF + 1;
            }
        }
        
        // No content found, or content reaching the right edge, leaves the size unchanged.
        if (maxXF == 0 || maxXF == Width)
        {
            return;
        }
        var maxYF = 0;
        for (int x = 0; x < Width*0.4f; x += (int)(Width * 0.1f))
        {
            var lastYF = 0;
            for (int y = Height - 1; y >= 0; y--)
            {
                var c = GetColor_(x, y);
                if (c.R != 0 || c.G != 0 || c.B != 0)
                {
                    lastYF = y;
                    break;
                }
            }
            if (lastYF != 0 && lastYF > maxYF)
            {
                maxYF = lastYF + 1;
            }
        }
        if (maxYF == 0 || maxYF == Height)
        {
            return;
        }

        // Shrinks only if the content covers nearly the same fraction of both axes. For 1920 by
        // 1080 with content up to x 1599 and y 899, maxXF is 1600 and maxYF is 900. The factors
        // are 1599/1920 ≈ 0.833 and 899/1080 ≈ 0.832, so Width and Height become 1600 and 900 and
        // later checks ignore the band.
        var heightFac = ((float)maxYF-1f) / (float)Height;
        var widthFac = ((float)maxXF-1f) / (float)Width;
        if (Math.Abs(heightFac - widthFac) < 0.05f)
        {
            Logging.Warn("scaled nvidia image? " + maxXF + " " + maxYF);
            Width = maxXF;
            Height = maxYF;
        }
    }

    /// <summary>
    /// Tests every pixel against every recognizer with two independent schemes, each adding a
    /// result when it matches, so one pixel can yield two results per recognizer. Offsets from the
    /// recognizer's anchor are scaled by resizeFactor and rounded with Math.Round, which rounds
    /// halves to even: an offset of 5 at factor 0.5 becomes 2. Each result is a square with side 64
    /// times resizeFactor, placed so the anchor lands at its scaled position inside it.
    /// </summary>
    public List<ImgRecognitionResult> FindOccurencesInSameSize(List<SensorShared.Analyzer.img.ImgRecognizer> recognizers, float resizeFactor)
    {
        var res = new List<ImgRecognitionResult>();
        for (int x = 0; x < Width; x++)
        {
            for (int y = 0; y < Height; y++)
            {
                foreach (var ir in recognizers)
                {
                    // In the first scheme, the main entry must fit exactly, and every other entry
                    // must fit at its offset or one pixel up, down, left or right.
                    if (ir.MainEntry.ColorTester.FitsColor(this, x, y))
                    {
                        bool fine = true;
                        foreach (var imgRecEntry in ir.Entries)
                        {
                            var dx = x + (int)Math.Round((imgRecEntry.Position.X - ir.MainEntry.Position.X) * resizeFactor);
                            var dy = y + (int)Math.Round((imgRecEntry.Position.Y - ir.MainEntry.Position.Y) * resizeFactor);
                            var fitsColorAround = imgRecEntry.ColorTester.FitsColorAround(this, dx, dy, 1);
                            if (!fitsColorAround)
                            {
                                fine = false;
                                break;
                            }
                        }

                        if (fine)
                        {
                            res.Add(new ImgRecognitionResult
                            {
                                Rect = new Rectangle((int)(x - ir.MainEntry.Position.X * resizeFactor), (int)(y - ir.MainEntry.Position.Y * resizeFactor), (int)(64 * resizeFactor), (int)(64 * resizeFactor)),
                                Recognizer = ir
                            });
                        }
                    }
                    
                    // In the second scheme, all Important pixels must fit within one pixel, and
                    // then at least half of Other must fit exactly. cin * 2 >= Count means 3 of 5
                    // or 2 of 4 is enough, and an empty Other list always passes.
                    if (ir.MainPixel.Tester.FitsColor(this, x, y))
                    {
                        int cin = 0;
                        foreach (var rpi in ir.Important)
                        {
                            var dx = x + (int)Math.Round((rpi.Pixel.X - ir.MainPixel.Pixel.X) * resizeFactor);
                            var dy = y + (int)Math.Round((rpi.Pixel.Y - ir.MainPixel.Pixel.Y) * resizeFactor);
                            var fitsColorAround = rpi.Tester.FitsColorAround(this, dx, dy, 1);
                            if (!fitsColorAround)
                            {
                                break;
                            }
                            cin++;
                        }

                        // cin reaches Important.Count only when the loop above finished without a
                        // break.
                        if (cin >= ir.Important.Count)
                        {
                            cin = 0;
                            foreach (var rpi in ir.Other)
                            {
                                var dx = x + (int)Math.Round((rpi.Pixel.X - ir.MainPixel.Pixel.X) * resizeFactor);
                                var dy = y + (int)Math.Round((rpi.Pixel.Y - ir.MainPixel.Pixel.Y) * resizeFactor);
                                var fitsColorAround = rpi.Tester.FitsColor(this, dx, dy);
                                if (fitsColorAround)
                                {
                                    cin++;
                                }
                            }

                            if (cin * 2 >= ir.Other.Count)
                            {
                                foreach (var rpi in ir.Important)
                                {
                                    var dx = x + (int)Math.Round((rpi.Pixel.X - ir.MainPixel.Pixel.X) * resizeFactor);
                                    var dy = y + (int)Math.Round((rpi.Pixel.Y - ir.MainPixel.Pixel.Y) * resizeFactor);
                                    rpi.Tester.FitsColor(this, dx, dy);
                                }
                                res.Add(new ImgRecognitionResult
                                {
                                    Rect = new Rectangle((int)(x - ir.MainPixel.Pixel.X * resizeFactor), (int)(y - ir.MainPixel.Pixel.Y * resizeFactor), (int)(64 * resizeFactor), (int)(64 * resizeFactor)),
                                    Recognizer = ir
                                });
                            }
                        }
                    }
                }
            }
        }
        return res;
    }

    /// <summary>
    /// Returns the rounded mean of the green byte over w by h pixels starting at (x, y). Positions
    /// off the image add 0 and pull the mean down.
    /// </summary>
    public byte GetAverageGreen(int x, int y, int w, int h)
    {
        var greenSum = 0;
        for (int x1 = x; x1 < x + w; x1++)
        {
            for (int y1 = y; y1 < y + h; y1++)
            {
                greenSum += GetGreen(x1, y1);
            }
        }

        return (byte)Math.Round(greenSum / (double)(w * h));
    }

    /// <summary>
    /// Offset 1 is green in both BGR and RGB byte order.
    /// </summary>
    public unsafe byte GetGreen(int x, int y)
    {
        if (!CheckPosition(x, y))
        {
            return 0;
        }

        int offset = (y * _bmpData.Stride) + (x * _bpp);
        byte* ptr = (byte *)_bmpData.Scan0.ToPointer();
        var readG = ptr[offset + 1];
        return readG;
    }

    /// <summary>
    /// Reads offsets 0, 1 and 2 as B, G and R, the GDI+ byte order for 24- and 32-bit formats, and
    /// converts them through ColorCache. Out-of-range positions return ColorCache.NotFound, which
    /// every ColorTester then judges like a real pixel.
    /// </summary>
    public unsafe HsvColor GetFullColor(int x, int y)
    {
        if (!CheckPosition(x, y))
        {
            return ColorCache.NotFound;
        }
        
        int offset = (y * _bmpData.Stride) + (x * _bpp);
        byte* ptr = (byte *)_bmpData.Scan0.ToPointer();
        var readB = ptr[offset + 0];
        var readG = ptr[offset + 1];
        var readR = ptr[offset + 2];
        return ColorCache.GetHsvByColor(readR, readG, readB);
    }

    /// <summary>
    /// Returns the same reference as GetBitmap.
    /// </summary>
    public Bitmap Bitmap => _bitmap;
}
