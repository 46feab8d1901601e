/*
 * Accepts exactly the pixels the wrapped tester rejects, including any off-image positions it
 * rejects.
 */
namespace SensorShared.Analyzer;

public class InverseColorTester : ColorTester
{
    private readonly ColorTester _colorTester;

    public InverseColorTester(ColorTester colorTester)
    {
        _colorTester = colorTester;
    }

    public override bool FitsColor(BitmapAnalyzer analyzer, int x, int y)
    {
        return !_colorTester.FitsColor(analyzer, x, y);
    }
}
