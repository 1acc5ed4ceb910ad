/*
 * Maps ion polarity to a selector index: Positive is 0 and anything else is 1, while index 0 maps
 * back to Positive and any other index to Negative.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Rennodex.MSD.Settings.UI
{
    public class IonPolarityToIndex: IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (Polarity)value == Polarity.Positive ? 0 : 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (int)value == 0 ? Polarity.Positive : Polarity.Negative;
        }

        #endregion
    }
}
