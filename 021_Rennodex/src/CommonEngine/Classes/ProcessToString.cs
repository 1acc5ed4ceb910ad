/*
 * A one-way converter that displays a process plugin by name. IPluginMetadata values are looked up
 * in PluginFactory.Processes; the plugin's Name is shown, or the metadata Id when the lookup gives
 * null. Every other value, including null, shows the "empty" resource string. ConvertBack throws.
 */
using System;
using System.Globalization;
using Rennodex.Chromatogram.Manager;
using Rennodex.Chromatogram.Model;

namespace Rennodex.CommonEngine.Classes
{
    public class ProcessToString : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Static, so code outside bindings can use the same text as Convert.
        /// </summary>
        public static string ToString(object value)
        {
            if (!(value is IPluginMetadata))
            {
                return global::CommonEngine.Properties.Resources.ProcessToString_ToString_Пусто;
            }
            IPluginMetadata metaData = (IPluginMetadata)value;
            IProcessPlugin process = PluginFactory.Processes[metaData];
            if (process != null)
            {
                return process.Name;
            }
            return metaData.Id;
        }

        #region IValueConverter members

        public object Convert(
            object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ToString(value);
        }

        public object ConvertBack(
            object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion IValueConverter members
    }
}
