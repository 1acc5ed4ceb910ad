/*
 * Groups parameters into diagnostic channels by device, and starts or stops those channels when
 * bus events arrive. The constructor builds channels from the initial parameters. When the source
 * collection raises change notifications, channels follow additions and removals. "Start" and
 * "Stop" events carry a channel number. Each picks the channels whose start channel equals that
 * number, plus those with a negative start channel; a start channel of zero is never picked.
 * Dispose disposes every channel and detaches from the event bus.
 */
using Rennodex.GCEmulator.VirtualChromatograph.Helpers;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using System.Collections.Concurrent;
using System.Collections.Generic;

using System.Collections.Specialized;
using System.Linq;

namespace Rennodex.GCEmulator.VirtualChromatograph;

internal class DiagnosticEngine
{
    public DiagnosticEngine(IEnumerable<Param> @params)
    {
        _params = @params;
        if (_params is INotifyCollectionChanged notifyParams) notifyParams.CollectionChanged += ParamsCollectionChanged;

        CreateChannels(_params.ToArray());

        EventBus.OnEvent += OnEvent;
    }

    private readonly IEnumerable<Param> _params;
    /// <summary>
    /// Keyed by device id followed directly by device number, as built in GetChannelId.
    /// </summary>
    private readonly ConcurrentDictionary<string, DiagnosticChannel> _channels = [];


    private void OnEvent(EventBundle bundle)
    {
        switch (bundle.Name)
        {
            case "Start":
                // The payload is unboxed as int, so it must be a boxed int or the cast throws.
                Start((int)bundle.Value); break;
            case "Stop":
                Stop((int)bundle.Value); break;
            case "RunMethod":
                break;
        }
    }

    private void ParamsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Old items are handled before new ones, so a Replace first removes the outgoing parameter
        // and then adds its successor.
        if (e.OldItems != null)
        {
            var oldParams = e.OldItems.OfType<Param>().ToArray();
            //Удаление параметров из каналов и самих каналов
            RemoveChannels(oldParams);
        }
        if (e.NewItems != null)
        {
            var newParams = e.NewItems.OfType<Param>().ToArray();
            //Создание каналов при добавлении новых параметров
            CreateChannels(newParams);
        }
    }
    private void RemoveChannels(Param[] @params)
    {
        foreach (var param in @params)
        {
            if (param.Info.Device.Category == DeviceCategory.Detector)
            {
                if (!_channels.TryGetValue(GetChannelId(param), out var channel)) return;
                // A true result is the cue to dispose the channel and drop it from the map.
                if (channel.RemoveParam(param))
                {
                    channel.Dispose();
                    _channels.TryRemove(GetChannelId(param), out _);
                }
            }
        }
    }

    private string GetChannelId(Param param)
    {
        // For example, DeviceId "GC" with DeviceNumber 1 gives "GC1".
        return $"{param.Id.DeviceId}{param.Id.DeviceNumber}";
    }

    private void CreateChannels(Param[] @params)
    {
        foreach (var param in @params)
        {
            // A channel is created on the first parameter seen for its key.
            if (!_channels.TryGetValue(GetChannelId(param), out var channel)) _channels[GetChannelId(param)] = channel = new();
            channel.AddParam(param);
        }
    }

    private void Start(int channel)
    {
        // For an event value of 2, channels with start channel 2 or -1 start, while those with 0
        // or 3 do not.
        _channels.Where(ch => ch.Value.StartChannel != 0 && (ch.Value.StartChannel == channel || ch.Value.StartChannel < 0)).ProcessAll(ch => { ch.Value.Start(); });
    }

    private void Stop(int channel)
    {
        _channels.Where(ch => ch.Value.StartChannel != 0 && (ch.Value.StartChannel == channel || ch.Value.StartChannel < 0)).ProcessAll(ch => { ch.Value.Stop(); });
    }

    public void Dispose()
    {
        _channels.ProcessAll(ch => { ch.Value.Dispose(); });
        EventBus.OnEvent -= OnEvent;
    }
}
