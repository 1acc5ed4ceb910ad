/*
 * Turns each non-null, non-leaf element of a collection into a child wrapper. Each child is named
 * from its name or id property and keyed by Path, which is how ChromatogramWrapper looks it up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace Rennodex.DataManager.Analytic.Wrappers
{
    /// <summary>
    /// Подготавливает данные об объектах перечислений
    /// </summary>
    public class EnumerableWrapper : WrapperBase
    {
        private readonly Dictionary<string, WrapperBase> _items = new Dictionary<string, WrapperBase>();

        public EnumerableWrapper(
            WrapperBase parent,
            string name,
            object owner)
            : base(parent, name, owner)
        {
        }

        protected override void Initialize(object owner)
        {
            if (!(owner is IEnumerable enumerable))
                throw new Exception("It is not IEnumerable<Item>");

            var itemNames = new HashSet<string>();
            var index = 0;
            foreach (var item in enumerable)
            {
                // The index counts skipped elements too, so generated names reflect each element's
                // position in the original collection.
                var currentIndex = index++;
                if (item == null || WrapperFactory.IsLeafType(item.GetType())) // лист будет в пропе
                    continue;

                var itemName = GetItemName(item, currentIndex);
                // A repeated name gets its index appended, so two elements named "CO2" at
                // positions 0 and 3 become "CO2" and "CO2 #3". The suffixed name is not checked
                // again, and any remaining clash is caught by the Path test below, which keeps the
                // first wrapper.
                if (!itemNames.Add(itemName))
                {
                    itemName = $"{itemName} #{currentIndex}";
                    itemNames.Add(itemName);
                }

                var itemWrapper = WrapperFactory.CreateWrapper(this, item, itemName);
                if (itemWrapper != null && !_items.ContainsKey(itemWrapper.Path))
                    _items.Add(itemWrapper.Path, itemWrapper);
            }
        }

        private static string GetItemName(object item, int index)
        {
            var properties = TypeDescriptor.GetProvider(item).GetTypeDescriptor(item)?.GetProperties();
            // Property lookup ignores case. An empty name is not null, so it stops the fallback to
            // id and then falls to the type-name default: name "" with id "A1" at index 2 gives
            // the type name followed by " 2".
            var name = GetStringProperty(properties, item, "name") ??
                       GetStringProperty(properties, item, "id");
            if (!string.IsNullOrWhiteSpace(name)) return name.Trim();
            return $"{item.GetType().Name} {index}";
        }

        private static string GetStringProperty(PropertyDescriptorCollection properties, object item, string propertyName)
        {
            var value = properties?.Find(propertyName, true)?.GetValue(item);
            return value != null ? Convert.ToString(value) : null;
        }

        public IEnumerable<WrapperBase> Items => _items.Values;

        public Dictionary<string, WrapperBase> Properties => _items;
    }
}
