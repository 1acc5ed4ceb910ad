/*
 * Colors a message black, or red when its MessageType is Error.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using Rennodex.Chromatogram.Model;

namespace Rennodex.CommonEngineEx.UserControls
{
	public class TypeToBrush : IValueConverter
	{
		/// <summary>
		/// The two brushes are shared by every call, so each conversion returns one of the same two
		/// objects.
		/// </summary>
		private SolidColorBrush clNormal = new SolidColorBrush(Colors.Black);
		private SolidColorBrush clRed = new SolidColorBrush(Colors.Red);

		#region Implementation of IValueConverter

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			try
			{
				// Unboxing throws for null or for a value that is not a MessageType, and the catch
				// then gives black.
				var messType = (MessageType)value;
				return messType == MessageType.Error ? clRed : clNormal;
			}
			catch (Exception)
			{
				return clNormal;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
