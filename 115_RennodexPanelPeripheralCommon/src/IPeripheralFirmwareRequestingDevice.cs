namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// Device that asks for a firmware.
/// </summary>
public interface IPeripheralFirmwareRequestingDevice
{
}
