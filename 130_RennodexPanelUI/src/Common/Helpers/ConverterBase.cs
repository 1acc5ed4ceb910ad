using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Rennodex.Panel.UI.Common.Helpers
{
    /// <summary>Base of the one-way value converters: one shared instance of T, usable in XAML as a markup extension.</summary>
    public abstract class ConverterBase<T> : MarkupExtension, IValueConverter where T : class, new()
    {
        private static T _converter;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _converter ?? (_converter = new T());
        }

        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>Base of the one-way multi-value converters, as ConverterBase.</summary>
    public abstract class MultiConverterBase<T> : MarkupExtension, IMultiValueConverter where T : class, new()
    {
        private static T _converter;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _converter ?? (_converter = new T());
        }

        public abstract object Convert(object[] values, Type targetType, object parameter, CultureInfo culture);

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>Asks whether an item of a list may be dragged or dropped; the handler sets CanDo.</summary>
    public class DragDropListEventArgs : EventArgs
    {
        public bool CanDo { get; set; }
    }
}
