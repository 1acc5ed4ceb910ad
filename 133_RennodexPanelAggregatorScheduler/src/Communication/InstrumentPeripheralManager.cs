/*
 * Finds peripheral devices reported through the aggregator's peripheral-capable instruments and
 * tracks them while they are present. When an instrument delivers data for a parameter, the first
 * plugin that is not direct-connected and whose CheckSupport accepts the data gets a device from
 * the factory. That device's master is initialised with the aggregator, and its channel with the
 * instrument and parameter. A lost event de-initialises the channel and drops the device. The
 * bundle dictionary keyed by parameter Id and the device/plugin list change together under the
 * list's lock, and DevicesCollectionChanged is raised after each addition or removal.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Peripheral.Common;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel.Aggregator.Scheduler.Communication
{
    internal class InstrumentPeripheralManager : IPeripheralDeviceManager
    {
        private readonly IPeripheralSupport[] _instruments;
        private readonly AggregatorEngine _aggregator;
        private readonly PeripheralDeviceFactory _deviceFactory;
        private readonly ConcurrentDictionary<Id, InstrumentDeviceBundle> _devices = new ConcurrentDictionary<Id, InstrumentDeviceBundle>();
        private readonly List<KeyValuePair<IPeripheralDevice, IPeripheralPlugin>> _devs = new List<KeyValuePair<IPeripheralDevice, IPeripheralPlugin>>();

        public InstrumentPeripheralManager(AggregatorEngine aggregator, PeripheralDeviceFactory deviceFactory)
        {
            // Only instruments that implement IPeripheralSupport are kept, and Dispose reuses this
            // array to detach the same handlers.
            _instruments = aggregator.Instruments.Values.OfType<IPeripheralSupport>().ToArray();
            _aggregator = aggregator;
            _deviceFactory = deviceFactory;
            _instruments.ProcessAll(i => i.PeripheralDataReceived += PeripheralDataReceived);
            _instruments.ProcessAll(i => i.PeripheralLost += PeripheralLost);
        }

        private void PeripheralLost(IPeripheralSupport instrument, Param param)
        {
            InstrumentDeviceBundle device;
            // This lookup is a quick exit outside the lock; the TryRemove inside the lock decides,
            // so two losses for one Id de-initialise it only once.
            if (!_devices.TryGetValue(param.Id, out device))
            {
                return;
            }
            lock (_devs)
            {
                if (!_devices.TryRemove(param.Id, out device))
                {
                    return;
                }
                ((InstrumentPeripheralChannel)device.Device.Communication.Channel).DeInitialize();
                var entry = _devs.FirstOrDefault(d => d.Key == device.Device);
                _devs.Remove(entry);
            }
            RaiseDevicesCollectionChanged(this);
        }

        private void PeripheralDataReceived(IPeripheralSupport instrument, Param param, byte[] data)
        {
            // Data shorter than two bytes, or whose first byte is not 1, is ignored before any
            // plugin is asked.
            if (data.Length < 2 || data[0] != 1)
            {
                return;
            }
            InstrumentDeviceBundle bundle;
            lock (_devs)
            {
            // An Id that already has a bundle is not detected again; checking under the lock keeps
            // two concurrent packets from creating two devices.
            if (_devices.TryGetValue(param.Id, out bundle))
            {
                return;
            }
            var plugin = PeripheralPluginManager.Instance.Plugins.FirstOrDefault(p =>
            {
                try
                {
                    return !(p is IDirectConnectedPlugin) && p.CheckSupport(data);
                }
                catch (Exception e)
                {
                    // A plugin that throws while checking is logged and counted as unsupported, so
                    // the search moves on to the next plugin.
                    EventsLogger.Error(this, e, "{9e6336d8-cf09-411a-b495-ce21eb8cb826}");
                    return false;
                }
            });
            if (plugin == null)
            {
                return;
            }
            bundle = new InstrumentDeviceBundle
            {
                Device = _deviceFactory[plugin, param.Id.DeviceNumber],
                Plugin = plugin
            };
            _devices[param.Id] = bundle;
            ((PeripheralMaster) bundle.Device.Communication.Master).Initialize(_aggregator);
            ((InstrumentPeripheralChannel) bundle.Device.Communication.Channel).Initialize(instrument, param);
            _devs.Add(new KeyValuePair<IPeripheralDevice, IPeripheralPlugin>(bundle.Device, bundle.Plugin));
            }
            RaiseDevicesCollectionChanged(this);
        }

        public void Dispose()
        {
            _instruments.ProcessAll(i => i.PeripheralDataReceived -= PeripheralDataReceived);
            _instruments.ProcessAll(i => i.PeripheralLost -= PeripheralLost);
        }

        public IList<KeyValuePair<IPeripheralDevice, IPeripheralPlugin>> Devices
        {
            get
            {
                // Returns the list itself, not a copy, and this class changes that list under its
                // own lock.
                return _devs;
            }
        }
        public event Action<IPeripheralDeviceManager> DevicesCollectionChanged;

        protected virtual void RaiseDevicesCollectionChanged(IPeripheralDeviceManager obj)
        {
            var handler = DevicesCollectionChanged;
            // Copying the handler first means a handler removed after the null check cannot turn
            // the call into a null invocation.
            if (handler != null) handler(obj);
        }
    }
}
