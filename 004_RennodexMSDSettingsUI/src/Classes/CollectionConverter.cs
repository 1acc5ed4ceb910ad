/*
 * One-way value converter that picks which settings-file list a binding shows, using Config and
 * TypeIonization and treating the bound value as the polarity. ConvertBack always throws
 * NotSupportedException, so the binding must not write back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Rennodex.MSD.Settings.UI.Classes
{
    public class CollectionConverter : DependencyObject, IValueConverter
    {
        public MSConfig Config { get; set; }

        public TypeIonization TypeIonization { get; set; }

        public IEnumerable<SettingsFile> GetEIPlusSettgins()
        {
            return Config.EIPlusFiles;
        }

        public IEnumerable<SettingsFile> GetEIMinusSettings()
        {
            return Config.EIPlusFiles;
        }

        public IEnumerable<SettingsFile> GetCIPlusSettings()
        {
            return Config.CIPlusFiles;
        }

        public IEnumerable<SettingsFile> GetCIMinusSettings()
        {
            return Config.CIMinusFiles;
        }

        /// <summary>
        /// With no Config the target is left unchanged through Binding.DoNothing; EI returns the EI
        /// plus list whatever the bound value is.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (ReferenceEquals(Config, null))
                return Binding.DoNothing;

            if (TypeIonization == TypeIonization.EI)
                return GetEIPlusSettgins();

            // Only non-EI types reach here; the unboxing cast needs a boxed Polarity, and a
            // polarity other than Positive or Negative leaves the target unchanged.
            var polarity = (Polarity)value;
            if (polarity == Polarity.Positive)
                return GetCIPlusSettings();

            if (polarity == Polarity.Negative)
                return GetCIMinusSettings();

            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
