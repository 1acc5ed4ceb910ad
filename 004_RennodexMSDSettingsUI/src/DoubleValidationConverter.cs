/*
 * Converter between a double and its invariant-culture text. Convert formats the value and records
 * it in the shared OldValue. ConvertBack parses the text, falling back to Min, then clamps it.
 * Error messages appear only when the text differs from what was last displayed.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Rennodex.MSD.Settings.UI
{
    public class DoubleValidationConverter : BaseValidationConverter<double>
    {
        /// <summary>
        /// -1, or any value of 0 or less, means no fixed number of decimals. MaxDigits 2 shows
        /// 3.14159 as "3.14".
        /// </summary>
        private int _maxDigits = -1;

        public int MaxDigits
        {
            get
            {
                return _maxDigits;
            }
            set
            {
                _maxDigits = value;
            }
        }

        protected override double MakeInRange(double value)
        {
            // Clamping is off while Min >= Max, which includes the default case where both are 0.
            if (Min >= Max)
                return value;
            if (value < Min)
            {
                value = Min;
                // No message if the user left the displayed text unchanged or one was already
                // shown in this conversion.
                if (CurValue != BaseValidationConverter<double>.OldValue && !IsRangeMessageShown)
                    RangeMessageBeenShown(string.Format(ErrRange, Helper.ToString(Min), Helper.ToString(Max)));
            }
            else if (value > Max)
            {
                value = Max;
                if (CurValue != BaseValidationConverter<double>.OldValue && !IsRangeMessageShown)
                    RangeMessageBeenShown(string.Format(ErrRange, Helper.ToString(Min), Helper.ToString(Max)));
            }
            return value;
        }

        protected override double GetValue(string value, double defValue)
        {
            double res;
            try
            {
                // Commas become dots, so "1,5" parses as 1.5 under the invariant culture.
                value = Utils.ReplaceEx(value, ",", ".");
                res = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            catch
            {
                // ConvertBack passes Min here, so text that will not parse becomes Min.
                res = defValue;
                if (CurValue != BaseValidationConverter<double>.OldValue && !IsErrNotNumberShown)
                    ErrNotNumberBeenShown(ErrNotNumber);
            }
            return res;
        }

        /// <summary>
        /// FROM DATA to UI
        /// </summary>
        [Localizable(false)]
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            OldValue = MaxDigits > 0 ? ((double)value).ToString(string.Format("F{0}", MaxDigits), CultureInfo.InvariantCulture) : System.Convert.ToString(value, CultureInfo.InvariantCulture);
            return OldValue;
        }

        /// <summary>
        /// FROM UI to DATA
        /// </summary>
        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            PrepereConvertBack((string)value);
            double res = GetValue(CurValue, Min);
            res = MakeInRange(res);
            return res;
        }
    }
}
