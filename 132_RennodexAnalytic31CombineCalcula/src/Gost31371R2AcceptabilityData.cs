namespace Rennodex.Analytic31.Combine.Calculations
{
    using System.Collections.Generic;

    /// <summary>
    /// The gost 31371 2 acceptability data.
    /// </summary>
    public partial class Gost31371R2AcceptabilityValuesAndNormativ
    {
        /// <summary>
        /// Gets or sets conc standard.
        /// </summary>
        public double ConcStandard { get; set; }

        /// <summary>
        /// Gets or sets conc measured.
        /// </summary>
        public double ConcMeasured { get; set; }

        /// <summary>
        /// Gets or sets osko value.
        /// </summary>
        public double OskoValue { get; set; }

        /// <summary>
        /// Gets or sets osko normativ.
        /// </summary>
        public double OskoNormativ { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether osko acceptability.
        /// </summary>
        public bool OskoAcceptability { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether is unnormedis unnormed.
        /// </summary>
        public bool isUnnormed { get; set; }

        /// <summary>
        /// Gets or sets accuracy value.
        /// </summary>
        public double AccuracyValue { get; set; }

        /// <summary>
        /// Gets or sets accuracy normativ.
        /// </summary>
        public double AccuracyNormativ { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether accuracy acceptability.
        /// </summary>
        public bool AccuracyAcceptability { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether is less5is less 5.
        /// </summary>
        public bool isLess5 { get; set; }
    }

    /// <summary>
    /// The gost 31371 2 acceptability data.
    /// </summary>
    public partial class Gost31371R2AcceptabilityData
    {
        /// <summary>
        /// Gets or sets r.
        /// </summary>
        public double R { get; set; }

        /// <summary>
        /// Gets or sets values and normativ.
        /// </summary>
        public List<Gost31371R2AcceptabilityValuesAndNormativ> ValuesAndNormativ { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether r 2 acceptability.
        /// </summary>
        public bool R2Acceptability { get; set; }

        /// <summary>
        /// Gets or sets total acceptability.
        /// </summary>
        public string TotalAcceptability { get; set; }
    }
}
