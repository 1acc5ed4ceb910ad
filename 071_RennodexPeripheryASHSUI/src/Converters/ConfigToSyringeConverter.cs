/*
 * Produces a one-line syringe description from an HSConfig for display bindings. A localized
 * format string is filled with the hardware syringe type holder, maximum volume, needle length and
 * scale length. Suffixes from resources are then appended when IsUpWashingEnabled or IsAirSyringe
 * is set, and a closing parenthesis ends the text. Conversion back leaves the source untouched,
 * and a lazily created shared instance can be bound instead of constructing new converters.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Data;
using Rennodex.PeripheryPlugin.Common;
using ASPropLRSS = Rennodex.PeripheryPlugin.Common.UI.Properties.Resources;

namespace Rennodex.Periphery.ASHS.UI.Converters
{
    /// <summary>Конвертер объекта конфигурации в строку с описанием типа шприца</summary>
    public class ConfigToSyringeConverter : IValueConverter
    {
        /// <summary>
        /// Created on the first read of Instance and reused for every later read.
        /// </summary>
        private static ConfigToSyringeConverter _instance;
        public static ConfigToSyringeConverter Instance
        {
            get
            {
                return _instance ?? (_instance = new ConfigToSyringeConverter());
            }
        }

        /// <summary>Конвертировать в строку</summary>
        /// <param name="value">конфиг</param>
        /// <param name="targetType">тип</param>
        /// <param name="parameter">параметр</param>
        /// <param name="culture">культура</param>
        /// <returns>строка</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var config = value as HSConfig;
            // A null or non-HSConfig value yields an empty string, so the bound text shows
            // nothing.
            if (config == null)
                return "";
            // Fills format slots 0 to 3 in order. The holder is passed as null when HardConfig is
            // missing, and string.Format renders null as empty text. Syringe is dereferenced
            // directly, so a null Syringe throws here.
            var str = new StringBuilder(string.Format(
                ASPropLRSS.ConfigToSyringeConverter_Convert_,
                config.HardConfig == null ? null : (object)config.HardConfig.SyringeTypeHolder, config.Syringe.MaxVolume,
                config.Syringe.NeedleLength, config.Syringe.ScaleLength));
            if (config.Syringe.IsUpWashingEnabled)
                str.Append(ASPropLRSS.ConfigToSyringeConverter_Convert___промывка_сверху);
            if (config.Syringe.IsAirSyringe)
                str.Append(ASPropLRSS.ConfigToSyringeConverter_Convert___газовый);
            // The parenthesis is appended last, after whichever suffixes applied.
            str.Append(")");
            return str.ToString();
        }

        /// <summary>Конвертировать из строки</summary>
        /// <param name="value">строка</param>
        /// <param name="targetType">тип</param>
        /// <param name="parameter">параметр</param>
        /// <param name="culture">культура</param>
        /// <returns>обмен данными</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding.DoNothing tells WPF to leave the bound source value unchanged.
            return Binding.DoNothing;
        }
    }
}
