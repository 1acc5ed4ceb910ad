/*
 * WPF binding converters that turn stored values into display text and, for some of them, turn
 * edited text back into stored values. The two concentration converters split a "number+tail"
 * string, show only the number in fixed-point form, and cache the tail (and accuracy) in instance
 * fields so that ConvertBack can rejoin the edited number with it. ConvertBack therefore depends
 * on an earlier Convert on the same instance. The multi-value display converters map infinity and
 * NaN texts to "∞" signs and may scale by 10^4. The remaining converters map a state to
 * visibility, clamp a month count into day or month text, and carry a time of day across date
 * edits.
 */
#region

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using SysavanPlugin.Properties;
using PlugIn;

#endregion

namespace SysavanPlugin.Helpers
{
    public class ConcentrationConverter2 : IMultiValueConverter
    {
        /// <summary>
        /// ru-RU uses a comma as its decimal separator, so each converter replaces dots with commas
        /// before parsing, and input with either separator is read.
        /// </summary>
        readonly IFormatProvider _culture = new CultureInfo("ru-RU", true);

        /// <summary>
        /// Holds the text from the first '+' onward, '+' included. Convert sets it and ConvertBack
        /// appends it, so every binding that shares this instance also shares this cache.
        /// </summary>
        private string _oldStr;
        private int _accuracy;

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value becomes "0+0+0", which shows 0 and caches "+0+0". Any other value is
            // expected to contain a '+' after the number.
            var sourceValue = values[0] != null ? values[0].ToString().Replace(".", ",") : "0+0+0";
            _accuracy = int.Parse(values[1].ToString());
            var format = "F" + _accuracy;
            _oldStr = sourceValue.Substring(sourceValue.IndexOf('+'));
            // For example, "1.5+2+3" with accuracy 3 caches "+2+3" and parses 1.5, which is shown
            // as F3. ToString(format) uses the thread's current culture, not _culture.
            return double.Parse(sourceValue.Substring(0, sourceValue.IndexOf("+", StringComparison.Ordinal)), _culture).ToString(format);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            double outValue;
            // Edited text that parses is rejoined with the cached tail, so "2.25" becomes
            // "2,25+2+3". Text that fails to parse becomes "0+2+3". The accuracy goes back
            // unchanged as the second value.
            if(Double.TryParse(value.ToString().Replace(".", ","), NumberStyles.Float | NumberStyles.AllowThousands, _culture, out outValue))
            {
                var convertedValue = value.ToString().Replace(".", ",");
                return new object[] { convertedValue + _oldStr, _accuracy };
            }
            return new object[] { "0" + _oldStr, _accuracy };
        }
    }

    /// <summary>
    /// Single-value form of the same split: the accuracy is fixed at eight decimals and only the
    /// tail is cached.
    /// </summary>
    public class ConcentrationConverter : IValueConverter
    {
        readonly IFormatProvider _culture = new CultureInfo("ru-RU", true);

        private string _oldStr;
        private int _accuracy;

        /// <summary>
        /// Follows the same steps as ConcentrationConverter2.Convert, with "F8" in place of a bound
        /// accuracy.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var sourceValue = value != null ? value.ToString().Replace(".", ",") : "0+0+0";
            _oldStr = sourceValue.Substring(sourceValue.IndexOf('+'));
            return double.Parse(sourceValue.Substring(0, sourceValue.IndexOf("+", StringComparison.Ordinal)), _culture).ToString("F8"); 
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double outValue;
            if (double.TryParse(value.ToString().Replace(".", ","), NumberStyles.Float | NumberStyles.AllowThousands, _culture, out outValue))
            {
                return value.ToString().Replace(".", ",") + _oldStr;
            }
            else
            {
                return "0" + _oldStr;
            }
        }
    }

    public class MultiConcentrationConverter : IMultiValueConverter
    {
        readonly IFormatProvider _culture = new CultureInfo("ru-RU", true);

        private int _accuracy;

        /// <summary>
        /// values[0] is the number text and values[1] the decimal count. An optional boolean
        /// values[2] turns on scaling.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var sourceValue = values[0].ToString().Replace(".", ",");

            // These checks see the value after dots become commas, so they match only the exact
            // texts listed.
            if(sourceValue.Equals("NaN") || sourceValue.Equals("Infinity") || sourceValue.Equals("-Infinity") || sourceValue.Equals("бесконечность") || sourceValue.Equals("-бесконечность"))
            {
                // Only the negative texts show as "-∞". "NaN" and the other listed texts show as
                // "∞".
                if(sourceValue.Equals("-бесконечность") || sourceValue.Equals("-Infinity"))
                {
                    sourceValue = "-∞";
                    return sourceValue;
                    
                }

                sourceValue = "∞";
                return sourceValue;
            }

            _accuracy = int.Parse(values[1].ToString());
            var format = "F" + _accuracy;
            var index = sourceValue.IndexOf("+", StringComparison.Ordinal);
            // Unlike the converters above, text without a '+' is parsed whole. For example,
            // "0.0012" with accuracy 2 and a true flag gives 0.0012 × 10^4 = 12, shown as "12.00"
            // in the current culture's format.
            var output = double.Parse((index != -1) ? sourceValue.Substring(0, index) : sourceValue, _culture);
            if(values.Length > 2 && (bool)values[2])
            {
                output *= Math.Pow(10, 4);
            }
            return output.ToString(format);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class MultiUnitConcentrationConverter : IMultiValueConverter
    {
        readonly IFormatProvider _culture = new CultureInfo("ru-RU", true);

        private int _accuracy;
        
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            
            var sourceValue = values[0].ToString().Replace(".", ",");
            // DependencyProperty.UnsetValue prints as "{DependencyProperty.UnsetValue}", and its
            // dot has become a comma here, so an unset binding source shows "n/d".
            if(sourceValue.Equals("{DependencyProperty,UnsetValue}"))
            {
                return "n/d";
            }

            if (sourceValue.Equals("NaN") || sourceValue.Equals("Infinity") || sourceValue.Equals("-Infinity") || sourceValue.Equals("бесконечность") || sourceValue.Equals("-бесконечность"))
            {
                if (sourceValue.Equals("-бесконечность") || sourceValue.Equals("-Infinity"))
                {
                    sourceValue = "-∞";
                    return sourceValue;

                }

                sourceValue = "∞";
                return sourceValue;
            }

            // values[1] is the decimal count. values[2] must be a bool, and values[3] and
            // values[4] must be ConcentrationUnit values, or the casts below throw.
            _accuracy = int.Parse(values[1].ToString());

            var format = "F" + _accuracy;

            var index = sourceValue.IndexOf("+", StringComparison.Ordinal);
            var output = double.Parse((index != -1) ? sourceValue.Substring(0, index) : sourceValue, _culture);
            // The flag chooses which of the two units decides on scaling: values[3] when true,
            // values[4] when false. Only PPM scales by 10^4.
            if((bool)values[2])
            {
                if((ConcentrationUnit)values[3] == ConcentrationUnit.PPM)
                {
                    output *= Math.Pow(10, 4);
                }
            }
            else
            {
                if((ConcentrationUnit)values[4] == ConcentrationUnit.PPM)
                {
                    output *= Math.Pow(10, 4);
                }
            }
            return output.ToString(format);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class PlaceGetDefectsMenuItemVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value or any other state collapses the item. It is visible only in the three
            // states listed.
            return ((int?)value == (int?)OsmState.Working ||
                   (int?)value == (int?)OsmState.InSpare ||
                   (int?)value == (int?)OsmState.OutOfService) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Turns a time in months into text that is capped at six months, with spans under one month
    /// shown in days.
    /// </summary>
    public class MinimalTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var timeStr = value.ToString();

            if(string.IsNullOrEmpty(timeStr))
            {
                return string.Empty;
            }
            // Negative values and the listed infinity and NaN texts fall back to the six-month
            // maximum.
            if(timeStr.Equals("бесконечность") || timeStr.StartsWith("-") || timeStr.Equals("NaN"))
            {
                return "6 " + Resources.Calculation_MinimalTimeInDefect_Month;
            }
            // Parsed with the thread's current culture.
            var time = double.Parse(timeStr);
            if(time > 0 && time < 1)
            {
                // Fractions of a month count as 30 days each, so 0.4 gives 12 days. Math.Round
                // rounds halves to even, so 0.25 gives 7.5, which rounds to 8.
                time = Math.Round(time * 30);
                return time + " " + Resources.Calculation_MinimalTimeInDefect_Day;
            }
            if(time.Equals(0))
            {
                return time + " " + Resources.Calculation_MinimalTimeInDefect_Day;
            }
            // Above six months the text is capped at "6". Otherwise the count is rounded, so 2.6
            // shows as 3 months.
            if(time > 6)
            {
                return "6" + " " + Resources.Calculation_MinimalTimeInDefect_Month;
            }
            return Math.Round(time) + " " + Resources.Calculation_MinimalTimeInDefect_Month;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class DateTimeConverter : IValueConverter
    {
        readonly IFormatProvider _culture = new CultureInfo("ru-RU", true);

        /// <summary>
        /// The time of day seen by the last Convert. It is zero until Convert runs, so ConvertBack
        /// would then give midnight.
        /// </summary>
        private TimeSpan _time;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var date = DateTime.Parse(value.ToString(), _culture);
            _time = date.TimeOfDay;
            // The value passes through unchanged, and only its time of day is recorded.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var result = DateTime.Parse(value.ToString(), CultureInfo.CreateSpecificCulture("ru-RU"));
            // Only the date part of the edited text is kept. The recorded hours, minutes and
            // seconds are put back, so 14:30:05 survives a date edit, but milliseconds are lost.
            return new DateTime(result.Year, result.Month, result.Day, _time.Hours, _time.Minutes, _time.Seconds);
        }
    }
}
