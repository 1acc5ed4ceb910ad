/*
 * Two WPF value converters for bindings: one maps a bool to Visible or Collapsed and back, and the
 * other turns a list box item container into its one-based row position as text.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;

namespace Rennodex.MSD.Settings.UI
{
	public class BooleanToVisibility : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return (bool)value ? Visibility.Visible : Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return (Visibility) value == Visibility.Visible;
		}
	}
    
	public class RowIndexToString : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The container's zero-based index in its owning ListBox gets one added, so the first
			// row shows "1"; the invariant culture keeps the digits the same in every locale.
			ListBoxItem obj = value as ListBoxItem;
            ListBox list = ItemsControl.ItemsControlFromItemContainer(obj) as ListBox;

            return (list.ItemContainerGenerator.IndexFromContainer(obj) + 1).ToString(CultureInfo.InvariantCulture);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new Exception("");
		}
	}

}
