using System.Drawing;

namespace SensorShared.Analyzer.img;

/// <summary>
/// One pixel offset of a pattern and the colour test it must fit.
/// </summary>
public class RecPixelInfo
{
    public Point Pixel { get; set; }
    public ColorTester Tester { get; set; }
}
