/*
 * Converts sync points to and from proxies with the CopyTo helper. ToSyncPoint fills and returns
 * the given target instead of creating a new one.
 */
using Rennodex.Panel.Aggregator.Scheduler.Model;
using Rennodex.Panel.Common.Primitives.Helpers;
using System;

namespace Rennodex.Panel.Aggregator.Scheduler.Proxy;

public static class SyncPointConverter
{
    public static SchedulerSyncPointProxy ToProxy(this SchedulerSyncPoint syncPoint)
    {
        var result = new SchedulerSyncPointProxy();
        // Явное преобразование, т.к MAUI не поддерживает автоматическое преобразование primitive types
        result.Status = syncPoint.Status;
        // Runs after the explicit Status assignment, so any Status value that CopyTo writes
        // replaces it.
        syncPoint.CopyTo(result);
        return result;
    }

    public static SchedulerSyncPoint ToSyncPoint(this SchedulerSyncPointProxy source, SchedulerSyncPoint target)
    {
        source.CopyTo(target);
        return target;
    }
}
