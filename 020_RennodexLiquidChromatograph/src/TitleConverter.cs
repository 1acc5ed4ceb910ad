/*
 * Appends the entry assembly's version to the bound title, formatted as "title - version".
 * Converting back leaves the source unchanged.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;

namespace Rennodex.LiquidChromatograph
{
	class TitleConverter : ConverterBase<TitleConverter>
	{
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var assemlyName = Assembly.GetEntryAssembly().GetName();
			return string.Format("{0} - {1}", value, assemlyName.Version);
		}

		public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Binding.DoNothing;
		}
	}
}
