using System.Globalization;
using Rennodex.Chromatogram.Model;
using Rennodex.Chromatogram.Model.Helpers;

namespace Rennodex.Analytic31.Combine.Base
{
    /// <summary>
    /// Physical properties of a peak's component that the data system takes from the
    /// calculation's reference and keeps on the peak as extras keyed by the calculation Id plus
    /// the property name (and the temperature, for properties that depend on it).
    /// </summary>
    public static class PeakPropertiesExtension
    {
        public const string MolarMassKey = "MolarMass";
        public const string SumFactorKey = "SumFactor";
        public const string CompressFactorKey = "CompressFactor";
        public const string HighCombustionHeatKey = "HighCombustionHeat";
        public const string FormulaKey = "Formula";

        public static string TemperatureKey(string calcId, string property, double temperature)
        {
            return calcId + property + temperature.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Molar mass, g/mol; defaultValue when the peak has none.</summary>
        public static double MolarMass(this PeakWrapper peak, string calcId, double defaultValue)
        {
            return peak.Extras.GetExtraValue(calcId + MolarMassKey, defaultValue);
        }

        /// <summary>Gross formula of the component; the peak's own formula when the reference gives none.</summary>
        public static string Formula(this PeakWrapper peak, string calcId)
        {
            var formula = peak.Extras.GetExtraValue<string>(calcId + FormulaKey, null);
            return formula ?? (peak.ChemFormula == null ? null : peak.ChemFormula.Formula);
        }

        /// <summary>Molar gross (higher) heat of combustion at temperature (°C), kJ/mol; NaN when the peak has none.</summary>
        public static DeltaValue HighCombustionHeat(this PeakWrapper peak, string calcId, double temperature)
        {
            return peak.Extras.GetExtraValue<DeltaValue>(TemperatureKey(calcId, HighCombustionHeatKey, temperature), null) ?? new DeltaValue(double.NaN, double.NaN);
        }

        /// <summary>Summation factor at temperature (°C) with its uncertainty; NaN when the peak has none.</summary>
        public static DeltaValue SumFactor(this PeakWrapper peak, string calcId, double temperature)
        {
            return peak.Extras.GetExtraValue<DeltaValue>(TemperatureKey(calcId, SumFactorKey, temperature), null) ?? new DeltaValue(double.NaN, double.NaN);
        }

        /// <summary>Compression factor at temperature (°C) with its uncertainty; NaN when the peak has none.</summary>
        public static DeltaValue CompressFactor(this PeakWrapper peak, string calcId, double temperature)
        {
            return peak.Extras.GetExtraValue<DeltaValue>(TemperatureKey(calcId, CompressFactorKey, temperature), null) ?? new DeltaValue(double.NaN, double.NaN);
        }
    }
}
