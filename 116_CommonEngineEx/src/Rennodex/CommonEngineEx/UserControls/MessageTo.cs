/*
 * Turns a Message into either a Visibility or a piece of its '@'-separated Description, depending
 * on the binding's target type and parameter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using CommonEngineEx.Classes;

namespace Rennodex.CommonEngineEx.UserControls
{
	public class MessageTo : IValueConverter
	{
		#region Implementation of IValueConverter

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var chm = value as Chromatogram.Model.Message;
			if (chm.IsNull())
				return Binding.DoNothing;

			if (targetType == typeof(Visibility))
				return chm.Action.IsNull() ? Visibility.Collapsed : Visibility.Visible;
			// With no parameter, the text after the first '@' is returned, or "Исправить." if that
			// text is missing or empty. With a parameter, the text before it is returned. For
			// example, "A@B" gives "B" with no parameter and "A" with one. "A" gives "Исправить."
			// and "A".
			var descriptions = chm.Description.Split('@');
			if (descriptions.Length < 2)
			{
				return parameter.IsNull() ? "Исправить." : chm.Description;
			}
			return parameter.IsNull() ? (string.IsNullOrEmpty(descriptions[1]) ? "Исправить." : descriptions[1]) : descriptions[0];
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
