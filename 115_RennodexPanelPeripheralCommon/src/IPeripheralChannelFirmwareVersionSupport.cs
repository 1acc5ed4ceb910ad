namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// Link that knows the firmware version of the device.
/// </summary>
public interface IPeripheralChannelFirmwareVersionSupport : IPeripheralChannel
{
    string Version { get; }
}
