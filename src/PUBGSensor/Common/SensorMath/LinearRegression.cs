using System;
using System.Collections.Generic;
using System.Drawing;

namespace PUBGSensor.Common.SensorMath
{
    public class LinearRegression
    {
        /// <summary>
        /// Only wraps CalculateRegressionLine and drops r-squared; this method removes no points.
        /// </summary>
        public static void CalculateRegressionLineAndRemoveBadValues(List<PointF> points, out double y, out double slope)
        {
            double rsquared;
            CalculateRegressionLine(points, out rsquared, out y, out slope);
        }

        /// <summary>
        /// Least-squares line y = slope*x + yintercept. For (0,1), (1,3) and (2,5) the slope is 2,
        /// the intercept 1 and r-squared 1.
        /// </summary>
        public static void CalculateRegressionLine(List<PointF> points, out double rsquared, out double yintercept,
            out double slope)
        {
            double sumx = 0; // sum of x              
            double sumy = 0; // sum of y    
            double sumx2 = 0; // sum of x²           
            double sumy2 = 0; // sum of y²   
            double sumxy = 0; // sum of x * y    
            double xbar; // mean of x   
            double ybar; // mean of y   
            double ssxx; // sum of squares   
            double ssyy; // sum of squares of y   
            double ssxy; // sum of products;  
            double numerator;
            double denominator;

            // With an empty list n is 0, the divisions give NaN, and the check below does not
            // catch it.
            double n = points.Count;
            // Calculate the sum's    

            foreach (var point in points)
            {
                double x = point.X;
                double y = point.Y;
                sumx = sumx + x;
                sumy = sumy + y;
                sumx2 = sumx2 + x*x;
                sumy2 = sumy2 + y*y;
                sumxy = sumxy + x*y;
            }
            //  Calc ssxx, ssyy, and ssxy values   

            denominator = sumx2 - (sumx*sumx)/n;
            // When all x are almost the same (a vertical line or a single point) it falls back to
            // slope 1, intercept 0 and r-squared 0.
            if (Math.Abs(denominator) < 0.0001f)
            {
                yintercept = 0;
                slope = 1;
                rsquared = 0;
                return;
            }

            ssxx = sumx2 - sumx*sumx/n;
            ssyy = sumy2 - sumy*sumy/n;
            ssxy = sumxy - sumx*sumy/n;
            // Calculate the statistics     
            xbar = sumx/n;
            ybar = sumy/n;
            // If all y are equal the root is zero, and r-squared becomes NaN while slope and
            // intercept stay valid.
            var val = (n*sumxy - sumx*sumy)/Math.Sqrt((n*sumx2 - sumx*sumx)*(n*sumy2 - sumy*sumy));

            rsquared = val*val;
            yintercept = ybar - ssxy/ssxx*xbar;
            slope = ssxy/ssxx;
        }
    }
}
