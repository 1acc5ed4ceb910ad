/*
 * Value converters that show nullable numbers as text and turn typed text back into a number. A
 * null shows the default value, optionally marked with a trailing asterisk. Parsing uses the base
 * converter's helpers.
 */
using Rennodex.Controls.Common;
using Rennodex.MSD.Settings.UI;

namespace TestSettings.UserControls
{
    public class NullDoubleToString : DoubleValidationConverter
    {
        public bool Show { get; set; }
        public double DefValue { get; set; }

        public override object Convert(object value,
                                       System.Type targetType,
                                       object parameter,
                                       System.Globalization.CultureInfo culture)
        {
            // The displayed text is kept in OldValue as well as returned. E.g. DefValue 2.5 with
            // Show true and a null value gives "2.5*", while a value of 3 gives "3".
            OldValue = value == null ? DefValue.ToString(System.Globalization.CultureInfo.InvariantCulture) : ((double)value).ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (Show && value == null)
            {
                OldValue += "*";
            }
            return OldValue;
        }
        public override object ConvertBack(object value,
                                           System.Type targetType,
                                           object parameter,
                                           System.Globalization.CultureInfo culture)
        {
            // PrepereConvertBack and GetValue come from the base converter and work on CurValue.
            // The result then passes through MakeInRange, and OldValue is set to CurValue.
            PrepereConvertBack((string)value);
            var res = (double?)GetValue(CurValue, Min);
            res = MakeInRange((double)res);
            OldValue = CurValue;

            return res;
        }
    }

    public class NullIntToString : IntValidationConverter
    {
        public bool Show { get; set; }
        public int DefValue { get; set; }

        public override object Convert(object value,
                                       System.Type targetType,
                                       object parameter,
                                       System.Globalization.CultureInfo culture)
        {
            // Same as the double converter's Convert, in the invariant culture; e.g. DefValue 4
            // with Show true and a null value gives "4*".
            OldValue = value == null ? DefValue.ToString(System.Globalization.CultureInfo.InvariantCulture) : ((int)value).ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (Show && value == null)
            {
                OldValue += "*";
            }
            return OldValue;
        }
        public override object ConvertBack(object value,
                                           System.Type targetType,
                                           object parameter,
                                           System.Globalization.CultureInfo culture)
        {
            // Mirrors the double ConvertBack, using the base converter's int helpers.
            PrepereConvertBack((string)value);
            var res = (int?)GetValue(CurValue, Min);
            res = MakeInRange((int)res);
            OldValue = CurValue;
            return res;
        }
    }
}
