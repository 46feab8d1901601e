namespace SensorShared.Analyzer;

/// <summary>
/// Looks for shapes in the bitmap that its Analyzer has begun.
/// </summary>
public class SimpleShapeAnalyzer
{
    public BitmapAnalyzer Analyzer { get; set; }
}
