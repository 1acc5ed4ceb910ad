namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// The scheduler as the devices see it.
/// </summary>
public interface IPeripheralSchedulerControl
{
    /// <summary>
    /// Whether the scheduler is running.
    /// </summary>
    bool IsBusy { get; }

    void Stop();

    void LogMessage(string message, bool isError, string messageOwner);
}
