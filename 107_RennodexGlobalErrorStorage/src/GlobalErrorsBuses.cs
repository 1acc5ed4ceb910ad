/*
 * Creates, on first use of Instance, one GlobalErrorsBus for each channel 0 to 3 and forwards each
 * property change from any of them as ItemChanged, passing the bus that changed. Each bus reads
 * its file in its constructor before the handler is attached, so that first load is not forwarded.
 */
using System;
using System.ComponentModel;

namespace Rennodex.GlobalError.Storage
{
    public class GlobalErrorsBuses
    {
        private GlobalErrorsBuses()
        {
            _items = new GlobalErrorsBus[MaxBusesCount];
            for (int i = 0; i < MaxBusesCount; i++)
            {
                _items[i] = new GlobalErrorsBus(i);
                _items[i].PropertyChanged += ItemPropertyChanged;
            }
        }

        public static GlobalErrorsBuses Instance { get; } = new GlobalErrorsBuses();

        private const int MaxBusesCount = 4;

        private readonly GlobalErrorsBus[] _items;

        private void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ItemChanged?.Invoke(sender as GlobalErrorsBus);
        }

        public event Action<GlobalErrorsBus> ItemChanged;

        public GlobalErrorsBus[] Items => _items;
    }
}
