/*
 * Maps a setup name to an entry of the string list held by the CollectionViewSource passed as the
 * parameter, where the list's last entry stands for no setup.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Collections.ObjectModel;
using System.Globalization;

namespace Rennodex.MSD.Settings.UI
{
    public class SetupToItem : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ObservableCollection<string> details = (ObservableCollection<string>)((CollectionViewSource)parameter).Source;
            string val = (string)value;
            // A null, empty or unknown name selects the last entry, so with items A, B and None,
            // the name "C" shows None.
            return string.IsNullOrEmpty(val) ? details.Last() : details.Any(a => a == val) ? val : details.Last();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ObservableCollection<string> details = (ObservableCollection<string>)((CollectionViewSource)parameter).Source;
            string val = (string)value;
            // Choosing the last entry stores null, which Convert turns back into that entry.
            return val == details.Last() ? null : val;
        }

        #endregion
    }
}
