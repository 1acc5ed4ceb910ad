/*
 * Converts between the scheduler model and its proxies. ToProxy and ToStateProxy copy flags and
 * the current event Id into new objects, and the state proxy leaves out events and settings.
 * ToScheduler applies a proxy onto an existing model: it keeps only the events the proxy names,
 * puts them in the proxy's order and updates each one through ToEvent with full set.
 */
using System.Collections.Generic;
using System.Linq;
using Rennodex.Panel.Aggregator.Scheduler.Model;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel.Aggregator.Scheduler.Proxy;

public static class SchedulerConverter
{
    public static SchedulerProxy ToProxy(this Model.Scheduler scheduler)
    {
        return new SchedulerProxy
        {
            Events = scheduler.Events.Select(e => e.ToProxy()).ToArray(),
            IsCycled = scheduler.IsCycled,
            IsBusy = scheduler.IsBusy,
            IsPaused = scheduler.IsPaused,
            CurrentEventId = scheduler.CurrentEvent?.Id,
            Settings = scheduler.Settings
        };
    }

    public static SchedulerStateProxy ToStateProxy(this Model.Scheduler scheduler)
    {
        return new SchedulerStateProxy
        {
            IsCycled = scheduler.IsCycled,
            IsBusy = scheduler.IsBusy,
            IsPaused = scheduler.IsPaused,
            CurrentEventId = scheduler.CurrentEvent?.Id,
        };
    }

    /// <summary>
    /// Does nothing when either side is null. Otherwise a model without settings takes the source
    /// object itself, and existing settings are overwritten through CopyTo.
    /// </summary>
    public static void ToSettings(this SchedulerSettings? source, Model.Scheduler target)
    {
        if (source == null || target == null)
        {
            return;
        }
        // Создаем новые настраки.
        if (target.Settings == null)
        {
            target.Settings = source;
        }
        // Обновляем настройки в случае, если они уже есть
        else
        {
            source.CopyTo(target.Settings);
        }
    }

    public static void ToScheduler(this SchedulerProxy source, Model.Scheduler target)
    {
        target.IsCycled = source.IsCycled;
        ToSettings(source.Settings, target);
        if (source.Events == null) return;
        // Pairs each proxy with the first model event of the same Id. A proxy with an unknown Id
        // is dropped, and a later proxy naming an already paired event is ignored.
        var matched = new List<KeyValuePair<SchedulerEvent, SchedulerEventProxy>>();
        foreach (var proxy in source.Events)
        {
            var realEvent = target.Events.FirstOrDefault(e => e.Id == proxy.Id);
            if (realEvent != null && matched.All(m => m.Key != realEvent))
            {
                matched.Add(new KeyValuePair<SchedulerEvent, SchedulerEventProxy>(realEvent, proxy));
            }
        }
        // ToArray takes a snapshot first, so removing events does not change the sequence being
        // enumerated.
        foreach (var action in target.Events.Where(e => matched.All(m => m.Key != e)).ToArray())
        {
            target.Events.Remove(action);
        }
        for (int i = 0; i < matched.Count; i++)
        {
            // Example: model A,B,C and proxies C,A remove B, then move C from index 1 to 0, which
            // leaves A already at 1.
            var from = target.Events.IndexOf(matched[i].Key);
            if (from != i)
            {
                target.Events.Move(from, i);
            }
            matched[i].Value.ToEvent(matched[i].Key, true);
        }
    }
}
