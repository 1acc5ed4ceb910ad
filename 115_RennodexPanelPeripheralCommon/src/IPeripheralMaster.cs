namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// The panel side for a device: the chromatograph's start channels, the storage and the scheduler.
/// </summary>
public interface IPeripheralMaster
{
    IPeripheralStorage Storage { get; }

    IPeripheralSchedulerControl Scheduler { get; }

    /// <summary>
    /// Starts the analysis on the start channel; false when it could not be started.
    /// </summary>
    bool StartAnalysis(int startChannel, IPeripheralDevice device);

    bool GetIsGcConnected();

    int GetStage(int startChannel);

    double GetStageTime(int startChannel);

    double GetAnalysisTime(int startChannel);

    void SetSuperReady(int startChannel, int val);

    int GetDeviceNumber(IPeripheralDevice device);
}
