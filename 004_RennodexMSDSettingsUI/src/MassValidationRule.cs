/*
 * Validates typed mass text, accepting one integer, a min and max pair, or a list of integers,
 * each from 1 to 1200. Utils sorts the text by shape, and the single shape is tested first, then
 * the pair, then the list, so text that fits several shapes is judged by the first it matches.
 * Each branch pulls digit runs out with a regex, parses them as int, and returns at the first
 * failure with a format, order or range message. Text of no known shape is a format error.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using Rennodex.MSD.Settings.UI.Properties;


namespace Rennodex.MSD.Settings.UI
{
    public class MassValidationRule: ValidationRule
    {
        /// <summary>
        /// The messages are read from the resources once, when the type is initialised.
        /// </summary>
        private static string ErrFormat = Resources.MassValidationRule_ErrFormat;
        private static string ErrRange = Resources.MassValidationRule_ErrRange;
        private static string ErrMin = Resources.MassValidationRule_ErrMin;

        #region Methods

        /// <summary>
        /// The bounds are inclusive: 1 and 1200 pass, while 0 and 1201 fail.
        /// </summary>
        private bool InRange(int val)
        {
            return 1 <= val && val <= 1200;
        }

        #endregion Methods

        #region ValidationRule Members

        public override System.Windows.Controls.ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            var val = (string)value;
            MatchCollection ms;
            int num;
            if (Utils.IsSingleIntValue(val))
            {
                // The regex keeps only digit runs. If it does not find exactly one, the shape
                // check and the digits disagree, which counts as a format error.
                ms = new Regex(@"(\d+)").Matches(val);
                if (ms.Count != 1) return new ValidationResult(false, ErrFormat);

                try
                {
                    // A digit run too long for int overflows and is reported as a format error,
                    // not a range error.
                    num = Convert.ToInt32(ms[0].Value);
                }
                catch
                {
                    return new ValidationResult(false, ErrFormat);
                }

                if (!InRange(num)) return new ValidationResult(false, string.Format(ErrRange, 1, 1200));

                return ValidationResult.ValidResult;
            }

            if (Utils.IsRangeValue(val))
            {
                ms = new Regex(@"(\d+)").Matches(val);
                if (ms.Count != 2) return new ValidationResult(false, ErrFormat);

                int min, max;

                try
                {
                    min = Convert.ToInt32(ms[0].Value);
                    max = Convert.ToInt32(ms[1].Value);
                }
                catch
                {
                    return new ValidationResult(false, ErrFormat);
                }

                // Order is checked before range and must be strict, so equal ends such as 100 and
                // 100 fail with ErrMin. A pair of 50 and 1300 passes this check and then fails on
                // max.
                if (!(min < max)) return new ValidationResult(false, ErrMin);
                if (!InRange(min)) return new ValidationResult(false, string.Format(ErrRange, 1, 1200));
                if (!InRange(max)) return new ValidationResult(false, string.Format(ErrRange, 1, 1200));

                return ValidationResult.ValidResult;
            }
            
            if (Utils.IsMultiIntValue(val))
            {
                ms = new Regex(@"(\d+)").Matches(val);
                if (ms.Count < 1) return new ValidationResult(false, ErrFormat);

                // Every number in the list must be in range, and the first bad one decides the
                // message.
                for (int i = 0; i < ms.Count; i++)
                {
                    try
                    {
                        num = Convert.ToInt32(ms[i].Value);
                    }
                    catch
                    {
                        return new ValidationResult(false, ErrFormat);
                    }
                    if (!InRange(num)) return new ValidationResult(false, string.Format(ErrRange, 1, 1200));
                }

                return ValidationResult.ValidResult;
            }

            return new ValidationResult(false, ErrFormat);
        }

        #endregion ValidationRule Members
    }
}
