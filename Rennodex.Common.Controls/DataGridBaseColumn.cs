using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Rennodex.Controls.Common
{
    /// <summary>
    /// Bound DataGrid column whose cells are built by the derived columns; it applies the element styles and the
    /// column binding to the elements they make; by default a cell shows its value as text.
    /// </summary>
    public abstract class DataGridBaseColumn : DataGridBoundColumn
    {
        /// <summary>Shows the bound value as text.</summary>
        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var textBlock = new TextBlock();
            SyncProperties(textBlock);
            ApplyStyle(false, false, textBlock);
            ApplyBinding(textBlock, TextBlock.TextProperty);
            return textBlock;
        }

        /// <summary>
        /// The column has no text properties of its own: the elements take font and colour from the grid.
        /// </summary>
        protected void SyncProperties(FrameworkElement element)
        {
        }

        /// <summary>
        /// EditingElementStyle while editing (ElementStyle when it has none and defaultToElementStyle is set),
        /// otherwise ElementStyle.
        /// </summary>
        protected void ApplyStyle(bool isEditing, bool defaultToElementStyle, FrameworkElement element)
        {
            var style = isEditing ? EditingElementStyle : ElementStyle;
            if (isEditing && defaultToElementStyle && style == null)
                style = ElementStyle;
            if (style != null)
                element.Style = style;
        }

        protected void ApplyBinding(DependencyObject target, DependencyProperty property)
        {
            ApplyBinding(target, property, Binding);
        }

        protected static void ApplyBinding(DependencyObject target, DependencyProperty property, BindingBase binding)
        {
            if (binding != null)
                BindingOperations.SetBinding(target, property, binding);
            else
                BindingOperations.ClearBinding(target, property);
        }

        /// <summary>An editing control fills its cell: no border and no padding of its own.</summary>
        protected static void SetupBorderThickness(Control control)
        {
            control.BorderThickness = new Thickness(0);
            control.Padding = new Thickness(0);
        }
    }
}
