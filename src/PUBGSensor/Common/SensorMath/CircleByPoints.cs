using System;
using System.Drawing;

namespace PUBGSensor.Common.SensorMath
{
    public class CircleByPoints
    {
        /// <summary>
        /// Below this determinant the three points are treated as collinear and no circle is
        /// produced.
        /// </summary>
        private static double tolerance = 0.0000001;

        /// <summary>
        /// Fits the circle through three points. On collinear or repeated points all outputs are
        /// zero and it returns false. For (0,0), (2,0) and (0,2) the center is (1,1) and the radius
        /// is about 1.414.
        /// </summary>
        public static bool CircleFromPoints(Point p1, Point p2, Point p3,
            out float centerx, out float centery, out float radius)
        {
            double offset = Math.Pow(p2.X, 2) + Math.Pow(p2.Y, 2);
            double bc = (Math.Pow(p1.X, 2) + Math.Pow(p1.Y, 2) - offset) / 2.0;
            double cd = (offset - Math.Pow(p3.X, 2) - Math.Pow(p3.Y, 2)) / 2.0;
            double det = (p1.X - p2.X) * (p2.Y - p3.Y) - (p2.X - p3.X) * (p1.Y - p2.Y);

            if (Math.Abs(det) < tolerance)
            {
                centerx = 0;
                centery = 0;
                radius = 0;
                return false;
            }

            double idet = 1 / det;

            centerx = (float) ((bc * (p2.Y - p3.Y) - cd * (p1.Y - p2.Y)) * idet);
            centery = (float) ((cd * (p1.X - p2.X) - bc * (p2.X - p3.X)) * idet);
            // The radius is measured to p2, but all three points lie on the circle.
            radius =
                (float)
                Math.Sqrt(Math.Pow(p2.X - centerx, 2) + Math.Pow(p2.Y - centery, 2));
            return true;
        }
    }
}
