/*
 * Colours message text by severity: Critical messages get a red brush and every other value gets a
 * black one.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Rennodex.Chromatogram.Model;

namespace Rennodex.Analytic3.UserControls
{
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Brush")]
	public class TypeToBrush : IValueConverter
	{
		/// <summary>
		/// Both brushes are created once per converter instance and shared by every binding that
		/// uses that instance.
		/// </summary>
		private SolidColorBrush clNormal = new SolidColorBrush(Colors.Black);
		private SolidColorBrush clRed = new SolidColorBrush(Colors.Red);

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// If the value is null or not a MessageType, the unboxing cast throws and the catch
			// falls back to the black brush.
			try
			{
				return (MessageType)value == MessageType.Critical ? clRed : clNormal;
			}
			catch (Exception)
			{
				return clNormal;
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
