/*
 * Accepts a pixel whose hue falls in a range that may wrap past 0, and whose saturation and
 * brightness lie in inclusive ranges.
 */
namespace SensorShared.Analyzer;

public class SaturationAndHueColorTesterHSV : ColorTester
{
    private float hueMin;
    private float hueMax;
    private float satMin;
    private float satMax;
    private float brightnessMin;
    private float brightnessMax;

    public SaturationAndHueColorTesterHSV(float hueMin, float hueMax, float satMin, float satMax, float brightnessMin, float brightnessMax)
    {
        this.hueMax = hueMax;
        this.hueMin = hueMin;
        this.satMax = satMax;
        this.satMin = satMin;
        this.brightnessMax = brightnessMax;
        this.brightnessMin = brightnessMin;
    }

    public override bool FitsColor(BitmapAnalyzer analyzer, int x, int y)
    {
        var fullColor = analyzer.GetFullColor(x, y);
        var isHueInRegion = false;
        // A negative hueMin wraps the range around 360. With hueMin -20 and hueMax 15, hue 350
        // passes here, hue 10 passes the ordinary check below, and hue 100 fails both.
        if (hueMin < 0)
        {
            if (fullColor.Hue > 180 && fullColor.Hue >= 360 + hueMin)
            {
                isHueInRegion = true;
            }
        }

        if (!isHueInRegion && fullColor.Hue >= hueMin && fullColor.Hue <= hueMax)
        {
            isHueInRegion = true;
        }

        if (!isHueInRegion)
        {
            return false;
        }

        if (fullColor.Saturation < satMin || fullColor.Saturation > satMax)
        {
            return false;
        }

        if (fullColor.Brightness < brightnessMin || fullColor.Brightness > brightnessMax)
        {
            return false;
        }

        return true;
    }
}
