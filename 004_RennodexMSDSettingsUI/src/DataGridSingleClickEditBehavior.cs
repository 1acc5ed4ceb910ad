/*
 * Adds an attached IsSingleClickEdit flag for DataGrid. Turning it on puts one shared implicit
 * DataGridCell style into that grid's resources. The style's event setter sends each left mouse
 * press on a cell, in the preview phase, to a handler that focuses the cell and selects it, or its
 * row, before the grid processes the click. Turning the flag off removes the style again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Rennodex.MSD.Settings.UI
{
    public static class DataGridSingleClickEditBehavior
    {
        /// <summary>
        /// Built once in the static constructor and shared by every grid that turns the flag on.
        /// </summary>
        private static readonly Style DatagridCellStyle;

        /// <summary>
        /// Defaults to false; the change callback adds or removes the style.
        /// </summary>
        public static readonly DependencyProperty IsSingleClickEditProperty =
            DependencyProperty.RegisterAttached("IsSingleClickEdit", typeof(bool), typeof(DataGridSingleClickEditBehavior), new UIPropertyMetadata(false,OnIsSingleClickEditChanged));

        static DataGridSingleClickEditBehavior()
        {
            DatagridCellStyle = new Style(typeof (DataGridCell));
            DatagridCellStyle.Setters.Add(new EventSetter(UIElement.PreviewMouseLeftButtonDownEvent,
                                                          new MouseButtonEventHandler
                                                              (DataGridCellPreviewMouseLeftButtonDown)));
        }

        public static bool GetIsSingleClickEdit(DataGrid dataGrid)
        {
            return (bool) dataGrid.GetValue(IsSingleClickEditProperty);
        }

        public static void SetIsSingleClickEdit(DataGrid dataGrid, bool value)
        {
            dataGrid.SetValue(IsSingleClickEditProperty, value);
        }

        private static void OnIsSingleClickEditChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var dataGrid = depObj as DataGrid;
            if (ReferenceEquals(dataGrid, null)) return;
            if (!(e.NewValue is bool)) return;
            // Keyed by the DataGridCell type, so it applies implicitly to cells inside this grid;
            // with no BasedOn, it takes the place of any implicit cell style from outer resources.
            if ((bool) e.NewValue)
                dataGrid.Resources.Add(typeof (DataGridCell), DatagridCellStyle);
            else
                dataGrid.Resources.Remove(typeof (DataGridCell));
        }

        private static void DataGridCellPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var cell = sender as DataGridCell;
            // Cells that are already editing or read-only are left alone; e.Handled is never set,
            // so the grid still handles the same press.
            if ((cell != null) && !cell.IsEditing && !cell.IsReadOnly)
            {
                if (!cell.IsFocused)
                {
                    cell.Focus();
                }
                var parent = FindVisualParent<DataGrid>(cell);
                if (parent != null)
                {
                    // With FullRow selection the containing row is selected instead of the single
                    // cell.
                    if (parent.SelectionUnit != DataGridSelectionUnit.FullRow)
                    {
                        if (!cell.IsSelected)
                            cell.IsSelected = true;
                    }
                    else
                    {
                        var row = FindVisualParent<DataGridRow>(cell);
                        if ((row != null) && !row.IsSelected)
                        {
                            row.IsSelected = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks up the visual tree from the element itself, so the element is returned when it
        /// already is a T; returns null on reaching the root or a parent that is not a UIElement.
        /// </summary>
        private static T FindVisualParent<T>(UIElement element) where T : UIElement
        {
            UIElement parent = element;
            while (parent != null)
            {
                var correctlyTyped = parent as T;
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }

                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }
            return null;
        }
    }
}
