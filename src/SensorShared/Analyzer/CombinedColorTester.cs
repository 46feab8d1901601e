/*
 * Acts as a logical AND of the listed testers and stops at the first rejection, so an empty list
 * accepts every pixel. The list is held by reference, not copied.
 */
namespace SensorShared.Analyzer;

public class CombinedColorTester : ColorTester
{
    private List<ColorTester> colorTesters;

    public CombinedColorTester(List<ColorTester> colorTester)
    {
        colorTesters = colorTester;
    }

    public override bool FitsColor(BitmapAnalyzer analyzer, int x, int y)
    {
        foreach (var colorTester in colorTesters)
        {
            if (!colorTester.FitsColor(analyzer, x, y))
            {
                return false;
            }
        }

        return true;
    }
}
