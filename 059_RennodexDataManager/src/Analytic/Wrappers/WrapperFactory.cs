/*
 * Builds a wrapper node for an object or for one of its properties, choosing the node kind from
 * the runtime value. Scalar properties become PropertyWrapper leaves, collections become
 * EnumerableWrapper, and other non-null objects become ClassWrapper. A depth limit and an
 * ancestor-owner check turn values that would recurse further into leaves. Leaf and key/value
 * wrappers are registered by path in the shared PropertyStorage when one is set.
 */
using System.Collections;
using System.ComponentModel;

namespace Rennodex.DataManager.Analytic.Wrappers
{
    public static class WrapperFactory
    {
        // Защита от зацикливания расширения PropertyGrid.
        private const int MaxDepth = 12;

        /// <summary>
        /// Shared by all callers; when it is null, wrappers are still created but not registered.
        /// </summary>
        public static PropertyStorage PropertyStorage { get; set; }

        public static WrapperBase CreateWrapper(WrapperBase parent, object owner)
        {
            return CreateWrapper(parent, owner, null);
        }

        /// <summary>
        /// Tries the owner as a property descriptor first, then wraps the owner itself as a class
        /// node.
        /// </summary>
        public static WrapperBase CreateWrapper(WrapperBase parent, object owner, string name)
        {
            WrapperBase wrapperBase = CreatePropertyWrapper(parent, owner as PropertyDescriptor);
            if (wrapperBase != null)
                return wrapperBase;
            wrapperBase = CreateItemWrapper(parent, owner, name);
            if (wrapperBase != null)
                return wrapperBase;
            wrapperBase = CreateOtherEnumerableItemWrapper<double>(parent, owner);
            if (wrapperBase != null)
                return wrapperBase;
          return null;
        }

        private static ClassWrapper CreateItemWrapper(WrapperBase parent, object owner, string name)
        {
            // A null or empty name falls back to the owner's runtime type name, such as "Sample"
            // for an instance of a class Sample.
            return new ClassWrapper(parent, string.IsNullOrEmpty(name) ? owner.GetType().Name : name, owner);
        }

        private static EnumerableItemWrapper<T> CreateOtherEnumerableItemWrapper<T>(WrapperBase parent, object owner)
        {
            // Only an exact KeyValuePair<string, T> matches; the pair's key becomes the node name
            // and its value becomes the owner.
            if (!(owner is KeyValuePair<string, T>))
                return null;
            var keyValuePair = (KeyValuePair<string, T>)owner;
            var enumerableItemWrapper = new EnumerableItemWrapper<T>(parent, keyValuePair.Key, keyValuePair.Value);
            if (PropertyStorage != null)
                PropertyStorage.Add(enumerableItemWrapper.Path, enumerableItemWrapper);
            return enumerableItemWrapper;
        }

        private static WrapperBase CreatePropertyWrapper(WrapperBase parent, PropertyDescriptor property)
        {
            if (property == null)
                return null;

            // The descriptor describes a member of parent.Owner, so parent must be non-null here.
            // A parent at depth 12 reaches MaxDepth, so all of its children become leaves.
            var value = property.GetValue(parent.Owner);

            // Сначала определяем лист-тип — чтобы строки (реализуют IEnumerable) и числовые типы
            // не уходили в ветку "перечисление".
            if (IsLeafType(property.PropertyType) || (value != null && IsLeafType(value.GetType())))
                return CreateLeafWrapper(parent, property);

            // Защита от бесконечного расширения PropertyGrid (см. MaxDepth).
            if (parent.Depth >= MaxDepth || parent.IsOwnedByAncestor(value))
                return CreateLeafWrapper(parent, property);

            // Only non-leaf values get this far, so strings never reach this branch, while arrays,
            // lists and dictionaries all take it.
            if (value is IEnumerable enumerable)
                return new EnumerableWrapper(parent, property.Name, enumerable);
            if (value is IEnumerable<double> doubles)
                return new OtherEnumerableWrapper<double>(parent, property.Name, doubles);
            // A non-null complex value becomes a nested class node named after the property.
            if (value != null)
                return new ClassWrapper(parent, property.Name, value);
            // A null non-leaf value still gets a leaf, so the property stays listed.
            return CreateLeafWrapper(parent, property);
        }

        private static WrapperBase CreateLeafWrapper(WrapperBase parent, PropertyDescriptor property)
        {
            // The leaf reads from parent.Owner and looks the descriptor up again by property.Name.
            // If the path is already stored, the first wrapper is kept.
            var wrapper = new PropertyWrapper(parent, property.Name, parent.Owner);
            PropertyStorage?.Add(wrapper.Path, wrapper);
            return wrapper;
        }

        internal static bool IsLeafType(Type type)
        {
            if (type == null) return false;
            // Nullable types are judged by their underlying type, so int? and DateTime? are
            // leaves; IsPrimitive also covers bool, char and double.
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive
                || type.IsEnum
                || type == typeof(string)
                || type == typeof(decimal)
                || type == typeof(DateTime)
                || type == typeof(DateTimeOffset)
                || type == typeof(TimeSpan)
                || type == typeof(Guid);
        }
    }
}
