using System.Collections.Generic;

namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.Details {
	/// <summary>
	/// Базовый класс над <see cref="ICollection{TItem}"/> с перечислением.
	/// </summary>
	/// <typeparam name="TColl">Дочерняя коллекция над <see cref="ICollection{TItem}"/>.</typeparam>
	/// <typeparam name="TItem">Тип элементов <see cref="ICollection{TItem}"/>.</typeparam>
	public abstract class CollectionBase<TColl, TItem> : EnumerableBase<TColl, TItem>
		where TColl : ICollection<TItem> {
		/// <summary>
		/// Reads the count from the backing collection, so a subclass must assign impl before this
		/// is used.
		/// </summary>
		public int Count { get { return impl.Count; } }
		/// <summary>
		/// Добавить элемент.
		/// </summary>
		/// <param name="item">Добавляемый элемент.</param>
		public virtual void Add(TItem item) {
			// Virtual so that derived collections can check or track items while the backing
			// collection still holds them.
			impl.Add(item);
		}
		/// <summary>
		/// Удалить элемент.
		/// </summary>
		/// <param name="item">Удаляемый элемент.</param>
		public virtual bool Remove(TItem item) {
			return impl.Remove(item);
		}
	}
}
