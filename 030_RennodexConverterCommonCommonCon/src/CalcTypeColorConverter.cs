using System;
using System.Globalization;
using System.Windows.Media;

namespace Rennodex.Converter.Common.CommonControls
{
    /// <summary>
    /// Turns a color text into a Color for binding; no text gives Transparent rather than null.
    /// </summary>
    internal class CalcTypeColorConverter : ConverterBase<CalcTypeColorConverter>
    {
        #region Overrides of ConverterBase

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value.If the method returns null, the valid null value is used.
        /// </returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var cstr = value as string;

            // Text that is not a known color name or color code makes ConvertFromString throw, so
            // only empty input is caught here.
            return string.IsNullOrEmpty(cstr) ? Colors.Transparent : ColorConverter.ConvertFromString(cstr);
        }

        #endregion
    }
}
