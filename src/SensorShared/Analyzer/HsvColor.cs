using System.Drawing;

namespace SensorShared.Analyzer;

/// <summary>
/// An RGB colour with its HSV values: Hue in degrees from 0 up to 360, Saturation and Brightness
/// from 0 to 1.
/// </summary>
public class HsvColor
{
    public HsvColor(int r, int g, int b)
    {
        R = r;
        G = g;
        B = b;
        Color = Color.FromArgb(r, g, b);
        var max = Math.Max(r, Math.Max(g, b));
        var min = Math.Min(r, Math.Min(g, b));
        // The hue of HSV is the same as the one that Color gives for HSL.
        Hue = Color.GetHue();
        Saturation = max == 0 ? 0 : (max - min) / (float)max;
        Brightness = max / 255f;
    }

    public int R { get; }
    public int G { get; }
    public int B { get; }
    public float Hue { get; }
    public float Saturation { get; }
    public float Brightness { get; }
    public Color Color { get; }
}
