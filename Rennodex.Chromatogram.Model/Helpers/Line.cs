namespace Rennodex.Chromatogram.Model.Helpers
{
    /// <summary>Straight line through two points.</summary>
    public class Line
    {
        private readonly double _x1;
        private readonly double _y1;
        private readonly double _x2;
        private readonly double _y2;

        public Line(double x1, double y1, double x2, double y2)
        {
            _x1 = x1;
            _y1 = y1;
            _x2 = x2;
            _y2 = y2;
        }

        /// <summary>Y of the line at x (the first point's Y for a vertical line).</summary>
        public double X2Y(double x)
        {
            return X2Y(_x1, _y1, _x2, _y2, x);
        }

        /// <summary>Y at x of the line through (x1, y1) and (x2, y2) (y1 for a vertical line).</summary>
        public static double X2Y(double x1, double y1, double x2, double y2, double x)
        {
            return x2 == x1 ? y1 : y1 + (y2 - y1) * (x - x1) / (x2 - x1);
        }
    }
}
