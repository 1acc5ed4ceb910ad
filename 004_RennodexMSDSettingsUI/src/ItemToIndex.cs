/*
 * Shows a DataGrid row's one-based position in the grid's underlying source collection, for
 * display only. Convert walks from the row to its owning DataGrid, then to the default view of its
 * ItemsSource, then to that view's SourceCollection. A missing link at any step yields null. The
 * new-item placeholder row shows "*", and ConvertBack leaves the source untouched.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;

namespace Rennodex.MSD.Settings.UI
{
    /// <summary>
    /// <see cref="IValueConverter"/> implementation checking using source items in binded collection.
    /// </summary>
    public class ItemToIndex : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var row = value as DataGridRow;
            if (ReferenceEquals(row, null)) return null;

            var dataGrid = ItemsControl.ItemsControlFromItemContainer(row) as DataGrid;
            if (ReferenceEquals(dataGrid, null)) return null;

            var data = CollectionViewSource.GetDefaultView(dataGrid.ItemsSource);
            if (ReferenceEquals(data, null)) return null;

            // The source must enumerate INotifyPropertyChanged items, because the search below
            // compares those references.
            var coll1 = data.SourceCollection as IEnumerable<INotifyPropertyChanged>;
            if (ReferenceEquals(coll1, null)) return null;

            if (row.DataContext == CollectionView.NewItemPlaceholder) return "*";

            // WPF gives detached row containers a sentinel DataContext whose text is
            // "{DisconnectedItem}", and such rows get a blank label.
            var st = row.DataContext.ToString();
            if(st == "{DisconnectedItem}") return string.Empty;

            var item1 = row.DataContext as INotifyPropertyChanged;
            if (ReferenceEquals(item1, null)) return null;

            // Counting starts at 1 and follows the source order rather than any view sorting, so
            // the third source item shows 3. Matching is by reference, and an item that isn't
            // found yields null.
            int i = 1;

            foreach (var item2 in coll1)
            {
                if (ReferenceEquals(item2, item1)) return i;
                i++;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }

        #endregion
    }
}
