/*
 * Represents a device with no channels whose Ip and Password are kept on its own connection
 * object; it releases nothing on Dispose and reports an empty channel array.
 */
using System;
using Rennodex.AnalogTransmitter.Connection;
using Rennodex.AnalogTransmitter.Helpers;
using Rennodex.AnalogTransmitter.NetCore.ProxyModel.Devices;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.AnalogTransmitter
{
    public class NPort5150 : DeviceBase
    {
        private readonly UncnownConnection _connection = new UncnownConnection();

        public NPort5150()
        {
            Type = MoxaType.NPort5150;
        }

        public override void Dispose() { }

        public override string Ip
        {
            get { return _connection.IpAddressAsString; }
            set
            {
                _connection.IpAddressAsString = value;
                RaisePropertyChanged(nameof(Ip));
            }
        }

        public override string Password
        {
            get { return _connection.Password; }
            set
            {
                _connection.Password = value;
                RaisePropertyChanged(nameof(Password));
            }
        }

        public override IConnection Connection
        {
            get { return _connection; }
        }

        public override DeviceBaseProxy ToProxy()
        {
            // The proxy records whether the connection is up at the moment of the call, alongside
            // the copied properties.
            return this.CopyTo(new NPort5150Proxy { DeviceType = "NPort5150Proxy", IsConnected = Connection.IsConnected });
        }

        public override DeviceBase FromProxy(DeviceBaseProxy proxy)
        {
            return proxy.CopyTo(this);
        }

        public override ChannelBase[] ChannelsBase
        {
            // A new empty array each time, so callers iterating channels simply see none.
            get { return new ChannelBase[] {}; }
        }
    }
}
