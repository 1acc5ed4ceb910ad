namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// Plugin whose devices answer only to their own identification request.
/// </summary>
public interface IInteractiveCheckSupportPeripheralPlugin : IPeripheralPlugin
{
    /// <summary>
    /// The request to send over the link (named by linkName) to make the device answer.
    /// </summary>
    byte[] GetRequest(string linkName);
}
