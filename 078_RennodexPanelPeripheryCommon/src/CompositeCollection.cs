/*
 * Keeps one flat observable list that mirrors the items of several source lists. The constructor
 * copies every source's items in source order. It then subscribes to each source that raises
 * collection-change events and replays each later event here. Because added items go to the end,
 * the order here follows the order of events, not each item's position in its source.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Rennodex.Panel.Periphery.Common
{
    public class CompositeCollection<T> : System.Collections.ObjectModel.ObservableCollection<T>
    {
        private readonly IEnumerable<IList<T>> _subCollections;

        public CompositeCollection(IEnumerable<IList<T>> subCollections)
        {
            _subCollections = subCollections;

            UniteSubCollections();

            foreach (var subCollection in _subCollections.OfType<INotifyCollectionChanged>())
            {
                // Sources that do not raise change events are copied once and never tracked
                // afterwards.
                subCollection.CollectionChanged += SubCollectionChanged;
            }
        }

        private void UniteSubCollections()
        {
            foreach (var item in _subCollections)
            {
                ProcessItems(item, Add);
            }
        }

        static void ProcessItems(IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }

        void SubCollectionChanged(object source, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    ProcessItems(e.NewItems.OfType<T>(), Add);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Remove deletes only the first equal item. If the same item was added from
                    // two sources, one removal leaves one copy behind.
                    ProcessItems(e.OldItems.OfType<T>(), obj => Remove(obj));
                    break;
                case NotifyCollectionChangedAction.Replace:
                    ProcessItems(e.OldItems.OfType<T>(), obj => Remove(obj));
                    ProcessItems(e.NewItems.OfType<T>(), Add);
                    break;
                case NotifyCollectionChangedAction.Move:
                    // A move only reorders items within a source, and this list does not track
                    // source positions, so nothing changes here.
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // A reset event from any one source carries no removed items. The whole list
                    // is therefore rebuilt from all sources, not just the one that was reset.
                    Clear();
                    UniteSubCollections();
                    break;
                default:
                    // Covers action values outside the five handled above.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
