using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Markup;

namespace Rennodex.Analytic31.CommonClasses
{
    /// <summary>Where a stored value is kept.</summary>
    public enum StorageLocations
    {
        /// <summary>Settings of the program.</summary>
        Global,
        /// <summary>Settings of the open project.</summary>
        Project
    }

    /// <summary>
    /// Keeps values by key for registered getters and setters: a registered key gets the value already kept
    /// under it; UpdateStoreStartWith takes the current values back.
    /// </summary>
    public class UniversalStorage
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly Dictionary<string, Func<object>> _getters = new Dictionary<string, Func<object>>();

        public void Register(string key, Func<object> getter, Action<object> setter)
        {
            _getters[key] = getter;
            object value;
            if (_values.TryGetValue(key, out value)) setter(value);
            else _values[key] = getter();
        }

        /// <summary>Takes the current values of the keys starting with prefix.</summary>
        public void UpdateStoreStartWith(string prefix)
        {
            foreach (var pair in _getters.Where(p => p.Key.StartsWith(prefix)).ToList())
                _values[pair.Key] = pair.Value();
        }
    }

    /// <summary>
    /// A value kept under Path in the global or project storage, usable from XAML; Convert/ConvertBack turn the
    /// stored T into the bound value and back.
    /// </summary>
    public abstract class Store<T> : MarkupExtension
    {
        protected Store()
        {
        }

        protected Store(string path, T defValue, string name, StorageLocations store)
        {
            Path = path;
            DefaultValue = defValue;
            Name = name;
            Location = store;
        }

        public string Path { get; set; }
        public T DefaultValue { get; set; }
        public string Name { get; set; }
        public StorageLocations Location { get; set; }

        /// <summary>The bound value for a stored one.</summary>
        public virtual object Convert(object value)
        {
            return value;
        }

        /// <summary>The stored value for a bound one.</summary>
        public virtual object ConvertBack(object value)
        {
            return value;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Convert(DefaultValue);
        }
    }
}
