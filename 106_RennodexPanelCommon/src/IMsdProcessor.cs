/*
 * Disposable MSD session handler. It connects by address and port, holds the mode text and checks
 * it, runs the method, starts and stops acquisition, and finishes saving. Events report connection
 * changes and external starts. It also carries vacuum interlock and cathode controls, counters,
 * admin mode, and the mode and config controls as untyped objects.
 */
using System;
using System.ComponentModel;
using System.Threading;
using Rennodex.Panel.Common.Primitives;


namespace Rennodex.Panel.Common
{
    public interface IMsdProcessor : INotifyPropertyChanged, IDisposable
    {
        string    MsdFileName { get; }
        int       MsdScanCount { get; }
        object    MsdModeControl { get; }
        object    MsdModeControlView { get; }
        object    MsdConfigControl { get; }        
        void      ResetModeControl();
        bool      IsMethodTransferedAtLeastOnce { get; }
        bool      IsDirectInput { get; }
        bool      IsVaccumInterLockPresent { get; }
        bool      VacuumInterLockOn { get; set; }
        void      StartVacuumInterLock();
        bool      IsVacuumInterlockStarted { get; }
        bool      IsConnected { get; }
        bool      IsSessionTimeSame { get; }
        double    SessionTime { get; set; }
        double    MsdSessionTime { get; }
        string    Mode { get; set; }
        string    CheckMode();
        string    CheckMode(string mode, double analysisTime);
        void      Connect(string address, int port);
        string    RunMethod(bool isChromatographPresent);
        void      Disconnect();
        void      StopMsd();
        string    GetModeText();
        void      Stop();
        void      FinishSave();
        void      Start(bool isGcConnected);
        InstrumentStage InstrumentStage { get; }

        event EventHandler      Connected;
        event EventHandler      Disconnected;        
        event EventHandler      ExternalStart;

        bool                    IsAdminMode { get; set; }
        /// <summary>
        /// The method check result is a string, not a bool.
        /// </summary>
        string                  IsMethodCorrect { get; }
        string                  Serial { get; }
        string                  Version { get; }
        IMsdCounters            Counters { get; }

        bool CathodeOneActivity { get; set; }
        bool CathodeTwoActivity { get; set; }

        void UpdateCounters();

        event Action<ArraySegment<byte>> DiagnosticsUpdated;

        object         Msd { get; }
        void           FillSettings();
        /// <summary>
        /// A ManualResetEvent, so callers can block on it until it is set.
        /// </summary>
        ManualResetEvent MethodTransferred { get; }

        string ConnectionAddress { get; }
    }
}
