namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// Link to a device: bytes both ways and the connection state.
/// </summary>
public interface IPeripheralChannel
{
    string Name { get; }

    bool IsConnected { get; }

    /// <summary>
    /// The plugin the link was handed to.
    /// </summary>
    IPeripheralPlugin Owner { get; }

    event Action<byte[]> DataReceived;

    event Action<IPeripheralChannel, bool> ConnectedStateChanged;

    void SendData(byte[] data);

    int GetInletsCount();

    int GetStartChannelsCount();

    /// <summary>
    /// Drops and opens the link again.
    /// </summary>
    void Reset();
}
