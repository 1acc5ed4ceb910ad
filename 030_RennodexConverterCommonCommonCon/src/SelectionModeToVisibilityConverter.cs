using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Rennodex.Converter.Common.CommonControls
{
    /// <summary>
    ///     Represents the SelectionModeToVisibilityConverter.
    /// </summary>
    internal class SelectionModeToVisibilityConverter : ConverterBase<SelectionModeToVisibilityConverter>
    {
        #region Overrides of ConverterBase

        /// <summary>
        ///     Converts a value.
        /// </summary>
        /// <param name="value">The value produced by the binding source. </param>
        /// <param name="targetType">The type of the binding target property. </param>
        /// <param name="parameter">The converter parameter to use. </param>
        /// <param name="culture">The culture to use in the converter. </param>
        /// <returns>
        ///     A converted value.If the method returns null, the valid null value is used.
        /// </returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or unset value counts as visible, so the control still shows before the
            // binding resolves. Any other value must be a DataGridSelectionMode, or the cast
            // throws. Only Extended shows the control; Single collapses it.
            return value == null || value == DependencyProperty.UnsetValue || (DataGridSelectionMode)value == DataGridSelectionMode.Extended ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion
    }
}
