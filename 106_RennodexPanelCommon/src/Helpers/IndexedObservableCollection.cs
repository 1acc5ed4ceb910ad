using System.Collections.ObjectModel;
using System.Linq;

namespace Rennodex.Panel.Common.Helpers
{
    /// <summary>
    /// Observable list whose items are also found by their Id. Reading an id no item has gives the default; writing one
    /// replaces the item of that id, or adds it; writing the default removes it.
    /// </summary>
    public class IndexedObservableCollection<TId, TItem> : ObservableCollection<TItem>, IIndexedList<TId, TItem>
        where TItem : IIdentifiable<TId>
    {
        public TItem this[TId id]
        {
            get => this.FirstOrDefault(i => Equals(i.Id, id));
            set
            {
                var index = IndexOf(this[id]);
                if (value == null)
                {
                    if (index >= 0)
                    {
                        RemoveAt(index);
                    }
                }
                else if (index >= 0)
                {
                    this[index] = value;
                }
                else
                {
                    Add(value);
                }
            }
        }

        public TItem this[IIdentifiable<TId> item]
        {
            get => this[item.Id];
            set => this[item.Id] = value;
        }
    }
}
