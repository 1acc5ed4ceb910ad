namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// Busy device whose state text has parameters.
/// </summary>
public interface IPeripheralBusyDeviceWithStateParams : IPeripheralBusyDevice
{
    string DeviceStateWithParams { get; }

    string[] DeviceStateParams { get; }
}
