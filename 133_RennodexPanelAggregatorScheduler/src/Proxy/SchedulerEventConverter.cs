using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Panel.Aggregator.Scheduler.Model;

namespace Rennodex.Panel.Aggregator.Scheduler.Proxy;

public static class SchedulerEventConverter
{
    public static SchedulerEventProxy ToProxy(this SchedulerEvent @event)
    {
        return new SchedulerEventProxy
        {
            DayOfWeek = @event.DayOfWeek,
            Cycles = @event.Cycles,
            EventType = @event.EventType,
            IsActive = @event.IsActive,
            Name = @event.Name,
            RunOnce = @event.RunOnce,
            Status = @event.Status,
            SyncLines = @event.SyncLines.Select(sl => sl.ToProxy()).ToArray(),
            Tasks = @event.Tasks.Select(ev => ev.ToProxy()).ToArray(),
            TimeOfDay = @event.TimeOfDay.TotalSeconds,
            Id = @event.Id,
            GroupActions = @event.GroupActions.Select(ga => ga.ToProxy()).ToArray(),
            Profile = @event.Profile,
            Generated = @event.Generated
        };
    }

    public static SchedulerEvent ToEvent(this SchedulerEventProxy @event, SchedulerEvent target, bool full)
    {
        target.DayOfWeek = @event.DayOfWeek;
        target.Cycles = @event.Cycles;
        target.EventType = @event.EventType;
        target.IsActive = @event.IsActive;
        target.Name = @event.Name;
        target.RunOnce = @event.RunOnce;
        target.Status = @event.Status;
        target.TimeOfDay = TimeSpan.FromSeconds(@event.TimeOfDay);
        target.Profile = @event.Profile;
        target.Generated = @event.Generated;
        if (!full)
        {
            return target;
        }
        var proxyMatched = new List<SchedulerTask>();
        foreach (var st in @event.Tasks)
        {
            var mt = target.Tasks.FirstOrDefault(t=>t.TaskId==st.TaskId);
            if (mt != null)
            {
                mt.FromProxy(st);
                proxyMatched.Add(mt);
            }
        }
        if (target.Tasks.Take(proxyMatched.Count).SequenceEqual(proxyMatched))
        {
            return target;
        }
        foreach (var task in proxyMatched)
        {
            target.Tasks.Remove(task);
        }
        for (int i = 0; i < proxyMatched.Count; i++)
        {
            target.Tasks.Insert(i, proxyMatched[i]);
        }
        return target;
    }
}
