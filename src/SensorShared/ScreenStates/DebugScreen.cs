using System.Drawing;
using SensorShared.Analyzer;

namespace SensorShared.ScreenStates
{
    public class DebugScreen
    {
        /// <summary>
        /// Shared drawing target for debug output, used together with DebugAnalyzer.
        /// </summary>
        public static Bitmap DebugImage
        {
            get;
            set;
        }

        public static SimpleShapeAnalyzer DebugAnalyzer
        {
            get;
            set;
        }

        /// <summary>
        /// Ends the analyzer before drawing, and StopDebugGraphics begins it again, so the two
        /// calls must come in pairs.
        /// </summary>
        public static Graphics StartDebugGraphics()
        {
            DebugAnalyzer.Analyzer.End();
            return Graphics.FromImage(DebugImage);
        }

        public static void StopDebugGraphics(Graphics g)
        {
            g.Dispose();
            DebugAnalyzer.Analyzer.Begin(DebugImage);
        }
    }
}
