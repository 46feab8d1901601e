/*
 * Accepts a pixel only when three inclusive ranges all hold. They are checked in order and the
 * first failure rejects: HSV brightness, the sum of R, G and B, and the sum of the pairwise
 * channel differences.
 */
namespace SensorShared.Analyzer;

public class BrightnessAndAddedColorTester : ColorTester
{
    private readonly float _minBrightness;
    private readonly float _maxBrightness;
    private readonly int _minAddedColor;
    private readonly int _maxAddedColor;
    private readonly int _minRBGDifference;
    private readonly int _maxRBGDifference;

    public BrightnessAndAddedColorTester(float minBrightness, float maxBrightness, int minAddedColor, int maxAddedColor,
        int minRBGDifference, int maxRBGDifference)
    {
        _minBrightness = minBrightness;
        _maxBrightness = maxBrightness;
        _minAddedColor = minAddedColor;
        _maxAddedColor = maxAddedColor;
        _minRBGDifference = minRBGDifference;
        _maxRBGDifference = maxRBGDifference;
    }

    public override bool FitsColor(BitmapAnalyzer analyzer, int x, int y)
    {
        var hsvColor = analyzer.GetFullColor(x, y);
        var br = hsvColor.Brightness;
        if (br < _minBrightness || br > _maxBrightness)
        {
            return false;
        }

        var added = hsvColor.R + hsvColor.G + hsvColor.B;
        if (added < _minAddedColor || added > _maxAddedColor)
        {
            return false;
        }

        // This is twice the spread between the largest and smallest channel. Grey gives 0, and
        // pure red 255, 0, 0 gives 255 + 0 + 255 = 510, the maximum for 8-bit channels.
        var diffColor = Math.Abs(hsvColor.R - hsvColor.G) + Math.Abs(hsvColor.G - hsvColor.B) + Math.Abs(hsvColor.B - hsvColor.R);
        if (diffColor < _minRBGDifference || diffColor > _maxRBGDifference)
        {
            return false;
        }

        return true;
    }
}
