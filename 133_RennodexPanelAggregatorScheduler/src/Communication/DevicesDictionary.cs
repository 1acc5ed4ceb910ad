/*
 * Keeps a lock-guarded list of key/device pairs that works like a small dictionary. The indexer
 * reads or replaces the pair for a key, matched with Equals. The two enumeration properties return
 * array snapshots that leave out null devices. Every member locks the same list, so each change is
 * seen whole, and the snapshots stay usable after the lock is released.
 */
using System.Collections.Generic;
using System.Linq;

using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Peripheral.Common;

namespace Rennodex.Panel.Aggregator.Scheduler.Communication
{
    internal class DevicesDictionary<T> 
    {
        private readonly List<KeyValuePair<T,IPeripheralDevice>> _devices = new List<KeyValuePair<T, IPeripheralDevice>>();

        public IPeripheralDevice this[T key]
        {
            get
            {
                lock (_devices)
                {
                    // A missing key yields the default pair, so the getter returns null instead of
                    // throwing.
                    var pair = _devices.FirstOrDefault(d => Equals(key, d.Key));
                    return pair.Value;
                }
            }
            set
            {
                lock (_devices)
                {
                    var index = _devices.FindIndex(d => Equals(key, d.Key));
                    // An existing pair for the key is removed, whatever its value, so each key is
                    // listed at most once.
                    if (index >= 0)
                    {
                        _devices.RemoveAt(index);
                    }
                    // Setting null still stores a pair; Devices and Devs skip it.
                    _devices.Add(new KeyValuePair<T, IPeripheralDevice>(key, value));
                }                
            }
        }

        public IEnumerable<IPeripheralDevice> Devices
        {
            get
            {
                IEnumerable<IPeripheralDevice> enumerable;
                lock (_devices)
                {
                    // ToArray copies inside the lock; a deferred query would run later without it.
                    enumerable = _devices.Where(d => d.Value != null).Select(d => d.Value).ToArray();
                }
                return enumerable;
            }
        }

        public IEnumerable<KeyValuePair<T, IPeripheralDevice>> Devs
        {
            get
            {
                IEnumerable<KeyValuePair<T, IPeripheralDevice>> enumerable;
                lock (_devices)
                {
                    enumerable = _devices.Where(d => d.Value != null).ToArray();
                }
                return enumerable;
            }
        }

        public void Clear()
        {
            lock (_devices)
            {
                _devices.Clear();
            }
        }
    }
}
