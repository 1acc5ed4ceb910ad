/*
 * Declares an internal contract for building a DataGrid cell's display and editing elements from a
 * supplied binding, and for preparing the editing element when editing begins.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
namespace Rennodex.Msd.Tuner.PropertyGrid
{
    internal interface IInternalDataGridColumn
    {
        FrameworkElement GenerateElement(DataGridCell cell, object dataItem, BindingBase binding);
        FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem, BindingBase binding);
        object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs);
    }
}
