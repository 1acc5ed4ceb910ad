/*
 * Groups detector parameters into SignalChannel instances, one per device id and number, and
 * starts or stops them on "Start" and "Stop" events from EventBus. If the parameter sequence also
 * raises collection-change notifications, channels are created and torn down as parameters come
 * and go. A channel is disposed once its last tracked parameter is removed. Dispose disposes every
 * channel and detaches the engine from EventBus.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using Rennodex.Converter;
using Rennodex.GCEmulator.VirtualChromatograph.Helpers;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Timer = System.Threading.Timer;

namespace Rennodex.GCEmulator.VirtualChromatograph
{
    internal class DetectorEngine:IDisposable
    {
        private readonly IEnumerable<Param> _params;
        /// <summary>
        /// Keyed by GetChannelId, so every parameter of one detector device lands in the same
        /// channel.
        /// </summary>
        private ConcurrentDictionary<string, SignalChannel> _channels = new ConcurrentDictionary<string, SignalChannel>();

        public DetectorEngine(IEnumerable<Param> @params)
        {
            _params = @params;
            var notifyCollection = _params as INotifyCollectionChanged;
            if (notifyCollection != null)
                notifyCollection.CollectionChanged += ParamsCollectionChanged;
            // Parameters present at construction are added here. Later ones arrive through
            // ParamsCollectionChanged.
            CreateChannels(@params.ToArray());
            EventBus.OnEvent += OnEvent;
        }

        private void OnEvent(EventBundle bundle)
        {
            // The event value is cast to the channel number. "RunMethod" is accepted but does
            // nothing here.
            switch (bundle.Name)
            {
                case "Start":
                    Start((int)bundle.Value);
                    break;
                case "Stop":
                    Stop((int)bundle.Value);
                    break;
                case "RunMethod":
                    break;
            }
        }

        private void ParamsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removals run before additions, so a notification carrying both detaches the old
            // parameter before the new one is attached.
            if (e.OldItems != null)
            {
                var removed = e.OldItems.OfType<Param>().ToArray();
                RemoveChannels(removed);
            }
            if(e.NewItems!= null)
            { 
            var created = e.NewItems.OfType<Param>().ToArray();
            CreateChannels(created); }
        }

        private void RemoveChannels(Param[] @params)
        {
            foreach (var param in @params)
            {
                if (param.Info.Device.Category != DeviceCategory.Detector)
                    continue;

                SignalChannel channel;
                if (!_channels.TryGetValue(GetChannelId(param), out channel))
                    return;

                // RemoveParam reports true only when the channel holds none of its tracked
                // parameters, and only then is the channel disposed and dropped.
                if (channel.RemoveParam(param))
                {
                    channel.Dispose();
                    SignalChannel toBeRemoved;
                    _channels.TryRemove(GetChannelId(param), out toBeRemoved);
                }
            }
        }

        private string GetChannelId(Param param)
        {
            // Device id and number are concatenated with no separator, e.g. "FID" and 1 give
            // "FID1".
            return $"{param.Id.DeviceId}{param.Id.DeviceNumber}";
        }

        private void CreateChannels(Param[] @params)
        {
            
            foreach (var param in @params)
            {
                if (param.Info.Device.Category != DeviceCategory.Detector)
                    continue;

                // The first detector parameter of a device creates its channel, and later ones
                // join it.
                if (!_channels.TryGetValue(GetChannelId(param), out SignalChannel channel))
                    _channels[GetChannelId(param)] = channel = new SignalChannel();

                channel.AddParam(param);
            }
        }

        private void Start(int channel)
        {
            // A StartChannel of 0 keeps the channel out of every Start. A negative value,
            // including the -1 reported when no "Channel" parameter is attached, makes it respond
            // to any channel number. Example: for channels with StartChannel 2, -1 and 0, Start(2)
            // starts the first two.
            _channels.Where(ch=>ch.Value.StartChannel!=0 && (ch.Value.StartChannel == channel || ch.Value.StartChannel<0)).ProcessAll(ch => ch.Value.Start());
        }

        private void Stop(int channel)
        {
            // Uses the same selection rule as Start, so a channel is stopped by exactly the
            // numbers that start it.
            _channels.Where(ch => ch.Value.StartChannel != 0 && (ch.Value.StartChannel == channel || ch.Value.StartChannel < 0)).ProcessAll(ch => ch.Value.Stop());
        }

        public void Dispose()
        {
            _channels.ProcessAll(ch => ch.Value.Dispose());
            EventBus.OnEvent -= OnEvent;
        }
    }
}
