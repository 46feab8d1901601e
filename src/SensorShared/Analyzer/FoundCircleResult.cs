/*
 * Holds a circle's bounding rectangle and a confidence; the radius is half the width.
 */
using System.Drawing;

namespace SensorShared.Analyzer;

public class FoundCircleResult
{
    public Rectangle CircleRect { get; set; }

    public float Radius => CircleRect.Width * 0.5f;

    public float Confidence = 0f;
}
