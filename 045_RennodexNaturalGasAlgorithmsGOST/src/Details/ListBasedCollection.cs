using System;
using System.Collections.Generic;

namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.Details {
	/// <summary>
	/// Коллекция, основанная на типе <see cref="List{TItem}"/>.
	/// </summary>
	/// <typeparam name="TItem">Тип элементов <see cref="List{TItem}"/>.</typeparam>
	public class ListBasedCollection<TItem> : CollectionBase<List<TItem>, TItem> {
		/// <summary>
		/// ctor
		/// </summary>
		public ListBasedCollection() {
			// Sets up the backing list that the base collection members rely on.
			impl = new List<TItem>();
		}
		/// <summary>
		/// Выполнить действие для каждого элемента коллекции.
		/// </summary>
		/// <param name="action">Действие.</param>
		public void ForEach(Action<TItem> action) {
			impl.ForEach(action);
		}
	}
}
