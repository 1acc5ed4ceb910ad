/*
 * Defines the serializable shapes of devices. An abstract base holds common fields and the channel
 * list. It registers each subclass with its class name as the type discriminator, so
 * System.Text.Json writes that name and rebuilds the matching subclass on reading. The subclasses
 * add no members; only their type identity differs.
 */
using useless = System.Text.Json.Serialization;
using Rennodex.AnalogTransmitter.Helpers;
using Rennodex.AnalogTransmitter.NetCore.ProxyModel.Channels;

namespace Rennodex.AnalogTransmitter.NetCore.ProxyModel.Devices
{
    [useless::JsonPolymorphic]
    [useless::JsonDerivedType(typeof(AnalogDeviceProxy), nameof(AnalogDeviceProxy))]
    [useless::JsonDerivedType(typeof(DigitalDeviceProxy), nameof(DigitalDeviceProxy))]
    [useless::JsonDerivedType(typeof(HybridDeviceProxy), nameof(HybridDeviceProxy))]
    [useless::JsonDerivedType(typeof(NPort5150Proxy), nameof(NPort5150Proxy))]
    [useless::JsonDerivedType(typeof(UnknownDeviceProxy), nameof(UnknownDeviceProxy))]
    public abstract class DeviceBaseProxy
    {
        /// <summary>
        /// Имя устройства
        /// </summary>
        public string Name { get; set; }
        public string Mac { get; set; }
        public string Ip { get; set; }
        public string Password { get; set; }
        public MoxaType Type { get; set; }
        public string Id { get; set; }
        public bool IsConnected { get; set; }
        public string DeviceType { get; set; }

        /// <summary>
        /// Elements are ChannelBaseProxy, which is polymorphic too, so each channel keeps its
        /// concrete proxy type through serialization.
        /// </summary>
        public ChannelBaseProxy[] Channels { get; set; }
    }

    public class AnalogDeviceProxy : DeviceBaseProxy
    {
    }

    public class DigitalDeviceProxy : DeviceBaseProxy
    {
    }
       
    public class HybridDeviceProxy : DeviceBaseProxy
    {
    }

    public class NPort5150Proxy : DeviceBaseProxy
    {
    }

    public class UnknownDeviceProxy : DeviceBaseProxy
    {
    }
}
