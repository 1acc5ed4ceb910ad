/*
 * Abstract base for every device type. It holds the common name, MAC, type and id, and declares
 * the address, password, connection, channel and proxy members each device supplies.
 * ReleaseProviders lets a derived Dispose release the data providers of all its channels.
 */
using System;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using Rennodex.AnalogTransmitter.Connection;
using Rennodex.AnalogTransmitter.Helpers;
using Rennodex.AnalogTransmitter.NetCore.ProxyModel.Devices;

namespace Rennodex.AnalogTransmitter
{
    /// <summary>
    /// Both the XML and JSON attributes register the five concrete device types. JSON writes the
    /// given names as type discriminators.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(AnalogDevice))]
    [XmlInclude(typeof (DigitalDevice))]
    [XmlInclude(typeof(NPort5150))]
    [XmlInclude(typeof(UnknownDevice))]
    [XmlInclude(typeof (HybridDevice))]
    [JsonPolymorphic]
    [JsonDerivedType(typeof(AnalogDevice), "AnalogDevice")]
    [JsonDerivedType(typeof(DigitalDevice), "DigitalDevice")]
    [JsonDerivedType(typeof(NPort5150), "NPort5150")]
    [JsonDerivedType(typeof(UnknownDevice), "UnknownDevice")]
    [JsonDerivedType(typeof(HybridDevice), "HybridDevice")]
    public abstract class DeviceBase : NotifyPropertyChanged, IDisposable
    {
        private string _name;
        private string _mac;
        public const string IdPropertyName = "Id";

        public abstract void Dispose();

        public string Name
        {
            get { return _name; }
            set
            {
                SetProperty(ref _name, value, "Name");
            }
        }

        public abstract string Ip { get; set; }

        public string Mac
        {
            get { return _mac; }
            set
            {
                SetProperty(ref _mac, value, "Mac");
            }
        }
        public MoxaType Type { get; set; }

        /// <summary>
        /// Each new device gets a random 32-hex-digit id. A deserialized value can replace it
        /// through the setter.
        /// </summary>
        private string _id = Guid.NewGuid().ToString("N");

        public string Id
        {
            get { return _id; }
            set { SetProperty(ref _id, value, IdPropertyName); }
        }

        public abstract string Password { get; set; }

        public abstract IConnection Connection { get; }

        public abstract DeviceBaseProxy ToProxy();

        public abstract DeviceBase FromProxy(DeviceBaseProxy proxy);
        public abstract ChannelBase[] ChannelsBase { get; }


        /// <summary>
        /// Works on the array returned by ChannelsBase. A null array is ignored.
        /// </summary>
        protected void ReleaseProviders()
        {
            var channels = ChannelsBase;
            if (channels == null) return;

            foreach (var ch in channels)
            {
                ch?.ReleaseProvider();   // disposes providers on channels
            }
        }
    }
}
