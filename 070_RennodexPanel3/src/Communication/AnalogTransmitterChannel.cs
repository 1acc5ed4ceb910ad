/*
 * Pushes analog transmitter device, channel and global-error-bus state to SignalR clients and
 * serves the requests those clients make about devices, channels, plugins and chromatogram or
 * instrument data. Change events mark devices and channels in two static dictionaries, and Update
 * later broadcasts what was marked and then removes it. Global error buses are pushed only after a
 * client has asked for them through GetGlobalErrorBus, and again only when their serialized
 * snapshot changes. All broadcasting goes through the static HC<AnalogTransmitterChannel>.Context,
 * which the hub constructor stores, so static code can reach clients outside any hub call.
 */
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text.Json;
using Rennodex.AnalogTransmitter;
using Rennodex.AnalogTransmitter.Connection;
using Rennodex.AnalogTransmitter.Helpers;
using Rennodex.AnalogTransmitter.NetCore.ProxyModel;
using Rennodex.AnalogTransmitter.NetCore.ProxyModel.Channels;
using Rennodex.AnalogTransmitter.NetCore.ProxyModel.Devices;
using Rennodex.AnalogTransmitter.DigitalInputPlugins;
using Rennodex.AnalogTransmitter.DataProvider;
using Rennodex.Converter.Logger;
using Rennodex.GlobalError.Storage;
using Rennodex.ModBusServer.Model.Proxy;
using Rennodex.Panel3.Helpers;
using Rennodex.Panel3.Model;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using System;
using System.Collections.Generic;
using System.Threading;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Diagnostics;
using Rennodex.Panel.Instrument.Aggregator;
using Analytic4.Model;

namespace Rennodex.Panel3.Communication
{
    /// <summary>
    /// Hub methods act on the live device collection read through Transmitter, while the static
    /// members hold shared state across all hub instances and connections.
    /// </summary>
    public class AnalogTransmitterChannel : Hub
    {
        #region Private Fields
        /// <summary>
        /// Devices waiting to be broadcast; the dictionary is used as a concurrent set, so the bool
        /// value carries no meaning and marking a device twice leaves one entry.
        /// </summary>
        private static readonly ConcurrentDictionary<DeviceBase, bool> UpdatedDevices =
            new ConcurrentDictionary<DeviceBase, bool>();

        /// <summary>
        /// Channels waiting to be broadcast, kept as a concurrent set like UpdatedDevices.
        /// </summary>
        private static readonly ConcurrentDictionary<ChannelBase, bool> UpdatedChannels =
            new ConcurrentDictionary<ChannelBase, bool>();

        /// <summary>
        /// Its callback runs Update on a thread-pool thread; it is created with infinite due time
        /// and period, so it fires only after Change gives it a schedule.
        /// </summary>
        private static readonly Timer UpdateTimer = new Timer(state => Update(), null, Timeout.Infinite, Timeout.Infinite);
        /// <summary>
        /// Maps a global error bus channel number to the JSON of the last payload sent or handed
        /// out for it, which SendGlobalErrorBuses compares against to skip unchanged buses.
        /// </summary>
        private static readonly ConcurrentDictionary<int, string> WatchedBuses = new ConcurrentDictionary<int, string>();
        #endregion

        #region Public Static Methods
        public static void Init()
        {
        }
        #endregion
        #region Static Private Members

        /// <summary>
        /// Flushes pending changes in three steps: devices, then channels, then watched global
        /// error buses; if no hub context has been stored yet, the sends are skipped but the
        /// pending entries are still removed.
        /// </summary>
        private static void Update()
        {
            // Snapshotting the keys first means entries added while the message is sent are not in
            // this batch and are not removed below, so they go out on a later run.
            var devices = UpdatedDevices.Keys.ToArray();
            if (devices.Length > 0)
            {
                var context = HC<AnalogTransmitterChannel>.Context;
                context?.Clients.All.SendAsync("UpdateDevices", devices
                    .Select(d => d.ToProxy())
                    .ToArray());
                // Only the devices just sent are removed, not the whole dictionary.
                devices.ProcessAll(d => UpdatedDevices.TryRemove(d, out _));
            }

            var channels = UpdatedChannels.Keys.ToArray();
            if (channels.Length > 0)
            {
                var context = HC<AnalogTransmitterChannel>.Context;
                context?.Clients.All.SendAsync("UpdateChannels", channels
                    .Select(ch => ch.ToProxy())
                    .ToArray());
                channels.ProcessAll(ch => UpdatedChannels.TryRemove(ch, out _));
            }

            SendGlobalErrorBuses();
        }

        /// <summary>
        /// Each watched bus is handled in its own try block, so an exception for one channel is
        /// logged and the remaining channels are still checked.
        /// </summary>
        private static void SendGlobalErrorBuses()
        {
            foreach (var channel in WatchedBuses.Keys.ToArray())
            {
                try
                {
                    var payload = GetGlobalErrorBusProxy(channel);
                    var json = JsonSerializer.Serialize(payload);
                    // Comparing serialized JSON is the change test: if, say, one bit's IsActive
                    // flips from false to true, the JSON differs and the bus is sent; if nothing
                    // changed, nothing is sent.
                    if (WatchedBuses.TryGetValue(channel, out var previousJson) &&
                        previousJson == json)
                        continue;

                    // The new snapshot is stored before the send, so the same state is not sent
                    // again on the next run.
                    WatchedBuses[channel] = json;

                    var context = HC<AnalogTransmitterChannel>.Context;
                    context?.Clients.All.SendAsync("GlobalErrorBus", payload);
                }
                catch (Exception exception)
                {
                    EventsLogger.Error(
                        nameof(AnalogTransmitterChannel),
                        exception,
                        "{4B1E7C2A-9D35-4F80-B6A1-3C5E8D2F7A94}"
                    );
                }
            }
        }

        /// <summary>
        /// Builds one bus snapshot from three sources: panel diagnostic params and analytic params
        /// (only when the panel's global error uses this channel), then digital transmitter inputs
        /// bound to this channel. The Panel, Analytic and AnalogTransmitter fields come from the
        /// stored bus and default to 0 when no bus exists for the channel.
        /// </summary>
        private static GlobalErrorBusProxy GetGlobalErrorBusProxy(int channel)
        {
            var bus = GlobalErrorsBuses.Instance.Get(channel);
            var bits = new List<GlobalErrorBitProxy>();

            var panelManager = GlobalErrorManager.Instance;
            var panelGlobalError = panelManager?.GlobalError;
            // Panel and analytic bits are listed only for the bus the panel's global error is
            // configured on; for any other channel this list contributes nothing.
            if (panelGlobalError != null && panelGlobalError.Channel == channel)
            {
                foreach (var diagnosticParam in panelGlobalError.DiagnosticParams.ToArray())
                {
                    AddBits(bits,
                        GlobalErrorOwner.Panel,
                        (uint)diagnosticParam.Bit,
                        diagnosticParam.Id,
                        diagnosticParam.Name,
                        (diagnosticParam as ChromatographParam)?.ParameterId,
                        0,
                        diagnosticParam.IsActive);
                }

                // A missing analytic global error or a missing Params collection yields an empty
                // array, so the loop just does not run.
                var analyticParams = panelManager.AnalyticGlobalError?.Params?.ToArray() ?? [];
                foreach (var analyticParam in analyticParams)
                {
                    AddBits(bits,
                        GlobalErrorOwner.Analytic,
                        (uint)analyticParam.Bit,
                        analyticParam.Id,
                        analyticParam.Name,
                        AnalyticDetail(analyticParam),
                        0,
                        analyticParam.IsActive);
                }
            }

            // Transmitter bits come from every device's digital channels, whatever the panel
            // configuration is, and are always added with IsActive true and the input's number as
            // ChannelNumber.
            var devices = Transmitter.Devices.ToArray();
            foreach (var device in devices)
            {
                foreach (var input in device.ChannelsBase.OfType<DigitalDeviceChannel>())
                {
                    // Only inputs using the global error digital-input plugin can feed a bus.
                    if (input.DigitalInputPluginId != "GlobalErrorPlugin")
                        continue;

                    // The bus channel and bit mask are read from the channel's proxy, so inputs
                    // whose proxy is not a DigitalDeviceChannelProxy are skipped.
                    if (input.ToProxy() is not DigitalDeviceChannelProxy proxy) 
                        continue;
                    if (proxy.GlobalErrorChannel != channel) 
                        continue;
                    AddBits(bits,
                        GlobalErrorOwner.AnalogTransmitter,
                        (uint)proxy.GlobalErrorBit,
                        null,
                        device.Name,
                        input.DiComment,
                        input.Number,
                        true);
                }
            }
            // Bits keeps insertion order: panel entries, then analytic entries, then transmitter
            // entries.
            return new GlobalErrorBusProxy
            {
                Channel = channel,
                Panel = bus?.Panel ?? 0,
                Analytic = bus?.Analytic ?? 0,
                AnalogTransmitter = bus?.AnalogTransmitter ?? 0,
                Bits = bits.ToArray(),
            };
        }

        /// <summary>
        /// Expands a bit mask into one entry per set bit, all sharing the same owner, id, name,
        /// detail and state. Example: mask 5 (binary 101) adds entries for bits 0 and 2, mask 0
        /// adds none, and an int bit value of -1 cast to uint sets all 32 bits and adds 32 entries.
        /// </summary>
        private static void AddBits(List<GlobalErrorBitProxy> bits, GlobalErrorOwner owner, uint mask, string id,
            string name, string detail, int channelNumber, bool isActive)
        {
            for (var bit = 0; bit < 32; bit++)
            {
                // Tests bit positions 0 through 31 in turn, so entries come out in ascending bit
                // order.
                if ((mask & (1U << bit)) == 0)
                    continue;

                bits.Add(new GlobalErrorBitProxy
                {
                    Owner = owner,
                    Bit = bit,
                    Id = id,
                    Name = name,
                    Detail = string.IsNullOrWhiteSpace(detail) ? null : detail,
                    ChannelNumber = channelNumber,
                    IsActive = isActive,
                });
            }
        }

        /// <summary>
        /// Chooses the detail text by the concrete analytic param type; a report param prefers
        /// ValueName and falls back to ValuePath when the name is null or empty, and unknown types
        /// give null.
        /// </summary>
        private static string AnalyticDetail(AnalyticDiagnosticParam param)
        {
            return param switch
            {
                AnalyticComponentParam component => component.ComponentName,
                AnalyticPropertyParam property => property.ValuePath,
                AnalyticReportParam report => string.IsNullOrEmpty(report.ValueName)
                    ? report.ValuePath
                    : report.ValueName,
                AnalyticChannelParam channel => channel.ChannelId,
                _ => null,
            };
        }

        /// <summary>
        /// Client entry point that returns the current bus snapshot and, when the bus exists,
        /// starts watching it with this snapshot as the baseline, so later broadcasts carry only
        /// changes after this call.
        /// </summary>
        public GlobalErrorBusProxy GetGlobalErrorBus(int channel)
        {
            var bus = GetGlobalErrorBusProxy(channel);
            // A channel with no stored bus is still answered, but it is not watched and so gets no
            // later pushes.
            if (GlobalErrorsBuses.Instance.Get(channel) != null)
                WatchedBuses[channel] = JsonSerializer.Serialize(bus);

            return bus;
        }

        /// <summary>
        /// Event handler that accepts a channel, a device, a connection or the device collection as
        /// sender. Channels and devices are marked for the next Update; a connection marks the
        /// first device using it, if any.
        /// </summary>
        private static void TransmitterChanged(object sender, EventArgs e)
        {
            if (sender is ChannelBase channel)
                UpdatedChannels[channel] = true;
            else if (sender is DeviceBase device)
                UpdatedDevices[device] = true;
            else if (sender is IConnection connection)
            {
                var foundDevice = Transmitter.Devices.FirstOrDefault(d => d.Connection == connection);
                if (foundDevice != null)
                    UpdatedDevices[foundDevice] = true;
            }

            // Collection events are handled only when they come from the transmitter's own device
            // list; anything else stops here.
            if (sender != Transmitter.Devices)
                return;

            if (e is NotifyCollectionChangedEventArgs collectionChanged)
            {
                var action = collectionChanged.Action;
                // A Move leaves the set of devices unchanged, so it sends nothing; MoveDevice
                // broadcasts the new order itself. Add, Remove and Replace fall through to the two
                // blocks below.
                if (action is NotifyCollectionChangedAction.Move)
                    return;
                {
                    // Removed devices come from OldItems, which is null for an Add, so nothing is
                    // sent in that case.
                    var devicesToRemove = collectionChanged.OldItems?.OfType<DeviceBase>().ToArray();
                    if (devicesToRemove != null)
                        foreach (var deviceToRemove in devicesToRemove)
                        {
                            var context = HC<AnalogTransmitterChannel>.Context;
                            context?.Clients.All.SendAsync("RemoveDevices", devicesToRemove
                                .Select(i => i.ToProxy())
                                .ToArray());
                        }
                }
                {
                    // Added devices come from NewItems; a Replace fills both lists, so clients get
                    // a RemoveDevices message followed by an AddDevices message.
                    var devicesToAdd = collectionChanged.NewItems?.OfType<DeviceBase>().ToArray();
                    if (devicesToAdd != null)
                    {
                        var context = HC<AnalogTransmitterChannel>.Context;
                        context?.Clients.All.SendAsync("AddDevices", devicesToAdd
                            .Select(i => i.ToProxy())
                            .ToArray());
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// The injected hub context is kept in the static holder so the static flush and event code
        /// can broadcast; until a hub instance is built, those sends are skipped.
        /// </summary>
        public AnalogTransmitterChannel(IHubContext<AnalogTransmitterChannel> hubContext,
            IHttpContextAccessor httpContextAccessor)
        {
            HC<AnalogTransmitterChannel>.Context = hubContext;
        }

        public DeviceBaseProxy[] GetDevices() =>
            Transmitter.Devices.Select(d => d.ToProxy()).ToArray();

        /// <summary>
        /// Matches by Id; an unknown Id gives null, otherwise the proxy is applied and the device's
        /// resulting state is returned as a new proxy.
        /// </summary>
        public DeviceBaseProxy SetDevice(DeviceBaseProxy device)
        {
            var foundDevice = Transmitter.Devices.FirstOrDefault(d => d.Id == device.Id);
            return foundDevice?.FromProxy(device).ToProxy();
        }

        public ChannelBaseProxy TestChannel(ChannelBaseProxy channel)
        {
            return (Transmitter.Devices[1] as DigitalDevice).Channels[0].ToProxy();
        }

        /// <summary>
        /// The matching code is repeated for each device kind because each exposes its own typed
        /// Channels list; an unknown device Id, a missing channel or any other device kind gives
        /// null.
        /// </summary>
        public ChannelBaseProxy SetChannel(ChannelBaseProxy channel, string deviceId)

        {
            var device = Transmitter.Devices.FirstOrDefault(d => d.Id == deviceId);
            switch (device)
            {
                case null:
                    return null;
                case AnalogDevice analogDevice:
                    {
                        var foundChannel = analogDevice.Channels.FirstOrDefault(ch => ch.Id == channel.Id);
                        if (foundChannel == null)
                            return null;
                        foundChannel.FromProxy(channel);
                        return foundChannel.ToProxy();
                    }
                case DigitalDevice digitalDevice:
                    {
                        var foundChannel = digitalDevice.Channels.FirstOrDefault(ch => ch.Id == channel.Id);
                        if (foundChannel == null)
                            return null;
                        foundChannel.FromProxy(channel);
                        return foundChannel.ToProxy();
                    }
                case HybridDevice hybridDevice:
                    {
                        var foundChannel = hybridDevice.Channels.FirstOrDefault(ch => ch.Id == channel.Id);
                        if (foundChannel == null)
                            return null;
                        foundChannel.FromProxy(channel);
                        return foundChannel.ToProxy();
                    }
            }

            return null;
        }

        /// <summary>
        /// Returns false when no device has that Id; otherwise the device is taken out of the list
        /// before being disposed.
        /// </summary>
        public bool DeleteDevice(string deviceId)
        {
            var device = Transmitter.Devices.FirstOrDefault(d => d.Id == deviceId);
            if (device == null)
                return false;

            Transmitter.Devices.Remove(device);
            device.Dispose();
            return true;
        }

        /// <summary>
        /// Always returns the device Id order as it stands after the call, so a client can resync
        /// even when nothing was moved.
        /// </summary>
        public string[] MoveDevice(string deviceId, int index)
        {
            var device = Transmitter.Devices.FirstOrDefault(d => d.Id == deviceId);
            if (device == null)
                return DevicesOrder();

            var currentIndex = Transmitter.Devices.IndexOf(device);
            // Rejects an unknown device, a target outside 0 to Count-1, or a move to the same
            // place. Example: with 3 devices, index 3 is rejected and index 2 moves the device to
            // the end.
            if (currentIndex < 0 || index < 0 || index >= Transmitter.Devices.Count || currentIndex == index)
                return DevicesOrder();

            // The new order is saved and then broadcast as a list of device Ids to every client.
            Transmitter.Devices.Move(currentIndex, index);
            AnalogTransmitterManager.Instance.SaveSettings();

            var order = DevicesOrder();
            var context = HC<AnalogTransmitterChannel>.Context;
            context?.Clients.All.SendAsync("DevicesOrder", order);
            return order;
        }

        /// <summary>
        /// Device Ids in the current list order.
        /// </summary>
        private static string[] DevicesOrder() => Transmitter.Devices.Select(d => d.Id).ToArray();

        #region GetDeviceTypes

        public MoxaType[] GetDeviceTypes() => SupportedDeviceTypes;
        /// <summary>
        /// Read once when the class is first used, so every call returns this same array.
        /// </summary>
        private static readonly MoxaType[] SupportedDeviceTypes = DeviceTypesManager.Devices;

        #endregion

        #region AddDevice(MoxaType) : DeviceBaseProxy

        /// <summary>
        /// Creates an unconfigured entry: any-address IP, empty MAC and the type's name as its
        /// display name. Returns null when DeviceFinder cannot build a device for that type;
        /// otherwise the device is appended to the list.
        /// </summary>
        public DeviceBaseProxy AddDevice(MoxaType type)
        {
            var moxa = new Moxa
            {
                Type = type,
                Ip = IPAddress.Any,
                MacAddress = string.Empty,
                Name = type.ToString()
            };

            var deviceBase = DeviceFinder.CreateDevice(moxa);
            if (deviceBase == null)
                return null;

            Transmitter.Devices.Add(deviceBase);
            return deviceBase.ToProxy();
        }

        #endregion

        public PluginInfoProxy[] GetDigitalInputPlugins() =>
            DigitalInputPluginManager.Instance.Plugins
                .Select(p => new PluginInfoProxy { Id = p.Id, Name = p.Name })
                .ToArray();

        public PluginInfoProxy[] GetDataProviders() =>
            ProviderPluginManager.Instance.Plugins
                .Select(p => new PluginInfoProxy { Id = p.Id, Name = p.Name })
                .ToArray();

        public System.Threading.Tasks.Task<A4Project[]> GetProjects()
        {
            return ChromatogramSampleHelper.GetProjects();
        }

        public System.Threading.Tasks.Task<string> GetChromatogram(string project)
        {
            return System.Threading.Tasks.Task.FromResult(ChromatogramSampleHelper.GetChromatogramJson(project));
        }

        public System.Threading.Tasks.Task<ChromatogramPropertyProxy[]> GetChromatogramProperties(string project)
        {
            return System.Threading.Tasks.Task.FromResult(ChromatogramSampleHelper.GetChromatogramProperties(project));
        }

        public InstrumentInfo[] GetInstruments() => InstrumentParamsHelper.GetInstruments();

        public string[] GetInstrumentDevices(string instrumentId) => InstrumentParamsHelper.GetInstrumentDevices(instrumentId);

        public string[] GetInstrumentDeviceParams(string instrumentId, string deviceId, int deviceNumber)
            => InstrumentParamsHelper.GetInstrumentDeviceParams(instrumentId, deviceId, deviceNumber);

        public System.Threading.Tasks.Task<ReportPropertyProxy[]> GetReportProperties(string project)
        {
            return ReportSampleHelper.GetReportProperties(project);
        }

        public bool FindDevices()
        {
            DeviceFinder.FindDevices(Transmitter.Devices);
            return true;
        }

        public bool Save()
        {
            AnalogTransmitterManager.Instance.SaveSettings();
            return true;
        }

        #region Private Properties

        /// <summary>
        /// Read through the manager on every access, so code always sees the manager's current
        /// transmitter.
        /// </summary>
        private static AnalogTransmitter.AnalogTransmitter Transmitter =>
            AnalogTransmitterManager.Instance.AnalogTransmitter;

        #endregion
    }
}
