/*
 * Accepts a pixel whose R, G and B from GetFullColor each lie within inclusive bounds. The
 * constructor takes a minimum and maximum per channel, R first, so (200, 255, 0, 50, 0, 50)
 * accepts strong reds.
 */
namespace SensorShared.Analyzer;

public class SimpleColorTester : ColorTester
{
    private readonly int _minR;
    private readonly int _minG;
    private readonly int _minB;

    private readonly int _maxR;
    private readonly int _maxG;
    private readonly int _maxB;

    public SimpleColorTester(int minR, int maxR, int minG, int maxG, int minB, int maxB)
    {
        _minR = minR;
        _minG = minG;
        _minB = minB;
        _maxR = maxR;
        _maxG = maxG;
        _maxB = maxB;
    }
    
    public override bool FitsColor(BitmapAnalyzer analyzer, int x, int y)
    {
        var hsvColor = analyzer.GetFullColor(x, y);
        return hsvColor.R >= _minR && hsvColor.R <= _maxR && hsvColor.G >= _minG && hsvColor.G <= _maxG && hsvColor.B >= _minB && hsvColor.B <= _maxB;
    }
}
