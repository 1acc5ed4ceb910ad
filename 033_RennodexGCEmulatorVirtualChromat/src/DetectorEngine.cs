/*
 * Keeps one signal channel per detector device and forwards Start and Stop events from the
 * EventBus to those channels. Params of the detector category are grouped by device id plus device
 * number, so all params of one detector share a channel. Channels are built from the initial
 * params and then kept in step with the param collection when it raises change notifications.
 * Disposing the engine disposes every channel and unsubscribes from the bus.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Rennodex.GCEmulator.VirtualChromatograph.Helpers;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.GCEmulator.VirtualChromatograph;

internal class DetectorEngine : IDisposable
{
    /// <summary>
    /// Keyed by GetChannelId, for example device id "D" with number 2 gives "D2".
    /// </summary>
    private ConcurrentDictionary<string, ISignalChannel> _channels = new();
    private readonly Func<Param, Device> _findDevice;
    private readonly IEnumerable<Param> _params;

    public DetectorEngine(IEnumerable<Param> @params, Func<Param, Device> findDevice)
    {
        _params = @params;
        _findDevice = findDevice;
        // Only an observable param collection gets change tracking; any other collection is fixed
        // after construction.
        if (_params is INotifyCollectionChanged notifyCollection)
            notifyCollection.CollectionChanged += ParamsCollectionChanged;
        CreateChannels(@params.ToArray());
        EventBus.OnEvent += OnEvent;
    }

    private void OnEvent(EventBundle bundle)
    {
        switch (bundle.Name)
        {
            case "Start":
                // The event value is unboxed as an int start channel number.
                Start((int)bundle.Value);
                break;
            case "Stop":
                Stop((int)bundle.Value);
                break;
            // Accepted but ignored.
            case "RunMethod":
                break;
        }
    }

    private void ParamsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Old items are handled before new ones, so on a replace the old param leaves its channel
        // before the new one joins.
        if (e.OldItems != null)
        {
            var oldParams = e.OldItems.OfType<Param>().ToArray();
            RemoveChannels(oldParams);
        }

        if (e.NewItems != null)
        {
            var newParams = e.NewItems.OfType<Param>().ToArray();
            CreateChannels(newParams);
        }
    }

    private void RemoveChannels(Param[] @params)
    {
        foreach (var param in @params)
            if (param.Info.Device.Category is DeviceCategory.Detector)
            {
                if (!_channels.TryGetValue(GetChannelId(param), out var channel))
                    return;
                // When RemoveParam reports true, the channel is disposed and dropped, and the
                // device's next param builds a fresh channel.
                if (channel.RemoveParam(param))
                {
                    channel.Dispose();
                    _channels.TryRemove(GetChannelId(param), out _);
                }
            }
    }

    private string GetChannelId(Param param)
    {
        return $"{param.Id.DeviceId}{param.Id.DeviceNumber}";
    }

    private void CreateChannels(Param[] @params)
    {
        foreach (var param in @params)
            if (param.Info.Device.Category is DeviceCategory.Detector)
            {
                if (!_channels.TryGetValue(GetChannelId(param), out var channel))
                    _channels[GetChannelId(param)] = channel = CreateChannel(param);
                channel.AddParam(param);
            }
    }

    private ISignalChannel CreateChannel(Param param)
    {
        return param.Id.DeviceId == "OKFHPLCPhotoDiodeArrayDetector"
            ? new DadSignalChannel(_findDevice)
            : new SignalChannel(_findDevice);
    }

    private void Start(int channel)
    {
        // A StartChannel of 0 never reacts, a negative one reacts to any channel, and a positive
        // one reacts only to its own number: StartChannel 2 starts on Start(2), while -1 starts on
        // both Start(1) and Start(2).
        _channels.Where(ch => ch.Value.StartChannel != 0 && (ch.Value.StartChannel == channel || ch.Value.StartChannel < 0)).ProcessAll(ch => ch.Value.Start(channel));
    }

    private void Stop(int channel)
    {
        _channels.Where(ch => ch.Value.StartChannel != 0 && (ch.Value.StartChannel == channel || ch.Value.StartChannel < 0)).ProcessAll(ch => ch.Value.Stop(channel));
    }

    public void Dispose()
    {
        _channels.ProcessAll(ch => ch.Value.Dispose());
        EventBus.OnEvent -= OnEvent;
    }
}
