using Rennodex.Panel.Common.Primitives;

namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// Stage of a chromatograph start channel as a device waits for it, in the values
/// IPeripheralMaster.GetStage returns (InstrumentStage).
/// </summary>
public static class GCStages
{
    public const int WaitingStart = (int)InstrumentStage.Ready;

    public const int Started = (int)InstrumentStage.Analysis;
}
