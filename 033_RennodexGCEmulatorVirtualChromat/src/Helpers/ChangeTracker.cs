/*
 * Watches an object graph for change notifications and marks itself dirty whenever any watched
 * object reports one. The constructor walks the graph from the given root and subscribes to every
 * object that raises property or collection change events, following enumerable items and
 * browsable properties within the allowed types and depth. A property change walks the property's
 * new value and subscribes to it. A collection change unsubscribes the removed items and
 * subscribes the added ones, so the watched set follows the graph. Each notification sets IsDirty
 * and passes the sender and arguments on through Changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.GCEmulator.VirtualChromatograph.Helpers
{
    [Serializable]
    public class ChangeTracker : NotifyPropertyChanged
    {
        internal const string IsDirtyProp = "IsDirty";

        /// <summary>
        /// The field attribute keeps the event's subscriber list out of the tracker's serialized
        /// form.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler Changed;

        private bool _isDirty;

        public bool IsDirty
        {
            get => _isDirty;
            set => SetProperty(ref _isDirty, value);
        }

        private readonly Type[] _types;
        private readonly int _maxRecursion;

        private void OnPropertyChanged(object item, PropertyChangedEventArgs e)
        {
            IsDirty = true;
            // A null PropertyName becomes an empty lookup that finds no descriptor, and then the
            // whole sender is walked again instead of one property value.
            var prop = TypeDescriptor.GetProperties(item)[e.PropertyName ?? string.Empty];
            // Walking with Subscribe picks up objects newly assigned to the property; objects
            // already known are re-subscribed harmlessly because Subscribe detaches first.
            Enumerate(prop == null ? item : prop.GetValue(item), Subscribe);
            Changed?.Invoke(item, e);
        }

        private void OnCollectionChanged(object collection, NotifyCollectionChangedEventArgs e)
        {
            IsDirty = true;
            // Removed items are detached before added ones are attached; a Reset notification
            // carries no item lists, so nothing is attached or detached for it.
            if (e.OldItems != null)
                foreach (var item in e.OldItems)
                    Enumerate(item, Unsubscribe);
            if (e.NewItems != null)
                foreach (var item in e.NewItems)
                    Enumerate(item, Subscribe);
            Changed?.Invoke(collection, e);
        }

        /// <summary>
        /// Depth counts from 1. The walk stops at null, at objects of no listed type, past
        /// _maxRecursion, and at objects this walk has already visited no deeper, which ends
        /// reference cycles.
        /// </summary>
        protected bool Enumerate(object obj, Func<object, bool> func, int recursion = 0)
        {
            return Enumerate(obj, func, recursion, new Dictionary<object, int>(new ReferenceComparer()));
        }

        private bool Enumerate(object obj, Func<object, bool> func, int recursion, Dictionary<object, int> visited)
        {
            if (obj == null) return false;
            // The root counts as depth 1, so with the default limit of 50, objects at depth 51 are
            // not walked.
            if (++recursion > _maxRecursion) return false;
            // With the default types, a List of view models passes through the covariant
            // IEnumerable<INotifyPropertyChanged> check even though the list itself raises no
            // events.
            if (!_types.Any(type => type.IsInstanceOfType(obj))) return false;
            // An object reached before at the same or a lower depth returns true, so it does not
            // end the item loop. If it was reached only deeper, it is walked again so the depth
            // limit counts from the shortest path.
            if (visited.TryGetValue(obj, out var depth) && depth <= recursion) return true;
            visited[obj] = recursion;
            var flag = func(obj);
            if (obj is IEnumerable enumerable)
                foreach (var item in enumerable)
                {
                    if (item == obj) continue;
                    if (!Enumerate(item, func, recursion, visited)) break;
                }
            // A false result from func, such as Subscribe on an object that raises no events,
            // still lets its items be walked but skips its properties.
            if (!flag) return false;
            foreach (PropertyDescriptor propertyDescriptor in TypeDescriptor.GetProperties(obj))
            {
                if (!propertyDescriptor.IsBrowsable) continue;
                var value = propertyDescriptor.GetValue(obj);
                if (value != obj) Enumerate(value, func, recursion, visited);
            }
            return true;
        }

        protected bool Subscribe(object obj)
        {
            if (obj == null) return false;
            var flag = false;
            if (obj is INotifyPropertyChanged notifyPropertyChanged)
            {
                // Detaching before attaching keeps each object at one handler however many walks
                // reach it.
                notifyPropertyChanged.PropertyChanged -= OnPropertyChanged;
                notifyPropertyChanged.PropertyChanged += OnPropertyChanged;
                flag = true;
            }
            if (obj is INotifyCollectionChanged notifyCollectionChanged)
            {
                notifyCollectionChanged.CollectionChanged -= OnCollectionChanged;
                notifyCollectionChanged.CollectionChanged += OnCollectionChanged;
                flag = true;
            }
            return flag;
        }

        protected bool Unsubscribe(object obj)
        {
            if (obj == null) return false;
            if (obj is INotifyPropertyChanged notifyPropertyChanged) notifyPropertyChanged.PropertyChanged -= OnPropertyChanged;
            if (obj is INotifyCollectionChanged notifyCollectionChanged) notifyCollectionChanged.CollectionChanged -= OnCollectionChanged;
            // Returns true for any non-null object, so the walk goes on through the whole removed
            // subgraph.
            return true;
        }

        /// <param name="obj">Рекурсивно подписаться на указанный объект</param>
        /// <param name="types">Типы поддерживаемых интерфейсов</param>
        /// <param name="maxRecursion">Предельная глубина рекурсии, во избежание бесконечного цикла</param>
        public ChangeTracker(object obj, Type[] types = null, int maxRecursion = 50)
        {
            _types = types ?? new[]
            {
                typeof (INotifyPropertyChanged),
                typeof (INotifyCollectionChanged),
                typeof (IEnumerable<INotifyPropertyChanged>),
                typeof (IEnumerable<INotifyCollectionChanged>)
            };
            _maxRecursion = maxRecursion;
            Enumerate(obj, Subscribe);
        }

        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            /// <summary>
            /// Reference identity keeps objects that override Equals or GetHashCode apart, and
            /// keeps them stable as dictionary keys while their state changes.
            /// </summary>
            bool IEqualityComparer<object>.Equals(object x, object y) => ReferenceEquals(x, y);
            public int GetHashCode(object obj) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
        }
    }
}
