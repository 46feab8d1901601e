/*
 * Base class for per-pixel predicates over a BitmapAnalyzer. FitsColorAround accepts if the pixel
 * fits, or any pixel straight left, right, above or below it within size steps, never diagonals.
 * Size 1 tests up to five pixels; size 0 tests only the centre.
 */
namespace SensorShared.Analyzer;

public abstract class ColorTester
{
    public abstract bool FitsColor(BitmapAnalyzer analyzer, int x, int y);

    public bool FitsColorAround(BitmapAnalyzer analyzer, int x, int y, int size)
    {
        if (FitsColor(analyzer, x, y))
        {
            return true;
        }

        for (int i = 1; i <= size; i++)
        {
            if (FitsColor(analyzer, x + i, y))
            {
                return true;
            }
            if (FitsColor(analyzer, x - i, y))
            {
                return true;
            }
            if (FitsColor(analyzer, x, y + i))
            {
                return true;
            }
            if (FitsColor(analyzer, x, y - i))
            {
                return true;
            }
        }

        return false;
    }
}
