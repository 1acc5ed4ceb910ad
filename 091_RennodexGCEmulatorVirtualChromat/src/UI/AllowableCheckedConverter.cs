/*
 * Converts between a list of allowed indexes and the checked state of one checkbox for each
 * AllowableItem. The item comes from the DataContext of the element passed as the converter
 * parameter. ConvertBack finds the enclosing AllowableControl and rebuilds its whole index list,
 * so toggling one box yields a new sorted array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Rennodex.GCEmulator.VirtualChromatograph.UI
{
	internal class AllowableCheckedConverter : IValueConverter
	{
		/// <summary>
		/// Returns true when the bound list holds this item's Index. For example, value [0, 2] and
		/// Index 2 give true. A missing parameter or item gives false, and a null or non-enumerable
		/// value gives true because no list means nothing is restricted.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			FrameworkElement frameworkElement = parameter as FrameworkElement;
			if (frameworkElement == null)
			{
				return false;
			}
			AllowableItem allowableItem = frameworkElement.DataContext as AllowableItem;
			if (allowableItem == null)
			{
				return false;
			}
			IEnumerable enumerable = value as IEnumerable;
			if (enumerable == null)
			{
				return true;
			}
			return enumerable.OfType<object>().Select(new Func<object, int>(System.Convert.ToInt32)).Contains(allowableItem.Index);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			FrameworkElement frameworkElement = parameter as FrameworkElement;
			if (frameworkElement == null)
			{
				return Binding.DoNothing;
			}
			AllowableItem allowableItem = frameworkElement.DataContext as AllowableItem;
			if (allowableItem == null)
			{
				return Binding.DoNothing;
			}
			AllowableControl allowableControl = FindVisualParent<AllowableControl>(frameworkElement);
			if (allowableControl == null)
			{
				return Binding.DoNothing;
			}
			// Elements are converted with Convert.ToInt32, so other numeric types in the stored list
			// are kept on write-back. No list means no restriction (every box ticked), so the change
			// starts from all the items' indexes.
			List<int> list = (allowableControl.Value as IEnumerable ?? allowableControl.Items.Select((AllowableItem r) => r.Index)).OfType<object>().Select(new Func<object, int>(System.Convert.ToInt32)).ToList();
			// Anything other than a boxed true, including null, counts as unchecked.
			bool flag = value is bool && (bool)value;
			// The Contains checks make the remove and the add idempotent, so an index is never
			// duplicated or removed twice.
			if (list.Contains(allowableItem.Index) && !flag)
			{
				list.Remove(allowableItem.Index);
			}
			if (!list.Contains(allowableItem.Index) & flag)
			{
				list.Add(allowableItem.Index);
			}
			// The result is sorted regardless of input order: a list [3, 1] with index 2 checked
			// becomes [1, 2, 3].
			return list.OrderBy((int r) => r).ToArray<int>();
		}

		/// <summary>
		/// Starts with the element itself, then walks up the visual tree, and returns null if no
		/// ancestor matches.
		/// </summary>
		private static T FindVisualParent<T>(UIElement element) where T : UIElement
		{
			UIElement uielement = element;
			while (uielement != null)
			{
				T t = uielement as T;
				if (t != null)
				{
					return t;
				}
				uielement = (VisualTreeHelper.GetParent(uielement) as UIElement);
			}
			return default(T);
		}
	}
}
