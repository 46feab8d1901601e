/*
 * Stores a point and an integer length read-only, with a mutable OneOrTwo flag and a CorrectCount
 * counter.
 */
namespace SensorShared.Analyzer;

public class AnalyzedLineInfo(float x, float y, int len)
{
    private readonly float _x = x;

    private readonly float _y = y;

    private readonly int _len = len;

    public bool OneOrTwo;

    public int CorrectCount = 0;

    public float X => _x;

    public float Y => _y;

    public float Len => _len;
}
