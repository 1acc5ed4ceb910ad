/*
 * Models a device that mixes digital and analog channels behind one E12 connection object, keeping
 * the channel list, the connection and two polling timers together. Channels added to the
 * observable list are bound to this device and, when the connection is up, given their provider's
 * current value; the same push repeats for every channel on each Connected event. One timer copies
 * digital input states into the digital channels every 100 ms, the other refreshes channels that
 * can refresh themselves every 2 s, and both do nothing while disconnected. Ip and Password are
 * stored on the connection object, and the proxy methods convert the device and its channels to
 * and from their transfer form.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Serialization;
using Rennodex.AnalogTransmitter.Connection;
using Rennodex.AnalogTransmitter.Helpers;
using Rennodex.AnalogTransmitter.NetCore.ProxyModel.Channels;
using Rennodex.AnalogTransmitter.NetCore.ProxyModel.Devices;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.AnalogTransmitter
{
    [Serializable]
    [XmlInclude(typeof(DigitalDeviceChannel))]
    [XmlInclude(typeof(AnalogDeviceChannel))]
    public class HybridDevice : DeviceBase, IE12Device
    {
        private readonly ObservableCollection<ChannelBase> _channels = new ObservableCollection<ChannelBase>();
        private readonly E12 _e12;
        private readonly System.Threading.Timer _inputTimer;
        private readonly System.Threading.Timer _statusTimer;

        private HybridDevice()
        {
            // Subscribed before the connection exists, which is why the change handler checks _e12
            // for null.
            _channels.CollectionChanged += ChannelsCollectionChanged;
            // The four delegates recount the channel list on every call, so the connection sees
            // the current digital and analog counts rather than those at construction time.
            _e12 = new E12(
                () => (byte)_channels.OfType<DigitalDeviceChannel>().Count(),
                () => (byte)_channels.OfType<DigitalDeviceChannel>().Count(),
                () => (byte)_channels.OfType<AnalogDeviceChannel>().Count(),
                () => (byte)_channels.OfType<AnalogDeviceChannel>().Count());
            _e12.Connected += Connected;
            _inputTimer = PanelThreadHelper.CreateTimer(UpdateInputStatus);
            // A due time of 0 fires the first poll at once, then every 100 ms; the status timer
            // below repeats every 2000 ms.
            _inputTimer.Change(0, 100);
            _statusTimer = PanelThreadHelper.CreateTimer(UpdateStatus);
            _statusTimer.Change(0, 2000);
        }

        private void Connected(object sender, EventArgs e)
        {
            // Iterates over a snapshot so a channel handler that changes the list cannot break the
            // loop.
            foreach (var channel in _channels.ToArray())
                ApplyProviderValue(channel);
        }

        private void ApplyProviderValue(ChannelBase channel)
        {
            try
            {
                var provider = channel.Provider;
                if (provider == null)
                    return;

                channel.SetLastValue(provider.GetDataItem());
            }
            catch (Exception ex)
            {
                // A failing provider is logged and swallowed so the remaining channels still get
                // their values.
                EventsLogger.Error(this, ex, "{4D8A2F6B-7C13-4E95-B2A0-1F5E9C3D7B48}");
            }
        }

        private void ChannelsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removals and resets carry no new items, so only additions are handled.
            if (e.NewItems == null)
                return;

            foreach (var channel in e.NewItems.OfType<DigitalDeviceChannel>())
            {
                channel.Device = this;
                channel.DeviceId = Id;
            }

            foreach (var channel in e.NewItems.OfType<AnalogDeviceChannel>())
            {
                channel.Device = this;
                channel.DeviceId = Id;
            }

            // Channels added while connected get their value now; the rest get it from the
            // Connected handler.
            if (_e12 != null && _e12.IsConnected)
                foreach (var channel in e.NewItems.OfType<ChannelBase>())
                    ApplyProviderValue(channel);
        }

        public static HybridDevice Create(MoxaType type, byte analogChannelsCount, byte digitalChannelsCount)
        {
            // Digital channels are added first, then analog, each group numbered from 0;
            // Create(type, 2, 4) yields digital 0 to 3 followed by analog 0 and 1, and each
            // addition is bound by the change handler.
            var device = new HybridDevice { Type = type };
            for (var i = 0; i < digitalChannelsCount; i++)
            {
                device._channels.Add(new DigitalDeviceChannel { Number = i });
            }

            for (var i = 0; i < analogChannelsCount; i++)
            {
                device._channels.Add(new AnalogDeviceChannel { Number = i });
            }

            return device;
        }

        private void UpdateStatus()
        {
            try
            {
                if (!_e12.IsConnected) return;
                foreach (var refreshableChannel in _channels.OfType<IRefreshableChannel>())
                {
                    refreshableChannel.Refresh();
                }
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, "{7E620557-6586-4A4F-BBA2-8D260DD5BEBB}");
            }
        }

        private void UpdateInputStatus()
        {
            try
            {
                if (!_e12.IsConnected) return;
                // Values are matched to digital channels by position in list order; a null result
                // leaves the channels as they were.
                var values = _e12.GetDigitalInputSatus();
                if (values == null) return;
                var digitalChannels = _channels.OfType<DigitalDeviceChannel>().ToArray();
                for (var i = 0; i < digitalChannels.Length; i++)
                    digitalChannels[i].DigInput = values[i];
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, "{AA63186F-FC01-409A-A0CF-0555885E7822}");
            }
        }

        public override void Dispose()
        {
            try
            {
                _e12.Close();
                _inputTimer.Dispose();
                _statusTimer.Dispose();
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, "{3C9AB7A5-CE26-4DB5-AFE7-CF43898A4385}");
            }
            // Runs even when closing the connection or disposing the timers threw.
            ReleaseProviders();
        }

        public override string Ip
        {
            get { return _e12.IpAddressAsString; }
            set
            {
                _e12.IpAddressAsString = value;
                RaisePropertyChanged(nameof(Ip));
            }
        }

        public override string Password
        {
            get { return _e12.Password; }
            set
            {
                _e12.Password = value;
                RaisePropertyChanged(nameof(Password));
            }
        }

        public override IConnection Connection
        {
            get { return _e12; }
        }

        public override DeviceBaseProxy ToProxy()
        {
            // DeviceType is the runtime class name; CopyTo then fills the shared properties and
            // returns the same proxy.
            var proxy = new HybridDeviceProxy { DeviceType = GetType().Name };
            proxy.Channels = Channels.Select(ch => ch.ToProxy()).ToArray();
            return this.CopyTo(proxy);
        }

        public override DeviceBase FromProxy(DeviceBaseProxy proxy)
        {
            var hybridDeviceProxy = proxy as HybridDeviceProxy;
            if (hybridDeviceProxy == null)
                return this;

            foreach (var channel in hybridDeviceProxy.Channels)
            {
                // Proxy channels are matched by Id; ones with no matching channel are skipped, and
                // channels are never added or removed here.
                var channelBase = Channels.FirstOrDefault(ch => ch.Id == channel.Id);
                if (channelBase == null)
                    continue;

                channelBase.FromProxy(channel);
            }
            return proxy.CopyTo(this);
        }

        public override ChannelBase[] ChannelsBase
        {
            // Returns a new array each call, so callers may hold it while the list changes.
            get { return Channels.ToArray(); }
        }

        E12 IE12Device.E12
        {
            get { return _e12; }
        }

        public ObservableCollection<ChannelBase> Channels
        {
            get { return _channels; }
        }
    }
}
