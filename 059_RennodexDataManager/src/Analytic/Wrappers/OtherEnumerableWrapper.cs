/*
 * Wraps each element of a typed sequence as a key-value pair named by its position, keeping the
 * wrappers in insertion order.
 */
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.DataManager.Analytic.Wrappers
{
    public class OtherEnumerableWrapper<T> : WrapperBase
    {
        private readonly IList<WrapperBase> _items = new List<WrapperBase>();

        public OtherEnumerableWrapper(
            WrapperBase parent,
            string name,
            IEnumerable<T> enumerable)
            : base(parent, name, enumerable)
        {
        }

        protected override void Initialize(object owner)
        {
            if (!(owner is IEnumerable<T> enumerable))
                return;

            foreach (var item in enumerable)
            {
                // The key uses the count before this element is added, giving "item0", "item1" and
                // so on. An owner that is not an IEnumerable<T> leaves the list empty.
                var itemWrapper = WrapperFactory.CreateWrapper(this, new KeyValuePair<string, T>("item" + _items.Count().ToString(), item));
                _items.Add(itemWrapper);
            }
        }

        public IEnumerable<WrapperBase> Items => _items;
    }
}
