using System.ComponentModel;
using Rennodex.Analytic3.SourceProcess;

namespace Rennodex.Analytic31.Combine.Calculations
{
    /// <summary>How the GOST 31369 results are rounded for the report.</summary>
    [TypeConverter(typeof(ResourceEnumConverter))]
    public enum Gost31369ParamsRounding
    {
        /// <summary>No rounding.</summary>
        None,
        /// <summary>Rounding format taken from the reference.</summary>
        FromReference,
        ByGost,
        ByUncert
    }

    /// <summary>Unit of the component concentrations handed to the calculation.</summary>
    public enum ConcUnit
    {
        /// <summary>Percent (the sum of the components is 100).</summary>
        Percent,
        /// <summary>Fraction (the sum of the components is 1).</summary>
        Fraction
    }
}
