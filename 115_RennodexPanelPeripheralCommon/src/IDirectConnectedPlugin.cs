namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// Plugin of a device connected to the panel by its own network link.
/// </summary>
public interface IDirectConnectedPlugin : IPeripheralPlugin
{
}
