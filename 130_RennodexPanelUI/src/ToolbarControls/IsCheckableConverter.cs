/*
 * Binding converter telling whether the user may toggle a toolbar item: true unless the item's
 * control is a permanent toolbar control.
 */
using Rennodex.Panel.UI.Common.Helpers;
using System;
using System.Windows.Markup;
using System.Windows;

namespace Rennodex.Panel.UI.ToolbarControls
{
    internal class IsCheckableConverter : ConverterBase<IsCheckableConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var item = value as ToolbarItem;
            // Values that are not a ToolbarItem, including null, yield false.
            if (item == null)
            {
                return false;
            }

            return !(item.Control is IPermanentToolbarControl);
        }
    }
}
