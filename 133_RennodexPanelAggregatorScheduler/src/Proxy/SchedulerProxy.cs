/*
 * Data objects for scheduler state: the full proxy also carries events and settings, and
 * SchedulerStateProxy is the lighter form without them.
 */
using Rennodex.Panel.Aggregator.Scheduler.Model;

namespace Rennodex.Panel.Aggregator.Scheduler.Proxy;
public class SchedulerProxy
{
    public SchedulerEventProxy[]? Events { get; set; }
    public bool IsCycled { get; set; }
    public bool IsBusy { get; set; }
    public bool IsPaused { get; set; }
    public string? CurrentEventId { get; set; }
    public string? FileName { get; set; }
    /// <summary>
    /// ToSettings may store this object on the model as it is.
    /// </summary>
    public SchedulerSettings? Settings { get; set; }
}

public class SchedulerStateProxy
{
    public bool IsCycled { get; set; }
    public bool IsBusy { get; set; }
    public bool IsPaused { get; set; }
    public string? CurrentEventId { get; set; }
    public string? FileName { get; set; }
}
