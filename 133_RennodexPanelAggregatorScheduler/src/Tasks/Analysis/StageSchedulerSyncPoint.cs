/*
 * Pairs a scheduler sync point with the panel stage and peripheral channel it applies to. Both are
 * set once by the constructor and can be reassigned only inside this assembly.
 */
using Rennodex.Panel.Aggregator.Scheduler.Helpers;
using Rennodex.Panel.Aggregator.Scheduler.Model;
using Rennodex.Panel.Instrument.Aggregator.Helpers;
using Rennodex.Panel.Peripheral.Common;

namespace Rennodex.Panel.Aggregator.Scheduler.Tasks.Analysis;

public class StageSchedulerSyncPoint : SchedulerSyncPoint
{
    /// <summary>
    /// Параметры для автосемплера
    /// </summary>
    public IPanelStage Stage { get; internal set; }

    /// <summary>
    /// Канал, для которого устанавливается синхроточка
    /// </summary>
    public IPeripheralChannel PeripheralChannel { get; internal set; }

    public StageSchedulerSyncPoint(IPanelStage stage, IPeripheralChannel channel)
    {
        Stage = stage;
        PeripheralChannel = channel;
    }
}

/// <summary>
/// Adds no members. It marks a sync point placed before a stage by its type alone and passes the
/// stage and channel to the base.
/// </summary>
public class PreStageSchedulerSyncPoint : StageSchedulerSyncPoint
{
    public PreStageSchedulerSyncPoint(IPanelStage stage, IPeripheralChannel channel) : base(stage, channel)
    {
    }
}
