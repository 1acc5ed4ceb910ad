/*
 * Creates, in the constructor, one device for each plugin that implements
 * IPassivePeripheralPlugin, and initialises each device's master with the aggregator. After that
 * the list never changes, so DevicesCollectionChanged is never raised. Dispose disposes every
 * device and empties the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Peripheral.Common;

namespace Rennodex.Panel.Aggregator.Scheduler.Communication
{
    internal class PassivePeripheralManager: IPeripheralDeviceManager
    {
        private readonly List<KeyValuePair<IPeripheralDevice, IPeripheralPlugin>> _devices = new List<KeyValuePair<IPeripheralDevice, IPeripheralPlugin>>();

        public PassivePeripheralManager(AggregatorEngine aggregator, PeripheralDeviceFactory deviceFactory)
        {
            foreach (var plugin in PeripheralPluginManager.Instance.Plugins.OfType<IPassivePeripheralPlugin>())
            {
                // The factory is indexed by the plugin alone here, without a device number.
                var device = deviceFactory[plugin];
                ((PeripheralMaster) device.Communication.Master).Initialize(aggregator);
                _devices.Add(new KeyValuePair<IPeripheralDevice, IPeripheralPlugin>(device, plugin));
            }
        }

        public void Dispose()
        {
            _devices.ProcessAll(d => d.Key.Dispose());
            _devices.Clear();
        }

        public IList<KeyValuePair<IPeripheralDevice, IPeripheralPlugin>> Devices
        {
            get
            {
                return _devices;
            }
        }

        public event Action<IPeripheralDeviceManager> DevicesCollectionChanged;
    }
}
