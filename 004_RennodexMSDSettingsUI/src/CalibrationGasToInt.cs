using System;
using System.Globalization;
using System.Windows.Data;

namespace Rennodex.MSD.Settings.UI
{
    /// <summary>
    /// Maps the gas to a selector index. Unknown values fall back to index 2, and unknown indices
    /// fall back to the third gas, so the two directions stay consistent.
    /// </summary>
    public class CalibrationGasToInt : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch ((CalibrationGas) value)
            {
                case CalibrationGas.Heksache:
                    return 0;
                case CalibrationGas.Perfluorrotribule:
                    return 1;
                case CalibrationGas.PerfluorrotributsilaminaPhhqfm:
                    return 2;
                default:
                    return 2;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws if the binding supplies anything other than a boxed int.
            switch ((int) value)
            {
                case 0:
                    return CalibrationGas.Heksache;
                case 1:
                    return CalibrationGas.Perfluorrotribule;
                case 2:
                    return CalibrationGas.PerfluorrotributsilaminaPhhqfm;
                default:
                    return CalibrationGas.PerfluorrotributsilaminaPhhqfm;
            }
        }
    }
}
