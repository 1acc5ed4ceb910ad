/*
 * Picks a localized header for a DirectInputType: Wire gives the current or coil-speed text, and
 * any other value gives the temperature or speed text, depending on whether a converter parameter
 * is supplied.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Rennodex.MSD.Settings.UI
{
    public class InputTypeToHeader : IValueConverter
    {
        public static string ConvertToString(DirectInputType value, object parameter = null)
        {
            // Only whether Helper.IsNull reports the parameter as null matters; the parameter's
            // value is never read.
            if (Helper.IsNull(parameter)) return value == DirectInputType.Wire
                       ? Properties.Resources.WindowSetup_DirectCurrent
                       : Properties.Resources.WindowSetup_DirectTemperature;
            return value == DirectInputType.Wire
                       ? Properties.Resources.WindowSetup_DirectCoilSpeed
                       : Properties.Resources.WindowSetup_DirectSpeed;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConvertToString((DirectInputType) value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: converting back throws.
            throw new NotSupportedException();
        }
    }
}
