using System;

namespace Rennodex.Chromatogram.Model
{
    /// <summary>Settings of the quantitation processing of a chromatogram.</summary>
    [Serializable]
    public class ProcessQuantitation
    {
        public QuantitationMethod Method { get; set; }
        public QuantitationAverage Average { get; set; }
        public bool ProcessUnknowns { get; set; }
        public double UndetectedPercent { get; set; }

        /// <summary>Main component, found as 100 minus the sum of the others; empty when none.</summary>
        public string Basic { get; set; }
    }
}
