/*
 * An enum column that gives no cell element for rows whose FakePropertyName property holds true,
 * and otherwise defers to DataGridEnumColumn.
 */
using System.Windows;
using System.Windows.Controls;
using Rennodex.Controls.Common;

namespace Rennodex.MSD.Settings.UI.Classes
{
    public class DataGridEnumColumnEx : DataGridEnumColumn
    {

        #region Fake
        public string FakePropertyName { get; set; }
        #endregion

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            if (dataItem.IsFake(FakePropertyName)) return null;

            return base.GenerateElement(cell, dataItem);
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            // Fake rows also get no editor, so they cannot be edited through this column.
            if (dataItem.IsFake(FakePropertyName)) return null;

            return base.GenerateEditingElement(cell, dataItem);
        }
    }
}
