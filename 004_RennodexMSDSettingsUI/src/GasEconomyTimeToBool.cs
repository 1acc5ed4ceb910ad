/*
 * Turns a nullable number into a checked state: non-null reads as true, and writing true back
 * gives 10.0 while false gives an empty double?.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Rennodex.MSD.Settings.UI
{
    public class GasEconomyTimeToBool : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !ReferenceEquals(value, null);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool) value ? 10.0 : new double?();
        }
    }
}
