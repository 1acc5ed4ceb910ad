using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.GCEmulator.VirtualChromatograph.Helpers
{
    /// <summary>
    /// Track the changes in hierarchical bindable objects (and such) 
    /// by walking the object hierarchy enumerating bindable objects.
    /// </summary>
    [Serializable]
    public class ChangeTracker : NotifyPropertyChanged
    {
        /// <summary>
        /// Occurs when change of any object item in the hierarchy occurs
        /// </summary>
        [field: NonSerialized]
        public event EventHandler Changed;

        internal const string IsDirtyProp = "IsDirty";

        private bool _isDirty;

        /// <summary>
        /// Determines that there were changes in the object hierarchy
        /// </summary>
        public bool IsDirty
        {
            get { return _isDirty; }
            set { SetProperty(ref _isDirty, value, IsDirtyProp); }
        }

        private readonly Type[] _types;
        private readonly int _maxRecursion;

        private void OnPropertyChanged(object item, PropertyChangedEventArgs e)
        {
            // Any property change marks the tracker dirty, even one that sets the same value.
            IsDirty = true;

            // A null property name is mapped to an empty string so the indexer lookup does not
            // throw; an unknown name gives null.
            var propertyDescriptor = TypeDescriptor.GetProperties(item)[e.PropertyName ?? string.Empty];

            // The new value of the changed property is walked and subscribed, so objects assigned
            // later are tracked too; if no descriptor is found the whole item is walked again.
            Enumerate((propertyDescriptor == null ? item : propertyDescriptor.GetValue(item)), Subscribe);

            if (Changed != null) Changed(item, e);
        }

        private void OnCollectionChanged(object collection, NotifyCollectionChangedEventArgs e)
        {
            IsDirty = true;

            // Removed items are walked with Unsubscribe before added items are subscribed, so a
            // replaced item does not keep firing events.
            if (e.OldItems != null)
                foreach (var oldItem in e.OldItems) Enumerate(oldItem, Unsubscribe);

            if (e.NewItems != null)
                foreach (var newItem in e.NewItems) Enumerate(newItem, Subscribe);

            if (Changed != null) Changed(collection, e);
        }

        /// <summary>
        /// Iterate the object hierarchy enumerating bindable objects (and such)
        /// </summary>
        /// <param name="obj">The object to enumerate</param>
        /// <param name="func">The function to call with each item found</param>
        /// <param name="recursion">Recursion level - zero for the initial object</param>
        /// <returns>Boolean indicating whether to continue enumeration or not</returns>
        protected bool Enumerate(object obj, Func<object, bool> func, int recursion = 0)
        {
            return Enumerate(obj, func, recursion, new Dictionary<object, int>(new ReferenceComparer()));
        }

        private bool Enumerate(object obj, Func<object, bool> func, int recursion, Dictionary<object, int> visited)
        {
            if (obj == null) return false;

            // Recursion counts depth along one path, not visited objects; at the default of 50
            // deeper nodes are silently not tracked.
            if (++recursion > _maxRecursion) return false;

            // Objects of none of the tracked types stop the walk here, so their children are never
            // visited.
            if (!_types.Any(type => type.IsInstanceOfType(obj))) return false;

            // An object this walk has already visited no deeper is not walked again, which ends
            // reference cycles.
            if (visited.TryGetValue(obj, out var depth) && depth <= recursion) return true;
            visited[obj] = recursion;

            var recur = func.Invoke(obj);

            // if its an enumerable object, do each item in the enumeration
            var enumerable = obj as IEnumerable;
            if (enumerable != null)
                foreach (var item in enumerable)
                    if (item != obj && !Enumerate(item, func, recursion, visited)) break;

            // do the properties if requested
            if (recur)
                foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(obj))
                {
                    // Non-browsable properties are not read, which keeps such values out of
                    // tracking.
                    if (!property.IsBrowsable) continue;
                    var value = property.GetValue(obj);
                    // Property results are ignored, so one property returning false does not stop
                    // the other properties.
                    if (value != obj) Enumerate(value, func, recursion, visited);
                }

            // For Subscribe, false means the object raised no change events, so its properties
            // were not walked.
            return recur;
        }

        /// <summary>
        /// Subscribe to property changed events for any INotifyPropertyChanged object
        /// and collection changed events for any INotifyCollectionChanged object
        /// </summary>
        /// <param name="obj">The object to subscribe to</param>
        /// <returns>Boolean continuation indicator - true if the object was subscribed to</returns>
        protected bool Subscribe(object obj)
        {
            if (obj == null) return false;

            bool result = false;

            // subscribe to property changes
            var npc = obj as INotifyPropertyChanged;
            if (npc != null)
            {
                // Removing before adding keeps one handler per object when a node is reached by
                // several paths or walked again.
                npc.PropertyChanged -= OnPropertyChanged;
                npc.PropertyChanged += OnPropertyChanged;
                result = true;
            }

            // subscribe to collection changes
            var ncc = obj as INotifyCollectionChanged;
            if (ncc != null)
            {
                ncc.CollectionChanged -= OnCollectionChanged;
                ncc.CollectionChanged += OnCollectionChanged;
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Unsubscribe to property changed events for any INotifyPropertyChanged object
        /// </summary>
        /// <param name="obj">The object to unsubscribe from</param>
        /// <returns>Boolean continuation indicator - true for any non-null object</returns>
        protected bool Unsubscribe(object obj)
        {
            if (obj == null) return false;

            // unsubscribe from property changes
            var npc = obj as INotifyPropertyChanged;
            if (npc != null) npc.PropertyChanged -= OnPropertyChanged;

            // unsubscribe from collection changes
            var ncc = obj as INotifyCollectionChanged;
            if (ncc != null) ncc.CollectionChanged -= OnCollectionChanged;

            // Always true so the walk continues through the children of removed items.
            return true;
        }

        /// <summary>
        /// Track the changes in the object hierarchy walking the object hierarchy
        /// enumerating bindable objects (and such) based upon the types provided
        /// </summary>
        /// <param name="obj">The object to track</param>
        /// <param name="types">The types to track (has a sane default)</param>
        /// <param name="maxRecursion">The max recursion</param>
        /// <remarks>
        /// Note that object hierarchies are generally quite deep, generally
        /// manifested as a many unique paths back to the same node - the recursion
        /// essentially ends up being a walk of the object paths - the maxRecursion
        /// parameter value will maintain an 'acceptable execution time' at the
        /// expense of the objects visited in the hierarchy.
        /// </remarks>
        public ChangeTracker(object obj, Type[] types = null, int maxRecursion = 50)
        {
            // Default set covers change-notifying objects and enumerables of them; plain
            // collections of other types are not entered.
            _types = types ?? new[] { typeof(INotifyPropertyChanged), typeof(INotifyCollectionChanged),
            typeof(IEnumerable<INotifyPropertyChanged>), typeof(IEnumerable<INotifyCollectionChanged>) };

            _maxRecursion = maxRecursion;

            Enumerate(obj, Subscribe);
        }

        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            bool IEqualityComparer<object>.Equals(object x, object y) => ReferenceEquals(x, y);
            public int GetHashCode(object obj) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
        }
    }
}
