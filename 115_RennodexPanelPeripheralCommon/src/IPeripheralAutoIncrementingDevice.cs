namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// Device that moves to the next vial by itself.
/// </summary>
public interface IPeripheralAutoIncrementingDevice
{
}
