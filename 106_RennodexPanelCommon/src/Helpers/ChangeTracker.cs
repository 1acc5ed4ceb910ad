using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace Rennodex.Panel.Common.Helpers
{
    /// <summary>
    /// Subscribes to change events across an object graph and raises Changed on any property or
    /// collection change within it. Only browsable properties are followed, and also properties
    /// holding one of the included types. With a notify delay, changes within the delay are
    /// reported once, by the last of them.
    /// </summary>
    public class ChangeTracker : IDisposable
    {
        private readonly object _root;
        private readonly Type[] _types;
        private readonly Type[] _includedPropertyTypes;
        private readonly int _notifyDelay;
        private readonly int _maxRecursion = 50;
        private readonly Timer _notifyTimer;
        private object _lastSender;
        private EventArgs _lastArgs;

        public event EventHandler Changed;

        /// <param name="obj">Рекурсивно подписаться на указанный объект</param>
        /// <param name="types">Типы поддерживаемых интерфейсов</param>
        /// <param name="includedPropertyTypes">Types followed even when their property is not browsable</param>
        /// <param name="notifyDelay">Milliseconds to gather changes before Changed is raised; 0 raises at once</param>
        public ChangeTracker(object obj, Type[] types = null, Type[] includedPropertyTypes = null, int notifyDelay = 0)
        {
            _root = obj;
            _types = types ?? new[]
            {
                typeof (INotifyPropertyChanged),
                typeof (INotifyCollectionChanged),
                typeof (IEnumerable<INotifyPropertyChanged>),
                typeof (IEnumerable<INotifyCollectionChanged>)
            };
            _includedPropertyTypes = includedPropertyTypes ?? Type.EmptyTypes;
            _notifyDelay = notifyDelay;
            if (_notifyDelay > 0)
            {
                _notifyTimer = new Timer(_ => RaiseChanged(_lastSender, _lastArgs));
            }
            Enumerate(obj, Subscribe);
        }

        private void OnPropertyChanged(object item, PropertyChangedEventArgs e)
        {
            // A changed property may now hold a new sub-graph; when the name is not found the
            // sender itself is walked again.
            var prop = TypeDescriptor.GetProperties(item)[e.PropertyName ?? string.Empty];
            Enumerate(prop == null ? item : prop.GetValue(item), Subscribe);
            Notify(item, e);
        }

        private void OnCollectionChanged(object collection, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (var item in e.OldItems)
                    Enumerate(item, Unsubscribe);
            if (e.NewItems != null)
                foreach (var item in e.NewItems)
                    Enumerate(item, Subscribe);
            Notify(collection, e);
        }

        private void Notify(object sender, EventArgs e)
        {
            if (_notifyTimer == null)
            {
                RaiseChanged(sender, e);
                return;
            }
            _lastSender = sender;
            _lastArgs = e;
            _notifyTimer.Change(_notifyDelay, Timeout.Infinite);
        }

        private void RaiseChanged(object sender, EventArgs e)
        {
            Changed?.Invoke(sender, e);
        }

        /// <summary>
        /// Depth counts from 1. The walk stops at null, at objects of no listed type, past the
        /// depth limit, and at objects this walk has already visited no deeper, which ends reference
        /// cycles (a param's device holding the param again).
        /// </summary>
        private bool Enumerate(object obj, Func<object, bool> func, int recursion = 0, Dictionary<object, int> visited = null)
        {
            if (obj == null) return false;
            if (++recursion > _maxRecursion) return false;
            if (!_types.Any(type => type.IsInstanceOfType(obj))) return false;
            visited ??= new Dictionary<object, int>(new ReferenceComparer());
            if (visited.TryGetValue(obj, out var depth) && depth <= recursion) return true;
            visited[obj] = recursion;
            var flag = func(obj);
            if (obj is IEnumerable enumerable && !(obj is string))
                foreach (var item in enumerable)
                {
                    if (item == obj) continue;
                    if (!Enumerate(item, func, recursion, visited)) break;
                }
            if (!flag) return false;
            foreach (PropertyDescriptor propertyDescriptor in TypeDescriptor.GetProperties(obj))
            {
                if (!propertyDescriptor.IsBrowsable && !_includedPropertyTypes.Any(t => t.IsAssignableFrom(propertyDescriptor.PropertyType))) continue;
                var value = propertyDescriptor.GetValue(obj);
                if (value != obj) Enumerate(value, func, recursion, visited);
            }
            return true;
        }

        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            bool IEqualityComparer<object>.Equals(object x, object y) => ReferenceEquals(x, y);
            public int GetHashCode(object obj) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
        }

        private bool Subscribe(object obj)
        {
            var flag = false;
            if (obj is INotifyPropertyChanged notifyPropertyChanged)
            {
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

        private bool Unsubscribe(object obj)
        {
            if (obj is INotifyPropertyChanged notifyPropertyChanged) notifyPropertyChanged.PropertyChanged -= OnPropertyChanged;
            if (obj is INotifyCollectionChanged notifyCollectionChanged) notifyCollectionChanged.CollectionChanged -= OnCollectionChanged;
            return true;
        }

        /// <summary>
        /// Stops watching the graph; a change already waiting for its delay is dropped.
        /// </summary>
        public void Dispose()
        {
            _notifyTimer?.Dispose();
            Enumerate(_root, Unsubscribe);
        }
    }
}
