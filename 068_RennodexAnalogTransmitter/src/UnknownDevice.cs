/*
 * Models a device that has no working connection. UncnownConnection stores an IP and a password,
 * but it never connects: Open returns false, IsConnected is false, and Close does nothing.
 * UnknownDevice owns one such connection and forwards its Ip and Password to it, raising change
 * notifications. It reports no channels and converts to and from UnknownDeviceProxy by copying
 * members with CopyTo.
 */
using System.Xml.Serialization;
using Rennodex.AnalogTransmitter.Connection;
using Rennodex.AnalogTransmitter.Helpers;
using Rennodex.AnalogTransmitter.NetCore.ProxyModel.Devices;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.AnalogTransmitter
{
    /// <summary>
    /// IConnection members are implemented explicitly, so they can be reached only through the
    /// interface.
    /// </summary>
    [Serializable]
    public class UncnownConnection : NotifyPropertyChanged, IConnection
    {
        #region Runtime properties

        private System.Net.IPAddress _ip;

        /// <summary>
        /// IP адрес устройства в виде строки
        /// </summary>
        public string IpAddressAsString
        {
            get => Ip == null ? null : Ip.ToString();
            // Null or unparsable text sets Ip to null, e.g. "abc" gives null, so invalid text is
            // never kept.
            set
            {
                if ((value != null) && System.Net.IPAddress.TryParse(value, out var ip))
                    this.Ip = ip;
                else
                    this.Ip = null;
            }
        }

        /// <summary>
        /// Ip-адрес устройства
        /// </summary>
        [XmlIgnore]
        public System.Net.IPAddress Ip
        {
            get => _ip;
            // Goes through SetProperty from the NotifyPropertyChanged base.
            set => SetProperty(ref _ip, value);
        }

        /// <summary>
        /// Пароль для доступа к устройству
        /// </summary>
        public string Password { get; set; }
        #endregion

        #region IDevice

        [XmlIgnore]
        bool IConnection.IsConnected { get => false; }

        bool IConnection.Open()
        {
            return false;
        }

        /// <summary>
        /// Public marker that is true for this connection type.
        /// </summary>
        public bool IsUnknownConnection { get => true; }

        void IConnection.Close()
        {
            
        }
        public event EventHandler Connected;

        #endregion
    }

    public class UnknownDevice : DeviceBase
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public UnknownDevice()
        {
            // Marks the device type as Unknown at construction.
            Type = MoxaType.Unknown;
        }

        #region Члены IDisposable
        /// <summary>
        /// Закрывает соединения устройства с ПК
        /// </summary>
        public override void Dispose()
        {
        }
        #endregion

        /// <summary>
        /// Created together with the device and exposed through Connection.
        /// </summary>
        private readonly UncnownConnection _connection = new();
        #region Члены ICOMDevice
        public override string Ip
        {
            get => _connection.IpAddressAsString;
            // The change notification is raised even when the text failed to parse and Ip became
            // null.
            set
            {
                _connection.IpAddressAsString = value;
                RaisePropertyChanged(nameof(Ip));
            }
        }
        public override string Password
        {
            get => _connection.Password;
            set
            {
                _connection.Password = value;
                RaisePropertyChanged(nameof(Password));
            }
        }
        public override IConnection Connection => _connection;

        /// <summary>
        /// Sets the discriminator text and the connection state, which is always false here, then
        /// lets CopyTo fill in the remaining members and returns its result.
        /// </summary>
        public override DeviceBaseProxy ToProxy()
        {
            var proxy = new UnknownDeviceProxy
            {
                DeviceType = "UnknownDeviceProxy",
                IsConnected = Connection.IsConnected,
            };
            return this.CopyTo(proxy);
        }

        /// <summary>
        /// Copies the proxy's members onto this instance and returns CopyTo's result.
        /// </summary>
        public override DeviceBase FromProxy(DeviceBaseProxy proxy)
        {
            return proxy.CopyTo(this);
        }

        /// <summary>
        /// Array.Empty returns a shared empty array, so the device reports no channels and does not
        /// allocate.
        /// </summary>
        public override ChannelBase[] ChannelsBase { get => Array.Empty<ChannelBase>(); }

        #endregion
    }
}
