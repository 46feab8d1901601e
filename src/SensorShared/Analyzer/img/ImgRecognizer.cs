namespace SensorShared.Analyzer.img;

/// <summary>
/// An image to find, in two forms: a main entry with entries that must all fit around their
/// positions, and a main pixel with important pixels that must all fit and other pixels of which
/// half must fit. Positions are in the recognizer's 64 by 64 image.
/// </summary>
public class ImgRecognizer
{
    public ImgRecEntry MainEntry { get; set; }
    public List<ImgRecEntry> Entries { get; set; } = new List<ImgRecEntry>();

    public RecPixelInfo MainPixel { get; set; }
    public List<RecPixelInfo> Important { get; set; } = new List<RecPixelInfo>();
    public List<RecPixelInfo> Other { get; set; } = new List<RecPixelInfo>();
}
