namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// What a device gets to work with: its link and the panel side.
/// </summary>
public interface IPeripheralCommunication
{
    IPeripheralChannel Channel { get; }

    IPeripheralMaster Master { get; }
}
