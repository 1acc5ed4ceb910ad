/*
 * Holds a peak name with its temperatures as plain text.
 */
namespace Rennodex.Analytic31.Combine.Calculations
{
    public class DensityCheckHelper
    {
        public string PeakName { get; set; }
        public string Temperatures { get; set; }
    }
}
