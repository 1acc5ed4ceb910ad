/*
 * Keeps an observable list of devices in step with a shared param collection. Each param is routed
 * to a device keyed by plugin id, plugin index, device id and device number; a device is created
 * with its first param and dropped when its last param is removed. Lookup and creation run on the
 * calling thread, while adding params to a device, removals and resets are queued through
 * PanelThreadHelper.BeginInvoke.
 */
using Analytic4.Model;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Converter.Logger;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Rennodex.Panel.Instrument.Aggregator
{
    public class ChromatographDevices : ObservableCollection<ChromatographDevice>
    {
        public ChromatographDevices(ObservableCollection<Param> parameters)
        {
            // Params already in the collection are added before the subscription, so later changes
            // arrive only through events.
            AddParams(parameters);
            parameters.CollectionChanged += ParamsCollectionChanged;
        }

        private void ParamsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
                AddParams(e.NewItems.OfType<Param>());
            if (e.OldItems != null)
                RemoveParams(e.OldItems.OfType<Param>());
            // A reset clears both the list and the key cache on the panel thread.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                PanelThreadHelper.BeginInvoke(() => { Clear(); _cachedDevices.Clear(); });
            }
        }

        private void AddParams(IEnumerable<Param> parameters)
        {
            foreach (var param in parameters.ToList())
            {
                try
                {
                    // Params whose owner tag is not an InstrumentInfo are logged by their ids and
                    // skipped.
                    if (!(param?.Owner?.Tag is InstrumentInfo instrumentInfo))
                    {
                        EventsLogger.Warning(this, $"{param.Id.DeviceId}{param.Id.DeviceNumber}{param.Id.ParamId}");
                        continue;
                    }

                    var device = this[instrumentInfo.PluginId, instrumentInfo.Index, param.Id.DeviceId, param.Id.DeviceNumber];
                    if (device == null)
                    {
                        // Assigning through the indexer both caches the new device and appends it
                        // to the list.
                        this[instrumentInfo.PluginId, instrumentInfo.Index, param.Id.DeviceId, param.Id.DeviceNumber] = device = new ChromatographDevice(param);
                    }
                    param.Tag = device;
                    var tmpParam = param;
                    PanelThreadHelper.BeginInvoke(() => { device.AddParam(tmpParam); });
                    // When the name is unset or still equals the raw device id, the param's device
                    // name is adopted and copied into every param the device already holds.
                    if (device.Name == null || device.Name == param.Id.DeviceId)
                    {
                        device.Name = param.Info.Device.Name;
                        foreach (var p in device.Params.ToArray())
                        {
                            p.Info.Device.Name = device.Name;
                        }
                    }

                }
                catch (Exception ex)
                {
                    EventsLogger.Error(this, ex, "{71055887-8741-4F97-8482-C14603D59BC5}");
                }
            }
        }

        private void RemoveParams(IEnumerable<Param> parameters)
        {
            PanelThreadHelper.BeginInvoke(() =>
            {
                foreach (var param in parameters)
                {
                    if (param?.Owner?.Tag is InstrumentInfo instrumentInfo)
                    {
                        var device = this[instrumentInfo.PluginId, instrumentInfo.Index, param.Id.DeviceId, param.Id.DeviceNumber];
                        if (device != null)
                        {
                            device.RemoveParam(param.Id.ParamId);
                            // Setting the indexer to null removes the emptied device from both the
                            // list and the cache.
                            if (device.ParamsCount == 0)
                            {
                                this[instrumentInfo.PluginId, instrumentInfo.Index, param.Id.DeviceId, param.Id.DeviceNumber] = null;
                            }
                        }
                    }

                }
            });
        }

        private readonly Dictionary<string, ChromatographDevice> _cachedDevices = new Dictionary<string, ChromatographDevice>();

        /// <summary>
        /// The key is a plain concatenation of the four parts, e.g. plugin "A", index 1, device
        /// "GC", number 2 gives "A1GC2".
        /// </summary>
        public ChromatographDevice this[string pluginId, int pluginNumber, string deviceId, int deviceNumber]
        {
            get
            {
                return _cachedDevices.TryGetValue(pluginId + pluginNumber + deviceId + deviceNumber, out var value) ? value : null;
            }
            set
            {
                // An existing device under the key is removed from the list first; null then drops
                // the key, and any other value is cached and appended.
                if (_cachedDevices.TryGetValue(pluginId + pluginNumber + deviceId + deviceNumber, out var old))
                {
                    Remove(old);
                }
                if (value == null)
                {
                    _cachedDevices.Remove(pluginId + pluginNumber + deviceId + deviceNumber);
                    return;
                }
                _cachedDevices[pluginId + pluginNumber + deviceId + deviceNumber] = value;
                Add(value);
            }
        }
    }
}
