namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// Device whose firmware the panel can update.
/// </summary>
public interface IFirmwareSupportPeripheralDevice
{
}
