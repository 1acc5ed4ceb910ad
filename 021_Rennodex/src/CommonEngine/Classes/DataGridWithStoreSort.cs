/*
 * Keeps a DataGrid's single-column sort as an int array and as a semicolon-separated string, so it
 * can be stored and restored. The array has one entry per column: 1 for ascending, -1 for
 * descending, 0 for unsorted. The constructor reads the grid's current directions and subscribes
 * to user sorting and to ItemsSource replacement. Each sort click updates the array and string,
 * and each new items source reapplies the stored sort through Sort. SetStringSort only loads a
 * saved string, so it takes effect at the next Sort call.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;

namespace Rennodex.CommonEngine.Classes
{
    /// <summary>
    /// Упрощает хранение выбранной сортировки в dataGrid'е.
    /// </summary>
    public class DataGridWithStoreSort
    {
        private int[] _sortColumns;
        private readonly DataGrid _dataGrid;

        /// <summary>
        /// Информация по сортировке dataGrid'е
        /// </summary>
        public string SortInformation { get; private set; }

        ///<summary>
        /// Возарщает текущую строку сортировки
        /// </summary>
        [Localizable(false)]
        private string GetStringSort()
        {
            if (_sortColumns == null)
            {
                return String.Empty;
            }
            // Each value gets a trailing ";" and the last one is cut off, e.g. {0,-1,0} gives
            // "0;-1;0;" and then "0;-1;0".
            string sortInfo = _sortColumns.Aggregate("", (current, value) => current + (value + ";"));
            sortInfo = sortInfo.Substring(0, sortInfo.Length - 1);
            return sortInfo;
        }

        /// <summary>
        /// Задает строку сортировку
        /// </summary>
        public void SetStringSort(string sortInformation)
        {
            try
            {
                // The same string as the one stored, or a null or empty one, changes nothing, so
                // an empty string does not clear a saved sort.
                if (sortInformation == SortInformation) return;
                if (String.IsNullOrEmpty(sortInformation)) return;
                var sorts = sortInformation.Split(';').ToList();
                var sortColumns = new int[sorts.Count];
                var i = 0;
                foreach (var sort in sorts)
                {
                    // Unparsable parts become 0 (unsorted), e.g. "1;x;-1" gives {1,0,-1}.
                    if (!int.TryParse(sort, out int it))
                    {
                        it = 0;
                    }
                    sortColumns[i++] = it;
                }
                // If anything throws, the catch below keeps the earlier array and string.
                _sortColumns = sortColumns;
                SortInformation = sortInformation;
            }
            catch (Exception)
            {
                
            }
            
        }

        /// <summary>
        /// .ctor
        /// </summary>
        public DataGridWithStoreSort(DataGrid dataGrid)
        {
            _dataGrid = dataGrid;
            _sortColumns = GetSortColumns();

            _dataGrid.Sorting -= DataGridSorting;
            _dataGrid.Sorting += DataGridSorting;

            DependencyPropertyDescriptor descriptor = DependencyPropertyDescriptor
                .FromProperty(ItemsControl.ItemsSourceProperty, typeof(DataGrid));
            // Sort runs whenever ItemsSource is replaced, so a new source is shown in the stored
            // order.
            descriptor.AddValueChanged(_dataGrid, ItemsSourceChanged);
        }

        private void ItemsSourceChanged(object sender, EventArgs e)
        {
            Sort();
        }

        private void DataGridSorting(object sender, DataGridSortingEventArgs e)
        {
            // IndexOf returns -1 for a column not in Columns; an array shorter than the grid is
            // grown to the current column count.
            var nomer = _dataGrid.Columns.IndexOf(e.Column);
            if (_sortColumns == null || nomer >= _sortColumns.Length)
            {
                Array.Resize(ref _sortColumns, _dataGrid.Columns.Count);
            }
            
            // The first click on an unsorted column gives 1 (ascending), and each later click
            // flips the sign: 1, -1, 1. The loop below then zeroes every other column. For
            // example, {1,0,0} with a click on column 2 becomes {0,0,1}.
            if (_sortColumns[nomer] == 0)
            {
                _sortColumns[nomer] = 1;
            }
            else
            {
                _sortColumns[nomer] = -_sortColumns[nomer];
            }
            for (int i = 0; i < _sortColumns.Count(); i++)
            {
                if (nomer != i)
                    _sortColumns[i] = 0;
            }
            SortInformation = GetStringSort();
        }

        /// <summary>
        /// Сортировка dataGrid'а
        /// </summary>
        public void Sort()
        {
            if (Common.IsNull(_dataGrid))
            {
                return;
            }
            if (Common.IsNull(_sortColumns))
            {
                // With no stored array, every column arrow is cleared.
                foreach (DataGridColumn clmn in _dataGrid.Columns)
                {
                    clmn.SortDirection = null;
                }
            }
            else
            {
                var i = 0;
                foreach (DataGridColumn clmn in _dataGrid.Columns)
                {
                    // An array shorter than the column list stops here, and the remaining columns
                    // keep their current arrows.
                    if (i == _sortColumns.Length) break;
                    clmn.SortDirection = ToSortDirection(_sortColumns[i++]);
                }
            }
            var view = CollectionViewSource.GetDefaultView(_dataGrid.ItemsSource);
            if (Common.IsNull(view)) return;
            // Only the first column with a direction drives the view's sort.
            var col = _dataGrid.Columns.Where(clmn => clmn.SortDirection != null)
                .FirstOrDefault();
            if (Common.IsNotNull(col))
            {
                // Existing SortDescriptions are cleared first, so the view holds only this one.
                view.SortDescriptions.Clear();
                view.SortDescriptions.Add(new SortDescription(col.SortMemberPath, col.SortDirection ?? ListSortDirection.Ascending));
            }
            // When no column has a direction, the old SortDescriptions are not cleared and still
            // apply on refresh.
            view.Refresh();
        }

        /// <summary>
        /// Null maps to 0, Ascending to 1 and Descending to -1. ToSortDirection below maps these
        /// values back.
        /// </summary>
        private int ToInt(ListSortDirection? source)
        {
            if (Common.IsNull(source)) return 0;
            return source == ListSortDirection.Ascending ? 1: -1;
        }

        private ListSortDirection? ToSortDirection(int source)
        {
            if (source == 0) return null;
            return (source > 0) ? ListSortDirection.Ascending : ListSortDirection.Descending;
        }

        private int[] GetSortColumns()
        {
            // Null without a grid; otherwise a snapshot of each column's current arrow.
            if (Common.IsNull(_dataGrid)) return null;
            var result = new int[_dataGrid.Columns.Count];
            var j = 0;
            foreach (var clmn in _dataGrid.Columns)
            {
                result[j++] = ToInt(clmn.SortDirection);
            }
            return result;
        }
    }
}
