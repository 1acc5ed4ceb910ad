namespace Rennodex.Analytic31.Combine.Calculations
{
    /// <summary>
    /// The gost 31371_1 acceptable calibration conc.
    /// </summary>
    public class Gost31371AcceptableCalibrationConc
    {
        /// <summary>
        /// Gets or sets min.
        /// </summary>
        public double Min { get; set; }

        /// <summary>
        /// Gets or sets max.
        /// </summary>
        public double Max { get; set; }

        /// <summary>
        /// Gets or sets min calibration.
        /// </summary>
        public double MinCalibration { get; set; }

        /// <summary>
        /// Gets or sets max calibration.
        /// </summary>
        public double MaxCalibration { get; set; }
    }
}
