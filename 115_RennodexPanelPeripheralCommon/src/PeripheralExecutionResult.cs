namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// Outcome of a stage. The scheduler acts on Success, Skipped, Missed, EquipmentFailure,
/// Interrupted and RestartRequired (Successful is Success); the device plugins use the others to tell what happened.
/// </summary>
public enum PeripheralExecutionResult
{
    Success,
    Successful = Success,
    Executed,
    Normal,
    Skipped,
    Missed,
    Warning,
    Error,
    Fail,
    Failed,
    Fatal,
    CriticalError,
    EquipmentFailure,
    Stop,
    StopMessage,
    Stopped,
    Cancel,
    Aborted,
    Interrupted,
    UserInterrupt,
    Timeout,
    RestartRequired
}
