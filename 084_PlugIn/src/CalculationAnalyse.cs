using System.Collections.Generic;
using System.Globalization;

namespace PlugIn
{
    /// <summary>
    /// Result row of a diagnostic method for one gas (or the total): both compared samples, the
    /// growth rates, the level or characteristic and what the method concludes.
    /// </summary>
    public class CalculationAnalyse
    {
        public string Name { get; set; }
        public Concentration AbsValueOne { get; set; }
        public Concentration AbsValueTwo { get; set; }
        /// <summary>
        /// Last concentration divided by its limit.
        /// </summary>
        public double RelativeValue { get; set; }
        /// <summary>
        /// Absolute growth rate: concentration change per day (IEEE) or per month (RD, STO).
        /// </summary>
        public double AbsSpeed { get; set; }
        /// <summary>
        /// Growth rate in percent of the first concentration.
        /// </summary>
        public double RelativeSpeed { get; set; }
        /// <summary>
        /// Level or state key and its text, e.g. ("2", "Уровень 2 - ...").
        /// </summary>
        public KeyValuePair<string, string> Characteristic { get; set; }
        public Diagnostics Diagnostic { get; set; }
        public string MinimalTime { get; set; }
    }

    /// <summary>
    /// Concentration of a gas in one sample (Header is the analysis date) with its limit.
    /// </summary>
    public class Concentration
    {
        public string Header { get; set; }
        public double Value { get; set; }
        public string LimitValue { get; set; }
        /// <summary>
        /// True when the value is over its limit.
        /// </summary>
        public bool Excess { get; set; }

        public override string ToString()
        {
            return Value.ToString(CultureInfo.CurrentCulture);
        }
    }

    /// <summary>
    /// Conclusion of a method: the text and the keys of the main-gas and growth-rate defects
    /// (MainGasDefects, RelativeSpeedDefects).
    /// </summary>
    public class Diagnostics
    {
        public string Diagnos { get; set; }
        public int MainGasKey { get; set; }
        public int RelativeSpeedKey { get; set; }
    }

    /// <summary>
    /// Defect names of a transformer resolved from its defect keys.
    /// </summary>
    public class Defect
    {
        public string TypeDefect { get; set; }
        public string ViewDefect { get; set; }
        public string ElaborationDefect { get; set; }
        public string MainGasDefect { get; set; }
        public string RelativeSpeedDefect { get; set; }
    }
}
