namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// Device that tells when its stages change.
/// </summary>
public interface IPeripheralStagesChangedNotifierDevice
{
}
