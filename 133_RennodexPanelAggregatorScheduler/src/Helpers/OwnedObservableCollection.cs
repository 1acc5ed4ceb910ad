/*
 * Observable collection that keeps each item's Owner equal to the collection's own Owner. Added
 * items receive it, removed items get null, and setting Owner pushes the new value to every
 * current item.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Xml.Serialization;


namespace Rennodex.Panel.Aggregator.Scheduler.Helpers
{
  public class OwnedObservableCollection<T> : ObservableCollection<T>, IOwnedItem where T:IOwnedItem
  {
    private object? _owner;

    public OwnedObservableCollection()
    {
      CollectionChanged += SelfCollectionChanged;
    }

    private void SelfCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
      if (e.NewItems != null)
      {
        foreach (var item in e.NewItems.OfType<T>())
        {
          item.Owner = this.Owner;
        }
      }

      // Moves are skipped because the moved item appears in both NewItems and OldItems, and
      // nulling it would erase the owner just assigned.
      if (e.OldItems != null && e.Action != NotifyCollectionChangedAction.Move)
      {
        foreach (var item in e.OldItems.OfType<T>())
        {
          item.Owner = null;
        }
      }
    }

    [XmlIgnore]
    [Browsable(false)]
    public object? Owner
    {
      get => _owner;
      set
      {
        _owner = value;
        foreach (var item in this)
        {
          item.Owner = value;
        }
      }

    }
  }
}
