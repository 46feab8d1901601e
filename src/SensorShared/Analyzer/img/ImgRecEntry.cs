using System.Drawing;

namespace SensorShared.Analyzer.img;

/// <summary>
/// One point of an image pattern and the colour test its pixel must pass.
/// </summary>
public class ImgRecEntry
{
    public Point Position { get; set; }
    public ColorTester ColorTester { get; set; }
}
