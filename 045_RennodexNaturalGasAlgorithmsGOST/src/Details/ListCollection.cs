using System.Collections.Generic;

namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.Details {
	/// <summary>
	/// Коллекция, основанная на <see cref="List{TItem}"/>.
	/// </summary>
	/// <typeparam name="TItem">Тип элементов <see cref="List{TItem}"/>.</typeparam>
	public class ListCollection<TItem> : ListBasedCollection<TItem> {
		/// <summary>
		/// ctor
		/// </summary>
		public ListCollection() {
			// The base constructor has already made a list; this one replaces it with a fresh
			// empty list.
			impl = new List<TItem>();
		}
		/// <summary>
		/// Возвращает позицию искомого элемента в данной коллекции.
		/// </summary>
		/// <param name="item">Искомый элемент.</param>
		/// <returns>Позиция (индекс) элемента в данной коллекции.</returns>
		public int IndexOf(TItem item) {
			// Uses the default equality of the item type and returns -1 when the item is absent.
			return impl.IndexOf(item);
		}
	}
}
