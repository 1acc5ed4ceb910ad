/*
 * Maps TypeRegistration values to selector indexes and back, with Profile at 0 and Centroid at 1,
 * the reverse of the order in the switch.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Rennodex.MSD.Settings.UI
{
    public class TypeRegistrationToInt : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch ((TypeRegistration) value)
            {
                case TypeRegistration.Centroid:
                    return 1;
                case TypeRegistration.Profile:
                    return 0;
                default:
                    // Other values give -1; in ConvertBack, any index other than 0 or 1 returns
                    // Binding.DoNothing and leaves the source unchanged.
                    return -1;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch ((int) value)
            {
                case 1:
                    return TypeRegistration.Centroid;
                case 0:
                    return TypeRegistration.Profile;
                default:
                    return Binding.DoNothing;
            }
        }
    }
}
