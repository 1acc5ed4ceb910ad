/*
 * Shows a null value as an empty string and passes any other value to the base double conversion;
 * ConvertBack is inherited unchanged.
 */
using System;
using System.Globalization;

namespace Rennodex.MSD.Settings.UI
{
    public class GasEconomyTimeToString : DoubleValidationConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? string.Empty : base.Convert(value, targetType, parameter, culture);
        }
    }
}
