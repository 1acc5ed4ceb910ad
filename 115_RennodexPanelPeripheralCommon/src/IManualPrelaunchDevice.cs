namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// Device that can wait for a manual start of the analysis.
/// </summary>
public interface IManualPrelaunchDevice
{
    bool IsManualPrelaunch(IPeripheralSettings settings);
}
