using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PlugIn;

namespace SysavanPlugin.Helpers
{
    /// <summary>
    /// Shows a header or footer field only when headers and footers are enabled and the field's Tag
    /// differs from the report's current location. Expects values in this order: bool flag,
    /// HeaderFooterLocation, then the TextBlock or TextBox itself.
    /// </summary>
    public class HeaderFooterVisibilityConverter : IMultiValueConverter
    {
        /// <summary>Конвертирует значение.</summary>
        /// <returns>Значение, возвращенное преобразователем.</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Direct casts throw if a binding delivers DependencyProperty.UnsetValue instead of a
            // bool or enum during load.
            bool showHeaderFooter = (bool)values[0];
            HeaderFooterLocation headerFooterTypeKey = (HeaderFooterLocation)values[1];
            // Строка может быть TextBlock или TextBox, в зависимости от этого получаем разный тип присоединенного свойства.
            var tag = values[2].GetType() == typeof(TextBlock)
                ? ((TextBlock) values[2]).Tag.ToString().ToUpper()
                : ((TextBox) values[2]).Tag.ToString().ToUpper();
            // The tag is read before this check, so a control without a Tag throws even when
            // headers are off.
            if (!showHeaderFooter)
            {                
                return Visibility.Collapsed;
            }

            // если текущая локация отчета совпадает с локацией поля, то скрываем поле.
            if(headerFooterTypeKey.ToString().Equals(tag))
            {
                    // Compares the enum name against the upper-cased Tag, so Tags must hold the
                    // enum member name in upper case to match.
                    return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Visible;
            }
        }
            
        /// <summary>Преобразует обратно.</summary>
        /// <returns>Значение, возвращенное преобразователем.</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One-way only; two-way bindings through this converter throw.
            throw new NotSupportedException();
        }
    }
}
