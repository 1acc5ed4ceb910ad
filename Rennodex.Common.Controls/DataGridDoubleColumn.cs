/*
 * Builds the editing element of a numeric column: a borderless text box bound like the displayed
 * text, so the cell edits the value it shows.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Rennodex.Controls.Common
{
    /// <summary>Column of a number: shown as text, edited in a text box.</summary>
    public class DataGridDoubleColumn : DataGridBaseColumn
    {
        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            var textBox = new TextBox();
            SetupBorderThickness(textBox);
            SyncProperties(textBox);
            ApplyStyle(true, false, textBox);
            ApplyBinding(textBox, TextBox.TextProperty);
            return textBox;
        }

        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            var textBox = editingElement as TextBox;
            if (textBox == null) return null;
            // Focusing and selecting all lets typing replace the whole number. The text returned
            // is the value as it stood before editing.
            textBox.Focus();
            textBox.SelectAll();
            return textBox.Text;
        }
    }
}
