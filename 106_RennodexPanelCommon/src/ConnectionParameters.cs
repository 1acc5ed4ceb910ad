using System;
using System.Net;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel.Common
{
    /// <summary>
    /// How to reach an instrument. Profiles keep it as the XML text made by Serialize.
    /// </summary>
    [Serializable]
    public class ConnectionParameters
    {
        public ConnectionType ConnectionType { get; set; }

        /// <summary>
        /// IPv4 address in IPAddress.Address byte order.
        /// </summary>
        public uint Address { get; set; }

        public int Port { get; set; }

        public string ComPortName { get; set; }

        public int ComPort { get; set; }

        public int SerialPortBaudRate { get; set; }

        public bool Cts { get; set; }

        public DeviceType DeviceType { get; set; }

        public string PluginId { get; set; }

        public string Serial { get; set; }

        public bool IsMsdOn { get; set; }

        public uint MsdAddress { get; set; }

        /// <summary>
        /// Local end of the link a search found the instrument on; not stored.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public IPEndPoint LocalEndpoint { get; set; }

        public string Serialize() => this.SerializeToStrig();

        /// <summary>
        /// The address the link is made to, as logs and diagnostic files name it: "ip:port", or the serial port's name.
        /// </summary>
        public override string ToString() =>
            ConnectionType == ConnectionType.Com ? ComPortName : $"{new IPAddress(Address)}:{Port}";

        /// <summary>
        /// The same parameters: every stored value (a plan's task names its peripheral's link by a copy of these).
        /// </summary>
        public override bool Equals(object obj) =>
            obj is ConnectionParameters other && other.ConnectionType == ConnectionType && other.Address == Address && other.Port == Port &&
            other.ComPortName == ComPortName && other.ComPort == ComPort && other.SerialPortBaudRate == SerialPortBaudRate && other.Cts == Cts &&
            other.DeviceType == DeviceType && other.PluginId == PluginId && other.Serial == Serial && other.IsMsdOn == IsMsdOn && other.MsdAddress == MsdAddress;

        public override int GetHashCode() => ((int)ConnectionType * 397) ^ (int)Address ^ Port ^ ComPort;

        /// <summary>
        /// Empty text gives parameters with every field at its default.
        /// </summary>
        public static ConnectionParameters Deserialize(string text) =>
            Serializer.DeserializeFromString<ConnectionParameters>(text) ?? new ConnectionParameters();
    }
}
