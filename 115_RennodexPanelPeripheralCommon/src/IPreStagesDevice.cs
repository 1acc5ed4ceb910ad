namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// Device with stages to run before the analysis stages.
/// </summary>
public interface IPreStagesDevice
{
    IEnumerable<IPanelStage> GetPreStages(IPeripheralSettings settings);
}
