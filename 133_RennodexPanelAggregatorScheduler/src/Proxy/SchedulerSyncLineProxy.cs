/*
 * Data object for one sync line and the proxies of its sync points.
 */
namespace Rennodex.Panel.Aggregator.Scheduler.Proxy;

public class SchedulerSyncLineProxy
{
    public string? Id { get; set; }
    public string? Name { get; set; }
    public SchedulerSyncPointProxy[] SyncPoints { get; set; } = null!;
}
