/*
 * Straight-line interpolation through two points. It works either as static one-off calls or as an
 * instance that stores the slope and the first point. X2Y and Y2X map along the line in each
 * direction.
 */
namespace Rennodex.GCEmulator.VirtualChromatograph.Helpers
{
    public class Line
    {
        private readonly double _x;
        private readonly double _y;
        private readonly double _k;
        /// <summary>
        /// Slope of the line. Equal x values divide by zero, which for doubles gives infinity or
        /// NaN rather than an exception.
        /// </summary>
        private static double K(double x1, double y1, double x2, double y2)
        {
            return (y2 - y1) / (x2 - x1);
        }

        public static double X2Y(double x1, double y1, double x2, double y2, double x)
        {
            return ((x - x1) * K(x1, y1, x2, y2)) + y1;
        }

        public double X2Y(double x)
        {
            return ((x - _x) * _k) + _y;
        }

        public static double Y2X(double x1, double y1, double x2, double y2, double y)
        {
            // Inverse of X2Y. Through (0,0) and (2,4), k = 2, X2Y gives 6 for x = 3, and Y2X gives
            // 3 for y = 6.
            return (y - y1) / K(x1, y1, x2, y2) + x1;
        }

        public double Y2X(double y)
        {
            return (y - _y) / _k + _x;
        }
        public Line(double x1, double y1, double x2, double y2)
        {
            _k = K(x1, y1, x2, y2);
            _x = x1;
            _y = y1;
        }
    }
}
