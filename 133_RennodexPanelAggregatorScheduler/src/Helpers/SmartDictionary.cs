/*
 * Dictionary wrapper that looks up values by key and keys by value.
 */
using System.Collections.Generic;
using System.Linq;


namespace Rennodex.Panel.Aggregator.Scheduler.Helpers
{
  class SmartDictionary<TKey, TValue>
  {
    private readonly Dictionary<TKey, TValue> _dictionary = new Dictionary<TKey, TValue>();

    public TValue? this[TKey key]
    {
      // A missing key yields default(TValue) instead of throwing.
      get => _dictionary.TryGetValue(key, out var item) ? item : default(TValue);
      set => _dictionary[key] = value;
    }

    /// <summary>
    /// Reverse lookup scans all entries and returns the first key whose value equals the argument;
    /// with no match it yields default(TKey).
    /// </summary>
    public TKey this[TValue value] => _dictionary.FirstOrDefault(kvp => object.Equals(value, kvp.Value)).Key;

    public void Add(TKey key, TValue value)
    {
      _dictionary.Add(key, value);
    }

    public void Remove(TKey key)
    {
      _dictionary.Remove(key);
    }
  }
}
