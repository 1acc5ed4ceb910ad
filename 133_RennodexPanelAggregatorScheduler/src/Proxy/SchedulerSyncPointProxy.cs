/*
 * Data object for a sync point's name, Id, icon, line Id, status and waiting time, filled through
 * CopyTo by SyncPointConverter.
 */
using Rennodex.Panel.Aggregator.Scheduler.Model;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel.Aggregator.Scheduler.Proxy;

public class SchedulerSyncPointProxy
{
    public string? Name { get; set; }
    public string? Id { get; set; }
    public string? Icon { get; set; }
    public string? SyncLineId { get; set; }
    public SchedulerSyncPointStatus Status { get; set; }
    public double WaitingTime { get; set; }
}
