/*
 * Accepts a pixel whose HSV saturation and brightness each lie in inclusive ranges and whose
 * product of the two also lies in a range. The first failed check rejects.
 */
namespace SensorShared.Analyzer;

public class SatAndBrigthnessColorTesterHSV : ColorTester
{
    private float combMin;
    private float combMax;
    private float satMin;
    private float satMax;
    private float brightnessMin;
    private float brightnessMax;

    public SatAndBrigthnessColorTesterHSV(float combMin, float combMax, float satMin, float satMax, float brightnessMin, float brightnessMax)
    {
        this.combMax = combMax;
        this.combMin = combMin;
        this.satMax = satMax;
        this.satMin = satMin;
        this.brightnessMax = brightnessMax;
        this.brightnessMin = brightnessMin;
    }

    public override bool FitsColor(BitmapAnalyzer analyzer, int x, int y)
    {
        var fullColor = analyzer.GetFullColor(x, y);
        if (fullColor.Saturation < satMin || fullColor.Saturation > satMax)
        {
            return false;
        }

        if (fullColor.Brightness < brightnessMin || fullColor.Brightness > brightnessMax)
        {
            return false;
        }

        // Saturation 0.5 with brightness 0.8 gives 0.4, so a pixel can pass both single ranges yet
        // still fail here.
        var combined = fullColor.Brightness * fullColor.Saturation;
        if (combined < combMin || combined > combMax)
        {
            return false;
        }

        return true;
    }
}
