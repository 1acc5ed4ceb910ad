/*
 * Wraps one E1241 analog device and its list of output channels. It polls every channel on a
 * timer, shares the device's single E1241 connection object with each channel, and converts to and
 * from proxy objects for transfer. When a channel is added to the collection, the
 * CollectionChanged handler gives it a back reference to the device, the device id and the
 * connection. That handler is what wires up channels created by Create. Dispose stops polling
 * before closing the connection and releasing channel data providers.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using Rennodex.AnalogTransmitter.Connection;
using Rennodex.AnalogTransmitter.Helpers;
using Rennodex.AnalogTransmitter.NetCore.ProxyModel.Channels;
using Rennodex.AnalogTransmitter.NetCore.ProxyModel.Devices;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.AnalogTransmitter
{
    [Serializable]
    public class AnalogDevice: DeviceBase
    {
        /// <summary>
        /// Written into DeviceId of every channel added to Channels.
        /// </summary>
        public const string DevId = "E1241";
        private E1241 _e1241;
        private readonly ObservableCollection<OutputChannel> _channels = new ObservableCollection<OutputChannel>();
        private readonly Timer _timer;

        /// <summary>
        /// Private, so Create is the public way to build a device. The handler is attached before
        /// any channel is added, so channels added later are wired up.
        /// </summary>
        private AnalogDevice()
        {
            Type = MoxaType.E1241;
            _channels.CollectionChanged += ChannelsCollectionChanged;
            _timer = PanelThreadHelper.CreateTimer(UpdateStatus);
            // The first status poll runs after 5000 ms, and polls then repeat every 2000 ms.
            _timer.Change(5000, 2000);
            _e1241 = new E1241();
        }

        /// <summary>
        /// Asks each channel to refresh its state from the hardware, in collection order.
        /// </summary>
        private void UpdateStatus()
        {
            foreach (var channel in _channels)
            {
                channel.Refresh();
            }
        }

        public override string Ip
        {
            get
            {
                if (E1241 == null) { return null; }
                return E1241.Ip.ToString();
            }
            // After the connection's address changes, the same E1241 instance is handed to each
            // channel again, so every channel talks through the device's connection object.
            set
            {
                E1241.IpAddressAsString = value;
                foreach (var outputChannel in Channels)
                {
                    outputChannel.E1241 = E1241;
                }
            }
        }

        public override string Password
        {
            get
            {
                return E1241 != null ? E1241.Password : null;
            }
            set
            {
                E1241.Password = value;
            }
        }

        private void ChannelsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only added items are handled. A removed channel keeps its AnalogDevice, DeviceId and
            // E1241 values.
            if (e.NewItems != null && e.NewItems.Count > 0)
            {
                foreach (var item in e.NewItems.OfType<OutputChannel>())
                {
                    item.AnalogDevice = this;
                    item.DeviceId = DevId;
                    item.E1241 = E1241;
                   
                }
            }

        }

        /// <summary>
        /// Adds channels numbered 0 to channelsNumber-1, for example 0, 1, 2 for channelsNumber 3.
        /// Zero or a negative count gives a device with no channels. Each added channel is wired up
        /// by ChannelsCollectionChanged.
        /// </summary>
        public static AnalogDevice Create(int channelsNumber)
        {
            var device = new AnalogDevice();
            for (int i = 0; i < channelsNumber; i++)
            {
                device.Channels.Add(new OutputChannel()
                {
                    Number = i
                });
            }

            return device;
        }

        public ObservableCollection<OutputChannel> Channels => _channels;

        /// <summary>
        /// Reads or writes each channel's Value as an unsigned 16-bit value, one per channel, in
        /// collection order. The data is therefore only valid for a device with the same channel
        /// count and order.
        /// </summary>
        public void Serialize(StreamWrapper stream)
        {
            foreach (var outputChannel in this.Channels)
            {
                // The getter and setter lambdas capture this per-iteration local, so the stream
                // can read or assign the right channel.
                var oc = outputChannel;
                stream.AsUInt16(() => oc.Value, (value) => { oc.Value = value; });
            }
        }

        public override IConnection Connection => _e1241;

        /// <summary>
        /// Channel proxies that are not OutputChannelProxy are dropped by OfType. CopyTo then fills
        /// in the remaining device properties.
        /// </summary>
        public override DeviceBaseProxy ToProxy()
        {
            var target = new AnalogDeviceProxy()
            {
                DeviceType = "AnalogDeviceProxy",
                IsConnected = Connection.IsConnected,
                Channels = Channels.Select((ch) => ch.ToProxy()).OfType<OutputChannelProxy>().ToArray(),
            };
            return this.CopyTo(target);
        }

        /// <summary>
        /// A proxy of any other type is ignored and the device comes back unchanged. Proxy channels
        /// are matched to existing channels by Id, and unmatched proxy channels are skipped. The
        /// device's own properties are copied from the proxy last.
        /// </summary>
        public override DeviceBase FromProxy(DeviceBaseProxy proxy)
        {
            var analogProxy = proxy as AnalogDeviceProxy;
            if (analogProxy == null) return this;
            foreach (var outputChannelProxy in analogProxy.Channels)
            {
                var outputChannel = Channels.FirstOrDefault(ch => ch.Id == outputChannelProxy.Id);
                if (outputChannel != null)
                {
                    outputChannel.FromProxy(outputChannelProxy);
                }
            }
            return proxy.CopyTo(this);
        }

        [System.Xml.Serialization.XmlIgnore]
        public E1241 E1241 => _e1241;

        /// <summary>
        /// The timer is disposed first so that no Refresh runs against a closed connection. Channel
        /// providers are released after the connection is closed.
        /// </summary>
        public override void Dispose()
        {
            if (_timer != null)
            {
                _timer.Dispose();
            }

            if (_e1241 != null)
            {
                _e1241.Close();
            }

            ReleaseProviders();
        }

        public override ChannelBase[] ChannelsBase => Channels.ToArray();
    }
}
