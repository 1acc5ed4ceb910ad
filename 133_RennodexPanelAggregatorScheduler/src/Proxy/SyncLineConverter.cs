/*
 * Builds a sync line proxy by copying its Id and name and converting each sync point with
 * SyncPointConverter.ToProxy, keeping the line's order.
 */
using System.Linq;
using Rennodex.Panel.Aggregator.Scheduler.Model;

namespace Rennodex.Panel.Aggregator.Scheduler.Proxy;

public static class SyncLineConverter
{
    public static SchedulerSyncLineProxy ToProxy(this SchedulerSyncLine syncLine)
    {
        return new SchedulerSyncLineProxy
        {
            Id = syncLine.Id,
            Name = syncLine.Name,
            SyncPoints = syncLine.SyncPoints.Select(sp => sp.ToProxy()).ToArray()
        };
    }
}
