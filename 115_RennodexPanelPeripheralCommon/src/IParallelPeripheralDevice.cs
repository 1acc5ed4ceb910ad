namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// Device that prepares the vials of an event together.
/// </summary>
public interface IParallelPeripheralDevice
{
    void ProcessVials(IEnumerable<IPeripheralSettings> vials, int eventIndex);
}
