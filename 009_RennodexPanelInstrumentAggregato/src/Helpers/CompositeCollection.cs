/*
 * Merges several sequences into one observable collection and keeps it in step with any of them
 * that raise change notifications. The constructor copies every current item first and then
 * subscribes. Each change event is then applied to the merged list under a lock. Adds and removes
 * are applied item by item. A reset rebuilds the whole merged list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Rennodex.Panel.Instrument.Aggregator.Helpers
{
  public class CompositeCollection<T> : ObservableCollection<T>
  {
    private readonly IEnumerable<IEnumerable<T>> _subCollections;

    public CompositeCollection(IEnumerable<IEnumerable<T>> subCollections)
    {
      _subCollections = subCollections;
      // Filling the collection before subscribing means the initial copy cannot interleave with
      // incoming change events.
      UniteSubCollections();
      foreach (INotifyCollectionChanged collection in _subCollections.OfType<INotifyCollectionChanged>())
        collection.CollectionChanged += SubCollectionChanged;
    }

    private void UniteSubCollections()
    {
      foreach (IEnumerable<T> collection in _subCollections)
        ProcessItems(collection, Add);
    }

    /// <summary>
    /// Iterating a snapshot keeps the action from running over a sequence that changes while it is
    /// being read.
    /// </summary>
    private static void ProcessItems(IEnumerable<T> items, Action<T> action)
    {
      foreach (T item in items.ToArray())
        action(item);
    }


    private void SubCollectionChanged(object source, NotifyCollectionChangedEventArgs e)
    {
      lock (this)
      {
        switch (e.Action)
        {
          case NotifyCollectionChangedAction.Add:
            ProcessItems(e.NewItems.OfType<T>(), Add);
            break;
          case NotifyCollectionChangedAction.Remove:
            // Remove drops only the first equal item, so an item held by two sub-collections keeps
            // one copy here.
            ProcessItems(e.OldItems.OfType<T>(), obj => Remove(obj));
            break;
          case NotifyCollectionChangedAction.Replace:
            ProcessItems(e.OldItems.OfType<T>(), obj => Remove(obj));
            ProcessItems(e.NewItems.OfType<T>(), Add);
            break;
          // Moves are ignored because the merged order does not follow the order inside the
          // sub-collections.
          case NotifyCollectionChangedAction.Move:
            break;
          // A reset in any one sub-collection clears everything and re-reads all sub-collections,
          // so items of the others are re-added too.
          case NotifyCollectionChangedAction.Reset:
            Clear();
            UniteSubCollections();
            break;
          default:
            throw new ArgumentOutOfRangeException();
        }
      }
    }
  }
}
