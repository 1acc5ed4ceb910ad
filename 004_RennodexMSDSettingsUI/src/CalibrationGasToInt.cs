/*
 * Maps CalibrationGas values to selector indexes and back, with SmallFlow at 0, BigFlow at 1 and
 * Off at 2.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Rennodex.MSD.Settings.UI
{
    public class CalibrationGasToInt : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch ((CalibrationGas) value)
            {
                case CalibrationGas.SmallFlow:
                    return 0;
                case CalibrationGas.BigFlow:
                    return 1;
                case CalibrationGas.Off:
                    return 2;
                // Unknown enum values show the same index as Off, matching ConvertBack's default,
                // so they select Off rather than nothing.
                default:
                    return 2;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch ((int) value)
            {
                case 0:
                    return CalibrationGas.SmallFlow;
                case 1:
                    return CalibrationGas.BigFlow;
                case 2:
                    return CalibrationGas.Off;
                // Any other index, such as -1 from an empty selection, writes Off to the source;
                // the value must be a boxed int or the cast throws.
                default:
                    return CalibrationGas.Off;
            }
        }
    }
}
