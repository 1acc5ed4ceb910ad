using System.ComponentModel;
using System.Net.Sockets;
using System.Xml.Serialization;

using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Helpers;
using Rennodex.AnalogTransmitter.Connection;

namespace Rennodex.AnalogTransmitter;

/// <summary>
/// Part of a device map taking Length addresses from StartAddress.
/// </summary>
public interface IDevicePart : IBinarySerializable, INotifyPropertyChanged
{
    /// <summary>
    /// Адрес части устройства
    /// </summary>
    ushort StartAddress { get; }

    /// <summary>
    /// Количество занимаемых адресов
    /// </summary>
    ushort Length { get; }

}
