using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Rennodex.Panel.Common
{
    /// <summary>
    /// Named text values an instrument keeps in its profile entry. Stored as a list of pairs so
    /// the XML serializer can write it.
    /// </summary>
    [Serializable]
    public class InstrumentSettings
    {
        private readonly object _sync = new object();

        public List<InstrumentSettingsItem> Items { get; set; } = new List<InstrumentSettingsItem>();

        /// <summary>
        /// Null for a name that holds nothing; setting null removes the name.
        /// </summary>
        public string this[string name]
        {
            get
            {
                lock (_sync)
                {
                    return Items.FirstOrDefault(i => i.Name == name)?.Value;
                }
            }
            set
            {
                lock (_sync)
                {
                    Items.RemoveAll(i => i.Name == name);
                    if (value != null)
                    {
                        Items.Add(new InstrumentSettingsItem { Name = name, Value = value });
                    }
                }
            }
        }

        /// <summary>
        /// The stored text converted to T with the invariant culture; the default when the name
        /// holds nothing.
        /// </summary>
        public T GetValue<T>(string name, T defaultValue = default)
        {
            var text = this[name];
            if (text == null)
            {
                return defaultValue;
            }
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
        }

        public void SetValue<T>(string name, T value)
        {
            this[name] = value == null ? null : TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(value);
        }
    }

    [Serializable]
    public class InstrumentSettingsItem
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
