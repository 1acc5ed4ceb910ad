/*
 * Formats the scan rate of a single value, a range value, or each entry of a list value as trimmed
 * text. It is for display only, and converting back throws.
 */
using System;
using System.Globalization;
using System.ComponentModel;
using System.Windows.Data;


namespace Rennodex.MSD.Settings.UI
{
    /// <summary>
    /// <see cref="IValueConverter"/> implementation formatting the scan rate of range parameters as text.
    /// </summary>
    [Localizable(false)]
    public class RangeToSpeed: IValueConverter
    {
        /// <summary>
        /// F3 rounds to three decimals, and then trailing zeros and a bare separator are removed:
        /// 2.5 becomes "2.500", then "2.5", and 12 becomes "12.000", then "12.", then "12".
        /// </summary>
        private string GetSpeedStr(double value)
        {
            char[] ch = new[] { '0' };
            string s = String.Format("{0:F3}", value).TrimEnd(ch);
            // Both '.' and ',' are checked because F3 uses the current culture's decimal
            // separator.
            if (s.Length > 0 && (s[s.Length - 1] == '.' || s[s.Length - 1] == ','))
            {
                s = s.Substring(0, s.Length - 1);
            }
            return s;
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The single shape is tested before the range shape, so an object implementing both
            // shows its single-value rate.
            if (value is ISingleValue)
            {
                return GetSpeedStr((value as ISingleValue).ScanRate);
            }
            else if(value is IRangeValue)
            {
                return GetSpeedStr((value as IRangeValue).ScanRate);
            }
            // Any other type, null included, shows as empty text.
            IListValue x = value as IListValue;
            string ret = string.Empty;
            if (x == null) return string.Empty;
            // Each list entry is cast to SingleValue and the rates are joined with ", ", so rates
            // 1.5 and 2 give "1.5, 2".
            foreach (SingleValue item in x.Value)
            {
                if (!string.IsNullOrEmpty(ret)) ret += ", ";
                ret += GetSpeedStr(item.ScanRate);
            }
            return ret;

        }



        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
           
        }

        #endregion
    }
}
