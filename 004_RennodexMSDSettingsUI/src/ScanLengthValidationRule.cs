/*
 * Validates scan length text as either one number or a list of numbers, each from 0 to 300
 * inclusive. Utils decides the shape, testing single before list. A regex then extracts unsigned
 * numbers with an optional dot fraction, and they are parsed with the invariant culture. The first
 * number that fails to parse or falls outside the range decides the message, and text of any other
 * shape is a format error.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using Rennodex.MSD.Settings.UI.Properties;


namespace Rennodex.MSD.Settings.UI
{
    public class ScanLengthValidationRule: ValidationRule
    {
        private static string ErrFormat = Resources.MassValidationRule_ErrFormat;
        private static string ErrRange = Resources.ScanLengthValidationRule_ErrRange;
        #region Methods

        /// <summary>
        /// The bounds are inclusive: 0 and 300 pass, while 300.5 fails.
        /// </summary>
        private bool InRange(double val)
        {
            return 0 <= val && val <= 300;
        }

        #endregion Methods

        #region ValidationRule Members

        public override System.Windows.Controls.ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            var val = (string)value;
            MatchCollection ms;
            double num;
            if (Utils.IsSingleFloatValue(val))
            {
                ms = new Regex(@"(\d+(\.\d+)?)").Matches(val);
                // Finding other than one number means the shape check and the regex disagree,
                // which counts as a format error.
                if (ms.Count != 1) return new ValidationResult(false, ErrFormat);

                try
                {
                    // The invariant culture keeps '.' as the separator, matching the fraction the
                    // regex captures.
                    num = Convert.ToDouble(ms[0].Value, CultureInfo.InvariantCulture);
                }
                catch
                {
                    return new ValidationResult(false, ErrFormat);
                }

                if (!InRange(num)) return new ValidationResult(false, string.Format(ErrRange, 0, 300));

                return ValidationResult.ValidResult;
            }

            if (Utils.IsMultiFloatValue(val))
            {
                ms = new Regex(@"(\d+(\.\d+)?)").Matches(val);
                if (ms.Count < 1) return new ValidationResult(false, ErrFormat);

                // Every entry is checked in order, so the list 10, 250, 301 fails at 301 with the
                // range message.
                for (int i = 0; i < ms.Count; i++)
                {
                    try
                    {
                        num = Convert.ToDouble(ms[i].Value, CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        return new ValidationResult(false, ErrFormat);
                    }
                    if (!InRange(num)) return new ValidationResult(false, string.Format(ErrRange, 0, 300));
 }

                return ValidationResult.ValidResult;
            }

            // Text that is neither a single number nor a list is rejected with the format message.
            return new ValidationResult(false, ErrFormat);
        }

        #endregion ValidationRule Members
    }
}
