using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Rennodex.Panel.Common.Helpers
{
    /// <summary>
    /// One key and value of a <see cref="SerializableDictionary{TKey,TValue}"/>.
    /// </summary>
    [Serializable]
    public class SerializableKeyValuePair<TKey, TValue>
    {
        public SerializableKeyValuePair()
        {
        }

        public SerializableKeyValuePair(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }

        public TKey Key { get; set; }

        public TValue Value { get; set; }
    }

    /// <summary>
    /// Dictionary the XML serializer can write and read: the pairs are kept in <see cref="Items"/>.
    /// Reading an absent key gives the default value; setting a key adds it or replaces its value
    /// and raises <see cref="ItemChanged"/>.
    /// </summary>
    [Serializable]
    public class SerializableDictionary<TKey, TValue>
    {
        private List<SerializableKeyValuePair<TKey, TValue>> _items = new List<SerializableKeyValuePair<TKey, TValue>>();

        public event Action<TKey, TValue> ItemChanged;

        public List<SerializableKeyValuePair<TKey, TValue>> Items
        {
            get { return _items; }
            set { _items = value ?? new List<SerializableKeyValuePair<TKey, TValue>>(); }
        }

        [XmlIgnore]
        public TValue this[TKey key]
        {
            get
            {
                lock (_items)
                {
                    var item = Find(key);
                    return item != null ? item.Value : default(TValue);
                }
            }
            set
            {
                lock (_items)
                {
                    var item = Find(key);
                    if (item != null)
                    {
                        item.Value = value;
                    }
                    else
                    {
                        _items.Add(new SerializableKeyValuePair<TKey, TValue>(key, value));
                    }
                }
                ItemChanged?.Invoke(key, value);
            }
        }

        [XmlIgnore, System.Text.Json.Serialization.JsonIgnore]
        public TKey[] Keys
        {
            get
            {
                lock (_items)
                {
                    return _items.Select(i => i.Key).ToArray();
                }
            }
        }

        private SerializableKeyValuePair<TKey, TValue> Find(TKey key)
        {
            return _items.FirstOrDefault(i => EqualityComparer<TKey>.Default.Equals(i.Key, key));
        }
    }
}
