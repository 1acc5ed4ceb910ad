namespace Rennodex.Analytic31.Combine.Calculations
{
    /// <summary>
    /// The gost 31371 deviation.
    /// </summary>
    public class Gost31371Deviation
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
        /// Gets or sets deviation.
        /// </summary>
        public double Deviation { get; set; }

    }
}
