using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Rennodex.Controls.Common
{
    /// <summary>
    /// Column of an enum value: shown as the value's text (its type converter gives it), edited in a combo box of
    /// all values of that enum.
    /// </summary>
    public class DataGridEnumColumn : DataGridBaseColumn
    {
        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            var comboBox = new ComboBox();
            SyncProperties(comboBox);
            ApplyStyle(true, false, comboBox);
            var binding = Binding as Binding;
            if (binding != null)
                BindingOperations.SetBinding(comboBox, ItemsControl.ItemsSourceProperty,
                    new Binding { Path = binding.Path, Mode = BindingMode.OneWay, Converter = EnumValues.Instance });
            ApplyBinding(comboBox, Selector.SelectedItemProperty);
            return comboBox;
        }

        /// <summary>All values of the enum type of the bound value.</summary>
        private class EnumValues : IValueConverter
        {
            public static readonly EnumValues Instance = new EnumValues();

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return value is Enum ? Enum.GetValues(value.GetType()) : null;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return System.Windows.Data.Binding.DoNothing;
            }
        }
    }
}
