/*
 * Plain pair of a gas name and its pressure value.
 */
namespace Analytic3Core.CheckupCalc.Helpers
{
    public class GasItem
    {
        public string Name { get; set; }

        public double Pressure { get; set; }
    }
}
