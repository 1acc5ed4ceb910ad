namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// Link that tells before it is closed.
/// </summary>
public interface IDisconnectablePeripheralChannel : IPeripheralChannel
{
    event Action<IPeripheralChannel> Disconnecting;
}
