/*
 * Keeps one DiagnosticChannel per device instance, keyed by device id plus device number, and
 * gives it every Param of that device taken from a shared param sequence. Channels are built from
 * the initial snapshot and, when the sequence raises collection notifications, follow later
 * additions and removals. Start and Stop events from the event bus go to each channel whose
 * StartChannel matches the event's channel number. Dispose disposes the channels and detaches from
 * the bus.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.GCEmulator.VirtualChromatograph
{
    internal class DiagnosticEngine
    {
        private readonly IEnumerable<Param> _params;
        private readonly ConcurrentDictionary<string, DiagnosticChannel> _channels = new ConcurrentDictionary<string, DiagnosticChannel>();

        public DiagnosticEngine(IEnumerable<Param> @params)
        {
            _params = @params;

            // Only a sequence that implements INotifyCollectionChanged is followed after
            // construction; any other keeps just the channels built here.
            var notify = _params as INotifyCollectionChanged;

            if (notify != null)
            {
                notify.CollectionChanged += ParamsCollectionChanged;
            }

            CreateChannels(@params.ToArray());

            Helpers.EventBus.OnEvent += OnEvent;
        }

        private void OnEvent(Helpers.EventBundle bundle)
        {
            switch (bundle.Name)
            {
                case "Start":
                    // Value is unboxed, so the raised event must carry a boxed int channel number.
                    Start((int)bundle.Value);
                    break;
                case "Stop":
                    Stop((int)bundle.Value);
                    break;
            }
        }

        private void ParamsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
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
            {
                if (param.Info.Device.Category != DeviceCategory.Detector)
                {
                    continue;
                }

                DiagnosticChannel channel;

                if (!_channels.TryGetValue(GetChannelId(param), out channel))
                {
                    return;
                }

                // When RemoveParam returns true, the channel is disposed and its key removed, so a
                // later param for the same device builds a fresh channel.
                if (channel.RemoveParam(param))
                {
                    channel.Dispose();

                    DiagnosticChannel item;

                    _channels.TryRemove(GetChannelId(param), out item);
                }
            }
        }

        private string GetChannelId(Param param)
        {
            // Id and number are joined with no separator, e.g. device id "X" and number 2 give the
            // key "X2".
            return $"{param.Id.DeviceId}{param.Id.DeviceNumber}";
        }

        private void CreateChannels(Param[] @params)
        {
            foreach (var param in @params)
            {
                DiagnosticChannel channel;

                // The first param of a device creates its channel; later params join that existing
                // channel.
                if (!_channels.TryGetValue(GetChannelId(param), out channel))
                {
                    _channels[GetChannelId(param)] = channel = new DiagnosticChannel();
                }

                channel.AddParam(param);
            }
        }

        private void Start(int channel)
        {
            // A StartChannel of 0 matches no event, a negative one matches every channel, and a
            // positive one matches only its own number: with StartChannel 2, Start(2) starts the
            // channel and Start(1) does not.
            _channels.Where(ch => ch.Value.StartChannel != 0 && (ch.Value.StartChannel == channel || ch.Value.StartChannel < 0)).ProcessAll(ch =>
            {
                ch.Value.Start();
            });
        }

        private void Stop(int channel)
        {
            _channels.Where(ch => ch.Value.StartChannel != 0 && (ch.Value.StartChannel == channel || ch.Value.StartChannel < 0)).ProcessAll(ch =>
            {
                ch.Value.Stop();
            });
        }

        public void Dispose()
        {
            _channels.ProcessAll(ch =>
            {
                ch.Value.Dispose();
            });

            // Unsubscribing keeps bus events from reaching channels that were just disposed.
            Helpers.EventBus.OnEvent -= OnEvent;
        }
    }
}
