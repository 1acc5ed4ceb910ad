using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using PlugIn;

namespace SysavanPlugin.Helpers
{
    /// <summary>Преобразователь значения типа плагина отчета в значение видимости.</summary>
    public class ReportPluginVisibilityConverter : IValueConverter
    {
        /// <summary>Конвертирует значение.</summary>
        /// <returns>Значение, возвращенное преобразователем.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any plugin value except None makes the element visible; a null or non-ReportPlugin
            // value throws on the cast.
            return (ReportPlugin)value == ReportPlugin.None ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>Преобразует обратно.</summary>
        /// <returns>Значение, возвращенное преобразователем.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; two-way bindings through this converter throw.
            throw new NotSupportedException();
        }
    }
}
