/*
 * Plain holder of three doubles: a minimum, a maximum and a norm.
 */
namespace Rennodex.Analytic31.Combine.Calculations
{
    public class En13132Norm
    {
        public double Min { get; set; }
        public double Max { get; set; }
        public double Norm { get; set; }
    }
}
