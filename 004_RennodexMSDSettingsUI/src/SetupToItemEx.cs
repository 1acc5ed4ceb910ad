/*
 * Maps a setup name to an entry of Helper.GetSetupList for the IonPolarity set on the converter,
 * treating the list's last entry as no setup; any exception yields null.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Collections.ObjectModel;
using System.Globalization;

namespace Rennodex.MSD.Settings.UI
{
    public class SetupToItemEx : IValueConverter
    {
        /// <summary>
        /// Set IonPolarity before the binding evaluates, because a converter raises no change
        /// notice and changing it later won't refresh bindings.
        /// </summary>
        private Polarity em;

        public Polarity IonPolarity
        {
            get { return em; }
            set { em = value; }
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                ObservableCollection<string> details = Helper.GetSetupList(IonPolarity);
                string val = (string)value;
                // A null, empty or unknown name shows the last entry. An empty list makes Last
                // throw, which is caught and turned into null.
                return string.IsNullOrEmpty(val) ? details.Last() : details.Any(a => a == val) ? val : details.Last();
            }
            catch (Exception)
            {
                return null;

            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                ObservableCollection<string> details = Helper.GetSetupList(IonPolarity);
                string val = (string)value;
                // Choosing the last entry stores null, so no setup round-trips through both
                // directions.
                return val == details.Last() ? null : val;
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion
    }
}
