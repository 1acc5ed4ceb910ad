/*
 * A one-way WPF converter that shows a chromatogram as its Number followed by Common.SubNumber of
 * it. Null, or any value that is not a Chromatogram, shows as "-". ConvertBack throws.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Rennodex.Chromatogram.Model;
using System.Windows.Data;

namespace Rennodex.CommonEngine.Classes
{
    [Localizable(false)]
    public class ChromatogramToNumber : IValueConverter
    {
        #region Члены IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var chromatogram = value as Chromatogram.Model.Chromatogram;
            if (chromatogram == null)
            {
                return "-";
            }
            return chromatogram.Number + Common.SubNumber(chromatogram);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }        

        #endregion
    }
}
