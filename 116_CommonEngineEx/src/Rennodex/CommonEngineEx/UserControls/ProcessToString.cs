/*
 * Turns plugin metadata into display text for WPF bindings. It returns the matching process
 * plugin's Name when PluginFactory.Processes yields one, and otherwise the metadata Id.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Rennodex.Chromatogram.Manager;
using Rennodex.Chromatogram.Model;

namespace Rennodex.CommonEngineEx.UserControls
{
    public class ProcessToString : IValueConverter
    {
        public static string ToString(object value)
        {
            // Null or any non-metadata value fails this type test and gets the fixed placeholder
            // text.
            if (!(value is IPluginMetadata)) return "Пусто";
            var meta = value as IPluginMetadata;
            var plug = PluginFactory.Processes[meta];
            if (plug != null) return plug.Name;
            return meta.Id;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ToString(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
