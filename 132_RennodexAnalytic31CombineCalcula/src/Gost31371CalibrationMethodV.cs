namespace Rennodex.Analytic31.Combine.Calculations
{
    using Rennodex.Chromatogram.Model;

    /// <summary>
    /// The calibration helper_method v.
    /// </summary>
    public partial class Gost31371CalibrationMethodV
    {
        /// <summary>
        /// Gets or sets Name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets Conc.
        /// </summary>
        public DeltaValue Conc { get; set; }

        /// <summary>
        /// Gets or sets Conc standard.
        /// </summary>
        public DeltaValue ConcStandard { get; set; }

        /// <summary>
        /// Gets or sets Факторы b B.
        /// </summary>
        public double Factorb { get; set; }

        /// <summary>
        /// Gets or sets Факторы b B.
        /// </summary>
        public double FactorB { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether Acceptability.
        /// </summary>
        public bool IsAcceptability { get; set; }
    }
}
