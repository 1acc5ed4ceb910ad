/*
 * Converts an integer setting to text for display and turns edited text back into an int clamped
 * to Min..Max. Convert stores the text it shows in OldValue. ConvertBack passes the edit to
 * PrepereConvertBack, parses CurValue with Min as the fallback, clamps the result, then sets
 * OldValue to CurValue. The range and not-a-number messages go out only when CurValue differs from
 * OldValue and the matching shown flag is still false.
 */
using System;
using System.Globalization;

namespace Rennodex.MSD.Settings.UI
{
    public class IntValidationConverter: BaseValidationConverter<int>
    {
        protected override int MakeInRange(int value)
        {
            // When Min >= Max no range is enforced; with Min = Max = 0, for example, every int
            // passes unchanged.
            if (Min >= Max) return value;

            // With Min 1 and Max 100, an input of 0 becomes 1 and 250 becomes 100.
            if (value < Min)
            {
                value = Min;
                if (CurValue != OldValue)
                    if (!IsRangeMessageShown)
                        RangeMessageBeenShown(string.Format(ErrRange, Min, Max));
            }
            else if (value > Max)
            {
                value = Max;
                if (CurValue != OldValue)
                    if (!IsRangeMessageShown)
                        RangeMessageBeenShown(string.Format(ErrRange, Min, Max));
            }

            return value;
        }

        protected override int GetValue(string value, int defValue)
        {
            int num;
           try
            {
                // Parsing uses the invariant culture, so group separators such as "1,000" make it
                // fail.
                num = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
           catch
            {
                // Any failure, including a number too large for int, falls back to defValue.
                num = defValue;
                if(CurValue != OldValue)
                    if(!IsErrNotNumberShown)
                        ErrNotNumberBeenShown(ErrNotNumber);
            }
            return num;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound source value must be non-null, since ToString is called on it directly.
            OldValue = value.ToString();
            return OldValue;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            PrepereConvertBack((string)value);
            var num = GetValue(CurValue, Min);
            num = MakeInRange(num);
            // Recording the accepted text means a later ConvertBack of the same text raises no
            // messages.
            OldValue = CurValue;
            return num;
        }
    }
}
