namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// Plugin of a device with no link of its own: one device is created for it at start.
/// </summary>
public interface IPassivePeripheralPlugin : IPeripheralPlugin
{
}
