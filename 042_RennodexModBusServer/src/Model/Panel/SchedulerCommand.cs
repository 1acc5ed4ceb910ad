namespace Rennodex.ModBusServer.Model.Panel;

/// <summary>
/// Scheduler commands: start, stop, pause, and repeat or skip the current task.
/// </summary>
public enum SchedulerCommand
{
    None,

    Start,
    Stop,
    Pause,
    RepeatCurrent,
    SkipCurrent
}
