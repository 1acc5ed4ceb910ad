/*
 * A template column whose GenerateElement override only delegates to DataGridTemplateColumn, so it
 * behaves exactly like the base.
 */
using System.Windows;
using System.Windows.Controls;
using Rennodex.Controls.Common;

namespace Rennodex.MSD.Settings.UI.Classes
{
    public class DataGridTemplateColumnEx: DataGridTemplateColumn
    {
        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            return base.GenerateElement(cell, dataItem);
        }
    }
}
