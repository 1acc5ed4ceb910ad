namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// Link of a device connected by its own network link.
/// </summary>
public interface IDirectPeripheralChannel : IPeripheralChannel
{
    /// <summary>
    /// Stores the serial number the device reported in the connection settings.
    /// </summary>
    void SetSerialNumber(string serialNumber);
}
