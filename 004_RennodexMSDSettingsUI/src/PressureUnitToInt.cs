/*
 * Maps PressureUnit values to selector indexes and back, with mTorr at 0, Pa at 1 and bar at 2.
 */
using System;
using System.Globalization;
using System.Windows.Data;


namespace Rennodex.MSD.Settings.UI
{
    public class PressureUnitToInt : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch ((PressureUnit) value)
            {
                case PressureUnit.mTorr:
                    return 0;
                case PressureUnit.Pa:
                    return 1;
                case PressureUnit.bar:
                    return 2;
                // Any other unit, Ignore included, gives -1, which a selector shows as no
                // selection; converting that -1 back yields Ignore.
                default:
                    return -1;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed int, or the cast throws.
            switch ((int) value)
            {
                case 0:
                    return PressureUnit.mTorr;
                case 1:
                    return PressureUnit.Pa;
                case 2:
                    return PressureUnit.bar;
                default:
                    // Unlike the sibling converters, an unknown index writes PressureUnit.Ignore
                    // back to the source.
                    return PressureUnit.Ignore;
            }
        }
    }
}
