/*
 * Accepts a pixel when its HSV brightness minus that of the pixel at offset (addX, addY) lies in
 * the inclusive range. Negative bounds let the centre be darker than its neighbour.
 */
namespace SensorShared.Analyzer;

public class BrightnessDifferenceTester : ColorTester
{
    private float minDifference;
    private float maxDifference;
    private int addX;
    private int addY;

    public BrightnessDifferenceTester(float minDifference, float maxDifference, int addX, int addY)
    {
        this.minDifference = minDifference;
        this.maxDifference = maxDifference;
        this.addX = addX;
        this.addY = addY;
    }

    public override bool FitsColor(BitmapAnalyzer analyzer, int x, int y)
    {
        var centerColor = analyzer.GetFullColor(x, y);
        var surroundColor = analyzer.GetFullColor(x + addX, y + addY);
        var diff = centerColor.Brightness - surroundColor.Brightness;
        return diff >= minDifference && diff <= maxDifference;
    }
}
