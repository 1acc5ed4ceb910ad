using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Rennodex.Chromatogram.FormulaCalculator.Process.UI.Properties;

namespace Rennodex.Chromatogram.FormulaCalculator.Process.UI
{
    /// <summary>
    /// Конвертер отображения списка.
    /// </summary>
    public class FormulaKeyConverter : IValueConverter
    {
        #region Singleton impl

        private static FormulaKeyConverter _instance;

        /// <summary>
        /// Singleton instance
        /// </summary>
        public static FormulaKeyConverter Instance
        {
            // The instance is created lazily without locking, so concurrent first access may
            // create two instances, which is harmless because the converter keeps no state.
            get { return _instance ?? (_instance = new FormulaKeyConverter()); }
        }

        #endregion

        #region Implementation of IValueConverter

        /// <summary>
        /// <see cref="IValueConverter.Convert"/>
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The key is inserted into the localized resource pattern at placeholder zero; a null
            // key formats as empty text, not an error.
            return string.Format(Resources.KeyConverter_Convert_Формула__0_, value);
        }

        /// <summary>
        /// <see cref="IValueConverter.ConvertBack"/>
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding.DoNothing leaves the source unchanged, so the caption shown in the list
            // never writes back to the formula key.
            return Binding.DoNothing;
        }

        #endregion
    }
}
