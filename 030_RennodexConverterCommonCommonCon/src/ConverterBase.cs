using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Rennodex.Converter.Common.CommonControls
{
    /// <summary>
    /// Base of the value converters: one shared instance of T, usable in XAML as a markup extension
    /// ({cc:SomeConverter}) as well as a resource. Converters that go one way only override Convert.
    /// </summary>
    internal abstract class ConverterBase<T> : MarkupExtension, IValueConverter where T : class, new()
    {
        private static T _converter;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _converter ?? (_converter = new T());
        }

        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
