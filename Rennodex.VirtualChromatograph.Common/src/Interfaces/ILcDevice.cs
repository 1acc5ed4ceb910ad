using Rennodex.VirtualChromatograph.Common.Helpers;

namespace Rennodex.VirtualChromatograph.Common.Interfaces
{
    /// <summary>
    /// A module of the virtual liquid chromatograph: its PM3 device id, name and parameters.
    /// </summary>
    public interface ILcDevice
    {
        string Id { get; }

        string Name { get; }

        FlatParams Parameters { get; }
    }

    /// <summary>
    /// A module reached over its own connection (the real instrument unit behind the virtual one).
    /// </summary>
    public interface ILcRemoteDevice : ILcDevice
    {
        ILcConnection Connection { get; }
    }

    /// <summary>
    /// A module that follows the chromatograph's run: method, start, stop, readiness.
    /// </summary>
    public interface ILcPassiveDevice
    {
        bool IsReady { get; }

        void RunMethod();

        void StartAnalysis();

        void StopAnalysis();
    }

    public interface ILcAutosamplerDevice : ILcPassiveDevice
    {
    }

    public interface ILcAnalysisTimeSubscriber
    {
        void SetAnalysisTime(double value);
    }

    public interface ILcChromatographStageSubscriber
    {
        void SetStage(int stage);
    }

    public interface IStageTimeSubscriber
    {
        void StageTmeChanged(double minutes);
    }

    public interface ILcDiagnosticSupport
    {
        void Diagnostic();
    }

    public interface ILcRunConfigDevice
    {
        void RunConfig();
    }

    public interface ILcStandBySupport
    {
        void StandBy();

        void Stop();
    }

    public interface ILcPurgeSupport
    {
        void Purge();

        void StopPurge();
    }

    public interface ILcPurgeDetectorSupport
    {
        void Purge();

        void StopPurge();
    }

    public interface ILcExtStartDevice
    {
        event System.EventHandler OnExternalStart;
    }

    public interface ILcExtStopDevice
    {
        event System.EventHandler OnExternalStop;
    }

    public interface ILcLeakControlDevice
    {
        event System.Action<ILcLeakControlDevice> OnLeakDetected;
    }

    public interface ILcOverPressureControlDevice
    {
        event System.Action<ILcLeakControlDevice> OnOverPressureDetected;
    }

    /// <summary>
    /// A module running a time program; AnalysisTime is the program's length in minutes.
    /// </summary>
    public interface ILcProgrammableDevice
    {
        double AnalysisTime { get; }

        event System.Action<ILcProgrammableDevice> ProgramChanged;
    }

    /// <summary>
    /// A module whose exchange with its unit is written to the Rx/Tx diagnostic logs.
    /// </summary>
    public interface ILcDiagnosticsLogSupport : ILcDevice
    {
        event System.Action<ILcDiagnosticsLogSupport, System.ArraySegment<byte>, string> Rx;

        event System.Action<ILcDiagnosticsLogSupport, System.ArraySegment<byte>, string> Tx;
    }

    /// <summary>
    /// A module that is itself a PM3 instrument: its parameters are relayed as they are.
    /// </summary>
    public interface IPM3Device
    {
        Rennodex.Panel.Common.Params Params { get; }

        void SendCommand(Rennodex.Panel.CommonPM3.Command command);

        void Reboot();

        void SaveConfig();
    }
}
