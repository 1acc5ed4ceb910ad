/*
 * Displays the port held in CommandLine.GcPort, when it has a value, in place of the bound value;
 * otherwise the bound value passes through. ConvertBack returns edits untouched, so the override
 * affects only what is displayed.
 */
#region Using directives

using System;
using System.Globalization;
using System.Windows.Data;
using Rennodex.GCEmulator.VirtualChromatograph.Helpers;
using Rennodex.GCEmulator.VirtualChromatograph.Properties;

#endregion

namespace Rennodex.GCEmulator.VirtualChromatograph.UI
{
    public class PortConverter : IValueConverter
    {
        /// <summary>
        /// Если стратовали c нестандатным 
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var p = CommandLine.GcPort;
            return p.HasValue ? p.GetValueOrDefault() : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
