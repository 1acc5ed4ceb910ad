/*
 * Turns a Message into either the visibility of its action control or one piece of its
 * Description. When the target is Visibility, only whether an Action is set counts. Otherwise the
 * Description is split on '@': with no parameter the converter returns the text after '@', and
 * with any parameter the text before it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Rennodex.Chromatogram.Model;
using Rennodex.CommonEngine.Classes;

namespace Rennodex.Analytic3.UserControls
{
	public class MessageTo : IValueConverter
	{
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
		public object Convert(object value,
			Type targetType,
				object parameter, CultureInfo culture)
		{
			var msg = value as Message;
			if (Common.IsNull(msg))
			{
				return Binding.DoNothing;
			}
			if (targetType == typeof(Visibility))
			{
				return Common.IsNull(msg.Action) ? Visibility.Collapsed : Visibility.Visible;
			}
			// For "abc@def" the result is "def" with no parameter and "abc" with a parameter; for
			// "abc@" with no parameter it is the default caption, since split[1] is empty.
			var split = msg.Description.Split('@');
			if (split.Length < 2)
			{
				// With no '@' there is no second part, so a bound action label gets the fixed
				// default caption and any other binding gets the whole Description.
				return Common.IsNull(parameter) ? "Исправить." : msg.Description;
			}
			return Common.IsNull(parameter) ? string.IsNullOrEmpty(split[1]) ? "Исправить." : split[1] : split[0];
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		public object ConvertBack(object value,
			Type targetType,
				object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
