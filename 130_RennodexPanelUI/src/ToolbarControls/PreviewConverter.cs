/*
 * Binding converter producing a preview brush for a toolbar control. It paints a freshly created
 * instance from GetControl, not the control passed in.
 */
using Rennodex.Panel.UI.Common.Helpers;
using System;
using System.Windows.Markup;
using System.Windows;
using System.Windows.Media;

namespace Rennodex.Panel.UI.ToolbarControls
{
	internal class PreviewConverter : ConverterBase<PreviewConverter>
	{
		public override object Convert(
			object value,
			Type targetType,
			object parameter,
			System.Globalization.CultureInfo culture)
		{
			var control = value as IToolbarControl;
			if (control == null)
			{
				// Non-control values, including null, give no brush.
				return null;
			}

			return new VisualBrush(control.GetControl() as FrameworkElement);
		}
	}
}
