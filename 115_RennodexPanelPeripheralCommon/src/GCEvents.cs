namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// Chromatograph events passed to IPeripheralDevice.InformEvent.
/// </summary>
public enum GCEvents
{
    ChannelStart,
    ChannelStop,
    TransferMethodToGC
}
