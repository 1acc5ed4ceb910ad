/*
 * Turns booleans into WPF Visibility for single bindings and multi-bindings, through a shared
 * instance made on first use. Only a boxed true counts: false, null or a value of another type
 * collapses the element.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Rennodex.Controls.Common
{
    /// <summary>Visible for true (all values true in a multi-binding), otherwise Collapsed.</summary>
    public class BoolToVisibility : IValueConverter, IMultiValueConverter
    {
        private static BoolToVisibility _instance;

        public static BoolToVisibility Instance
        {
            get { return _instance ?? (_instance = new BoolToVisibility()); }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return true.Equals(value) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // An empty array gives Visible, because All is true when there is nothing to test. A
            // null array gives Collapsed.
            return values != null && values.All(v => true.Equals(v)) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both Hidden and Collapsed map back to false.
            return Visibility.Visible.Equals(value);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
