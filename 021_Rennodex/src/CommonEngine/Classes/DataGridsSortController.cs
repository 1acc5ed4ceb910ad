/*
 * Keeps an ordered list of DataGridWithStoreSort wrappers, one added per AddToSortCotrol call.
 * CommonSettings numbers the saved sort keys by this order.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace Rennodex.CommonEngine.Classes
{
    public class DataGridsSortController
    {
        private readonly List<DataGridWithStoreSort> _dataGridWithStoreSorts = new List<DataGridWithStoreSort>();

        public List<DataGridWithStoreSort> DataGridWithStoreSorts
        {
            get { return _dataGridWithStoreSorts; }
        }

        public void AddToSortCotrol(DataGrid dataGrid)
        {
            _dataGridWithStoreSorts.Add(new DataGridWithStoreSort(dataGrid));
        }
    }
}
