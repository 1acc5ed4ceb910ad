/*
 * A serializable string-to-string dictionary used as peripheral storage. RaiseSaving notifies
 * Saving subscribers with this instance, and the interface's Items property exposes the base
 * class's key-value list.
 */
using System;
using System.Collections.Generic;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Peripheral.Common;

namespace Rennodex.Panel.Instrument.Aggregator.Nc.Helpers
{
    public class PeripheralStorage : SerializableDictionary<string, string>, IPeripheralStorage
    {
        public event Action<IPeripheralStorage> Saving;

        public void RaiseSaving()
        {
            Saving?.Invoke(this);
        }

        List<SerializableKeyValuePair<string, string>> IPeripheralStorage.Items => base.Items;
    }
}
