using System.Collections.Concurrent;
using System.Drawing;

namespace SensorShared.Analyzer;

/// <summary>
/// Works out the HsvColor of each colour once and keeps it.
/// </summary>
public static class ColorCache
{
    private static readonly ConcurrentDictionary<int, HsvColor> Cache = new ConcurrentDictionary<int, HsvColor>();

    /// <summary>
    /// Stands for positions outside the image: black, all zero.
    /// </summary>
    public static readonly HsvColor NotFound = new HsvColor(0, 0, 0);

    public static HsvColor GetHsvByColor(int r, int g, int b)
    {
        return Cache.GetOrAdd((r << 16) | (g << 8) | b, key => new HsvColor(r, g, b));
    }

    public static Color GetColor(int r, int g, int b)
    {
        return GetHsvByColor(r, g, b).Color;
    }
}
