using System;
using System.Globalization;

namespace Rennodex.ReportHelper
{
    /// <summary>
    /// A result with its uncertainty rounded for the report: the uncertainty to the given number
    /// of significant digits, the value to the same decimal place. Zero digits leaves both as they are.
    /// </summary>
    public class DeltaValueRounded
    {
        public DeltaValueRounded(double value, double delta, int significantDigits)
        {
            ValueSource = value;
            DeltaSource = delta;
            Decimals = GetDecimals(delta, significantDigits);
            if (Decimals < 0)
            {
                Value = value;
                Delta = delta;
                ValueString = value.ToString(CultureInfo.CurrentCulture);
                return;
            }
            Value = Math.Round(value, Decimals, MidpointRounding.AwayFromZero);
            Delta = Math.Round(delta, Decimals, MidpointRounding.AwayFromZero);
            ValueString = Value.ToString("F" + Decimals, CultureInfo.CurrentCulture);
        }

        public double ValueSource { get; private set; }
        public double DeltaSource { get; private set; }
        public double Value { get; private set; }
        public double Delta { get; private set; }
        /// <summary>Decimal places kept; -1 when nothing was rounded.</summary>
        public int Decimals { get; private set; }
        public string ValueString { get; set; }

        /// <summary>
        /// Decimal places that leave significantDigits significant digits in delta (at most 15);
        /// -1 for no rounding (no digits asked, or delta zero or not finite).
        /// </summary>
        private static int GetDecimals(double delta, int significantDigits)
        {
            if (significantDigits <= 0 || delta == 0 || double.IsNaN(delta) || double.IsInfinity(delta)) return -1;
            var order = (int)Math.Floor(Math.Log10(Math.Abs(delta)));
            var decimals = significantDigits - 1 - order;
            return Math.Max(0, Math.Min(15, decimals));
        }

        public override string ToString()
        {
            return ValueString;
        }
    }
}
