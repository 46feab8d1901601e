using System.Drawing;

namespace SensorShared.Analyzer.img;

/// <summary>
/// Where a recognizer's image was found.
/// </summary>
public class ImgRecognitionResult
{
    public Rectangle Rect { get; set; }
    public ImgRecognizer Recognizer { get; set; }
}
