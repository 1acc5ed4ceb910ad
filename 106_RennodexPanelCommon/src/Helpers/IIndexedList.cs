/*
 * List that can also be indexed by an item id or by an identifiable item.
 */
using System.Collections.Generic;

namespace Rennodex.Panel.Common.Helpers
{
    public interface IIndexedList<in TId, TItem> : IList<TItem>
    {
        TItem this[TId id] { get; set; }
        TItem this[IIdentifiable<TId> item] { get; set; }
    }
}
