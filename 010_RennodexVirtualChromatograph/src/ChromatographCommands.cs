/*
 * Exposes chromatograph commands as properties in which the assignment itself is the command. Each
 * setter stores the value, raises a property-change notification and then fires a matching event,
 * in that order, so command handlers run after property listeners have seen the new value. The
 * command set is published through ILcDevice as a FlatParams built from this instance under the
 * identifier held in ID. Most events are EventHandler raised with this object as sender and empty
 * arguments; the save-configuration and reboot commands use parameterless Action events instead.
 */
using System;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Interfaces;

namespace Rennodex.VirtualChromatograph
{
    /// <summary>
    /// Команды хроматографа.
    /// </summary>
    public class ChromatographCommands : Common.Helpers.NotifyPropertyChanged, ILcDevice
    {
        #region ILcDevice

        /// <summary>
        /// Id устройства.
        /// </summary>
        [IgnoreParameter]
        public string Id { get { return ID; } }

        /// <summary>
        /// Имя устройства.
        /// </summary>
        [IgnoreParameter]
        public string Name { get { return Properties.Resources.ChromatographCommands_Name_Хроматограф; } }

        /// <summary>
        /// Параметры.
        /// </summary>
        private readonly Common.Helpers.FlatParams _parameters;

        /// <summary>
        /// Параметры.
        /// </summary>
        public Common.Helpers.FlatParams Parameters { get { return _parameters; } }

        #endregion

        /// <summary>
        /// Id хроматографа.
        /// </summary>
        public string ID = "N";

        /// <summary>
        /// Ctor.
        /// </summary>
        public ChromatographCommands()
        {
            // Field initializers run before the constructor body, so FlatParams receives "N" here;
            // assigning ID later changes what Id returns but not the string already passed to
            // FlatParams.
            _parameters = new Common.Helpers.FlatParams(new[] { this }, ID);
        }

        #region Properties

        /// <summary>
        /// This setter goes through SetProperty, yet RaiseOnReSendData is called unconditionally
        /// afterwards, so writing the same number twice fires OnReSendData twice.
        /// </summary>
        private int _reSendData;
        [MeasuredParameter]
        public int ReSendData { get { return _reSendData; } set { SetProperty(ref _reSendData, value); RaiseOnReSendData(); } }

        /// <summary>
        /// The stored int is never interpreted: any assignment, including 0 or the current value,
        /// raises the Purge notification and then OnPurge.
        /// </summary>
        private int _purge;
        [MeasuredParameter]
        public int Purge { get { return _purge; } set { _purge = value; RaisePropertyChanged("Purge"); RaiseOnPurge(); } }

        private int _stopPurge;
        [MeasuredParameter]
        public int StopPurge { get { return _stopPurge; } set { _stopPurge = value; RaisePropertyChanged("StopPurge"); RaiseOnStopPurge(); } }

        private int _purgeDetector;
        [MeasuredParameter]
        public int PurgeDetector { get { return _purgeDetector; } set { _purgeDetector = value; RaisePropertyChanged("PurgeDetector"); RaiseOnPurgeDetector(); } }

        private int _stopPurgeDetector;
        [MeasuredParameter]
        public int StopPurgeDetector { get { return _stopPurgeDetector; } set { _stopPurgeDetector = value; RaisePropertyChanged("StopPurgeDetector"); RaiseOnStopPurgeDetector(); } }

        private int _standBy;
        [MeasuredParameter]
        public int StandBy { get { return _standBy; } set { _standBy = value; RaisePropertyChanged("StandBy"); RaiseOnStandBy(); } }

        private int _stop;
        [MeasuredParameter]
        public int Stop { get { return _stop; } set { _stop = value; RaisePropertyChanged("Stop"); RaiseOnStop(); } }

        /// <summary>
        /// Diagnostic follows the same pattern as the purge and stand-by commands: notify first,
        /// then fire OnDiagnostic on every write.
        /// </summary>
        private int _diagnostic;
        [MeasuredParameter]
        public int Diagnostic { get { return _diagnostic; } set { _diagnostic = value; RaisePropertyChanged("Diagnostic"); RaiseOnDiagnostic(); } }
        public event EventHandler OnDiagnostic;
        protected virtual void RaiseOnDiagnostic()
        {
            // Reads the delegate into a local once, so the null check and the call use the same
            // invocation list.
            var handler = OnDiagnostic;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        private int _runConfig;
        /// <summary>
        /// Public static and read on each set, so the name sent with the RunConfig notification is
        /// whatever this field holds at that moment.
        /// </summary>
        public static string RunConfigPropertyName = "RunConfig";
        [MeasuredParameter]
        public int RunConfig { get { return _runConfig; } set { _runConfig = value; RaisePropertyChanged(RunConfigPropertyName); RaiseOnRunConfig(); } }
        public event EventHandler OnRunConfig;
        protected virtual void RaiseOnRunConfig()
        {
            var handler = OnRunConfig;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// StartSequence passes this name explicitly to SetProperty, and its setter then fires
        /// OnSequenceStarted whether or not the value changed.
        /// </summary>
        public static string StartSequencePropertyName = "StartSequence";
        private int _startSequence;
        [MeasuredParameter]
        public int StartSequence { get { return _startSequence; } set { SetProperty(ref _startSequence, value, StartSequencePropertyName); RaiseOnSequenceStarted(); } }
        public event EventHandler OnSequenceStarted;

        public static string StopSequencePropertyName = "StopSequence";
        private int _stopSequence;
        /// <summary>
        /// Declared ahead of StopSequence and raised by its setter after SetProperty returns.
        /// </summary>
        public event EventHandler OnSequenceStopped;
        [MeasuredParameter]
        public int StopSequence { get { return _stopSequence; } set { SetProperty(ref _stopSequence, value, StopSequencePropertyName); RaiseOnSequenceStopped(); } }

        /// <summary>
        /// Setting SC fires the Action-based SaveConfig, which carries no sender, so handlers must
        /// already hold a reference to this object if they need its state.
        /// </summary>
        public static string SCPropertyName = "SC";
        private int _sc;
        [MeasuredParameter]
        public int SC { get { return _sc; } set { _sc = value; RaisePropertyChanged(SCPropertyName); RaiseSaveConfig(); } }

        public static string RBTPropertyName = "RBT";
        /// <summary>
        /// The only string command; any assignment, including null, raises OnReboot, whose handlers
        /// receive no arguments and must read RBT themselves.
        /// </summary>
        private String _rbt;
        [MeasuredParameter]
        public String RBT { get { return _rbt; } set { _rbt = value; RaisePropertyChanged(RBTPropertyName); RaiseOnReboot(); } }

        public event EventHandler OnStandBy;
        protected virtual void RaiseOnStandBy()
        {
            var handler = OnStandBy;
            if (handler != null) handler(this, EventArgs.Empty);
        }
        public event EventHandler OnStop;
        protected virtual void RaiseOnStop()
        {
            var handler = OnStop;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public event EventHandler OnReSendData;

        protected virtual void RaiseOnReSendData()
        {
            if (OnReSendData != null) OnReSendData(this, EventArgs.Empty);
        }

        public event EventHandler OnPurge;

        protected virtual void RaiseOnPurge()
        {
            if (OnPurge != null) OnPurge(this, EventArgs.Empty);
        }

        public event EventHandler OnStopPurge;

        protected virtual void RaiseOnStopPurge()
        {
            if (OnStopPurge != null) OnStopPurge(this, EventArgs.Empty);
        }

        public event EventHandler OnPurgeDetector;

        protected virtual void RaiseOnPurgeDetector()
        {
            if (OnPurgeDetector != null) OnPurgeDetector(this, EventArgs.Empty);
        }

        public event EventHandler OnStopPurgeDetector;

        protected virtual void RaiseOnStopPurgeDetector()
        {
            if (OnStopPurgeDetector != null) OnStopPurgeDetector(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised from the StartSequence setter with this object as sender and empty arguments.
        /// </summary>
        protected virtual void RaiseOnSequenceStarted()
        {
            if (OnSequenceStarted != null) OnSequenceStarted(this, EventArgs.Empty);
        }

        protected virtual void RaiseOnSequenceStopped()
        {
            if (OnSequenceStopped != null) OnSequenceStopped(this, EventArgs.Empty);
        }

        //Команда сохранения конфигурации
        public event Action SaveConfig;

        /// <summary>
        /// Called by the SC setter after the SC notification; the event passes no arguments to its
        /// handlers.
        /// </summary>
        protected virtual void RaiseSaveConfig()
        {
            if (SaveConfig != null) SaveConfig.Invoke();
        }
        //Команда перезагрузки
        public event Action OnReboot;

        /// <summary>
        /// Called by the RBT setter after the RBT notification has been raised.
        /// </summary>
        protected virtual void RaiseOnReboot()
        {
            if (OnReboot != null) OnReboot.Invoke();
        }
        #endregion
    }
}
