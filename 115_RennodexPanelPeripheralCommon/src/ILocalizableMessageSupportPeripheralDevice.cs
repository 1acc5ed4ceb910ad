namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// Device whose messages are resource texts with parameters.
/// </summary>
public interface ILocalizableMessageSupportPeripheralDevice
{
    /// <summary>
    /// Sender, whether it is an error, text, its parameters.
    /// </summary>
    event Action<IPeripheralDevice, bool, string, string[]> OnMessageEx;
}
