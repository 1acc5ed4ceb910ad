using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Rennodex.LiquidChromatograph
{
    /// <summary>
    /// A value converter usable as a markup extension: one shared instance per converter type.
    /// </summary>
    internal abstract class ConverterBase<T> : MarkupExtension, IValueConverter where T : class, new()
    {
        private static T _converter;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _converter ?? (_converter = new T());
        }

        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public abstract object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}
