namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// Device that reports whether it is busy and its state text.
/// </summary>
public interface IPeripheralBusyDevice : IPeripheralDevice
{
    bool IsBusy { get; }

    string DeviceState { get; }
}
