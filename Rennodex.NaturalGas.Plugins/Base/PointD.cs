namespace Rennodex.NaturalGas.Plugins.Base
{
    /// <summary>
    /// A pair of numbers; as a straight line y = K·x + B, K is X and B is Y.
    /// </summary>
    public class PointD
    {
        public double X { get; set; }
        public double Y { get; set; }

        public double K { get { return X; } }
        public double B { get { return Y; } }

        public PointD(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double GetY(double x)
        {
            return K * x + B;
        }
    }
}
