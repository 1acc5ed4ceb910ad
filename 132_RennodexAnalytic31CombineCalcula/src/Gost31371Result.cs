using Rennodex.Chromatogram.Model;

namespace Rennodex.Analytic31.Combine.Calculations
{
    /// <summary>
    /// Holds only the calibration acceptability flag; it defaults to false until assigned.
    /// </summary>
    public class Gost31371Result
    {
        /// <summary>
        /// Gets or sets a value indicating whether (IsCalibrationAcceptable).
        /// </summary>
        public bool IsCalibrationAcceptable { get; set; }
    }
}
