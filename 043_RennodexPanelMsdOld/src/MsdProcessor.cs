#region

using Rennodex.A4MSD.Data.Scans;
using Rennodex.A4MSD.Model.Classes;
using Rennodex.A4MSD.Model.Utils;
using Rennodex.Converter.Logger;
using Rennodex.Msd.AutoTune;
using Rennodex.Msd.AutoTune.Fakes;
using Rennodex.Msd.AutoTune.Helpers;
using Rennodex.Msd.Communication;
using Rennodex.Msd.Communication.Connections;
using Rennodex.Msd.Communication.Frames;
using Rennodex.Msd.Communication.Helpers;
using Rennodex.Msd.Communication.Scanning;
using Rennodex.Msd.Communication.Web;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.CommonPM3;
using Rennodex.Panel.CommonPM3.Helpers;
using Rennodex.Panel.MSD;
using Rennodex.Panel.MSD.Helpers;
using Rennodex.Panel.MsdOld.Maintenance;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MethodSegment = Rennodex.Msd.Communication.Scanning.MethodSegment;
using IApp = Rennodex.Msd.Communication.Web.IApp;
using IEvent = Rennodex.Msd.Communication.Web.IEvent;
using GraphSeq = Rennodex.Msd.Communication.Web.GraphSeq;
using TableCell = Rennodex.Msd.Communication.Web.TableCell;
using Param = Rennodex.Panel.Common.Param;

#endregion

namespace Rennodex.Panel.MsdOld
{
    using Msd = Rennodex.Msd.Communication.Msd;

    public class MsdProcessor : Panel.Common.Helpers.NotifyPropertyChanged, IEvent
    {
        /// <summary>
        /// Owner of the panel parameters (CreateParam, RemoveParam) and of the persisted settings
        /// that back TemperatureControl, TemperatureDelta and TuneName.
        /// </summary>
        private readonly Instrument _instrument;
        private readonly FrameProcessor _frameProcessor = new FrameProcessor();
        /// <summary>
        /// Reused scratch buffer for RaiseDiagnosticsUpdated; it starts at 10 KiB and is rewound to
        /// position 0 for every packet.
        /// </summary>
        private readonly MemoryStream _diagnosticsBuffer = new MemoryStream(10 * 1024);
        private readonly ParamWriter _paramWriter = new ParamWriter();
        public string TemperatureControlPropertyName = "TemperatureControl";
        public string TuneNamePropertyName = "TuneName";
        /// <summary>
        /// Blocks the RunMethod worker while a tune queue runs; OnTuneProgress sets it at the end
        /// of the queue and OnDisconnected sets it so a pending wait is released.
        /// </summary>
        private readonly ManualResetEvent _tune = new ManualResetEvent(false);
        private Msd _msd;
        /// <summary>
        /// Guardian thread that runs GuardConnection; it keeps looping only while
        /// _isConnectionActual is true.
        /// </summary>
        private System.Threading.Thread _connectionGuardian;
        private bool _isConnectionActual;

        internal ConnectionInfo _connectionInfo;

        private FlatParams _diagnosticParams;
        private FlatParams _directInputParams;
        /// <summary>
        /// Shared converter configuration; SessionTime is overwritten by CheckMode() and only
        /// swapped temporarily by CheckMode(mode, analysisTime).
        /// </summary>
        internal readonly MSConfig _msdConfig = new MSConfig();
        private readonly AlarmParamsWatcher _alarmParamsWatcher = new AlarmParamsWatcher();
        private FlatParams _alarmParams;
        internal const string MsdDeviceName = "MSD";
        /// <summary>
        /// Allowed difference in degrees between a measured temperature and its setpoint before the
        /// parameter is flagged Wrong.
        /// </summary>
        private const double TemperatureTolerance = 2;
        private readonly List<ParamPropertyWrapper> _diagnosticFixedParams = new List<ParamPropertyWrapper>();
        private readonly List<ParamPropertyWrapper> _directInputFixedParams = new List<ParamPropertyWrapper>();
        private readonly List<ParamPropertyWrapper> _configParams = new List<ParamPropertyWrapper>();
        /// <summary>
        /// During shutdown, an ion source or transfer line temperature above this value flags the
        /// parameter Wrong.
        /// </summary>
        private const double ShutDownMaxTemp = 120;
        internal A4MSDSettings _msdSettings;
        /// <summary>
        /// Stage seen in the previous diagnostic frame, used to detect the Scanning to Stopped
        /// transition for ExternalStart.
        /// </summary>
        private Stage _lastStage;
        private MsdCountersProcessor _countersProcessor;
        internal DeviceMethod _deviceMethod;
        private const string MsdModeControlProperty = "MsdModeControl";
        private bool _isVaccumInterLockPresent;
        private bool _vacuumInterLockOn;
        private bool _isVacuumInterlockStarted;
        private bool _isTuneFaulted;
        /// <summary>
        /// Newest method built by RunMethod; a queued worker whose method is no longer this one
        /// drops its transfer.
        /// </summary>
        private Method _lastMethod;
        /// <summary>
        /// Set by overheating or dynode alerts and cleared only when the user closes the message;
        /// while true, the RunMethod worker keeps waiting.
        /// </summary>
        private bool _multiplierOverheating;
        /// <summary>
        /// Static, so it is shared by every instance and built once from the ParamInfos of the
        /// first instance that raises diagnostics.
        /// </summary>
        private static Param _msdParam;

        public MsdProcessor(Instrument instrument)
        {
            // Starts signaled so that nothing waiting on it blocks before the first RunMethod
            // resets it.
            MethodTransferred = new ManualResetEvent(true);
            _instrument = instrument;
        }

        /// <summary>
        /// Disconnect stops the guardian loop and normally disposes and clears _msd through
        /// OnDisconnected; the dispose below runs only if that did not reach the point where _msd
        /// is cleared.
        /// </summary>
        public void Dispose()
        {
            Disconnect();
            if (_msd != null) _msd.Dispose();
        }

        /// <summary>
        /// Makes bindings to MsdModeControl read Mode again.
        /// </summary>
        public void ResetModeControl()
        {
            RaisePropertyChanged(MsdModeControlProperty);
        }

        public bool IsMethodTransferedAtLeastOnce { get; private set; }

        #region DirectInput
    
        public bool IsDirectInput => _msd != null && _msd.DirectInput != null;

        #endregion


        #region Vacuum

        public bool IsChemicalIonizationModule
        {
            get
            {
                // Works on a local copy so that a disconnect clearing _msd between the null check
                // and the flag read cannot cause a null dereference.
                Msd msd = _msd;
                return msd != null && msd.Diagnostic.Vacuum.Config.HasFlag(DiagnosticReadableVacuumConfig.ChemiIonisationModule);
            }
        }

        public bool IsVaccumInterLockPresent
        {
            get { return _isVaccumInterLockPresent; }
            private set { SetProperty(ref _isVaccumInterLockPresent, value); }
        }

        public bool VacuumInterLockOn
        {
            get { return _vacuumInterLockOn; }
            set { SetProperty(ref _vacuumInterLockOn, value); }
        }

        /// <summary>
        /// Does nothing without a device or when the interlock is already on; the request runs on a
        /// worker thread and failures are only logged. IsVacuumInterlockStarted is driven later by
        /// the roughing valve state in diagnostic frames.
        /// </summary>
        public void StartVacuumInterLock()
        {
            if (_msd == null) return;
            if (VacuumInterLockOn) return;
            PanelThreadHelper.QueueUserWorkItem(() =>
            {
                try
                {
                    _msd.VacuumInterlock();
                }
                catch (Exception ex)
                {
                    EventsLogger.Error(this, ex, "{03435BCD-2DBA-4E10-B4E2-B26DFC2967AB}");
                }
            });
        }

        /// <summary>
        /// Updated in DiagnosticsReaded from the roughing valve bit of each frame.
        /// </summary>
        public bool IsVacuumInterlockStarted
        {
            get { return _isVacuumInterlockStarted; }
            private set { SetProperty(ref _isVacuumInterlockStarted, value); }
        }
        #endregion

        public bool IsConnected => _msd != null && _msd.Status.IsAlive; 

        #region A4MSD

        /// <summary>
        /// True when AnalysisLengthType is 1; this reads _msdSettings, so Mode must have been
        /// assigned.
        /// </summary>
        public bool IsSessionTimeSame => _msdSettings.AnalysisLengthType == 1;

        /// <summary>
        /// The getter converts the stored session time through the current settings; the setter
        /// writes the raw value into _msdConfig.
        /// </summary>
        public double SessionTime
        {
            get
            {
                return _msdSettings.GetAnalysisTime(_msdConfig.SessionTime);
            }

            set
            {
                if (Math.Abs(value) < 0d)
                {
                    return;
                }
                // The write is marshalled to the panel thread, where the other writes to
                // _msdConfig from frame handlers also happen.
                PanelThreadHelper.Invoke(() =>
                {
                    _msdConfig.SessionTime = value;
                });
                
                RaisePropertyChanged(nameof(SessionTime));
            }
        }

        /// <summary>
        /// Same conversion as the SessionTime getter, exposed read-only.
        /// </summary>
        public double MsdSessionTime => _msdSettings.GetAnalysisTime(_msdConfig.SessionTime);

        /// <summary>
        /// Setting an empty or unreadable string does not fail: CreateMsdSettings falls back to
        /// default settings.
        /// </summary>
        public string Mode
        {
            get
            {
                return GetMsdSettingsStr(_msdSettings);
            }
            set
            {
                _msdSettings =  CreateMsdSettings(value);
                RaisePropertyChanged(MsdModeControlProperty);
            }
        }

        /// <summary>
        /// Serializes settings with SaveToBinStream, rewinds, copies the whole stream and returns
        /// it as base64; a null input returns null. CreateMsdSettings reads this form back.
        /// </summary>
        public static string GetMsdSettingsStr(A4MSDSettings settings)
        {
            if (settings == null) return null;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                Rennodex.A4MSD.Data.StoreUtils.MSDSettingsUtils.SaveToBinStream(settings, memoryStream);
                memoryStream.Position = 0;
                byte[] bytes = new byte[memoryStream.Length];
                memoryStream.Read(bytes, 0, bytes.Length);
                return System.Convert.ToBase64String(bytes);
            }
        }

        /// <summary>
        /// Same as GetMsdSettingsStr but serializes through SaveToWriter on a BinaryWriter;
        /// CreateMsdSettingsEx is the reader-based counterpart.
        /// </summary>
        public static string GetMsdSettingsStrEx(A4MSDSettings settings)
        {
            if (settings == null) return null;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                Rennodex.A4MSD.Data.StoreUtils.MSDSettingsUtils.SaveToWriter(settings,new BinaryWriter(memoryStream));
                memoryStream.Position = 0;
                byte[] bytes = new byte[memoryStream.Length];
                memoryStream.Read(bytes, 0, bytes.Length);
                return System.Convert.ToBase64String(bytes);
            }
        }

        /// <summary>
        /// Null or empty input, bad base64 or any load exception all produce
        /// MSDSettingsHelper.DefaultSettings(), so a damaged string silently turns into default
        /// settings.
        /// </summary>
        public static A4MSDSettings CreateMsdSettings(string value)
        {
            if (string.IsNullOrEmpty(value)) return MSDSettingsHelper.DefaultSettings();
            try
            {
                return Rennodex.A4MSD.Data.StoreUtils.MSDSettingsUtils.LoadFromBinStream(new MemoryStream(System.Convert.FromBase64String(value)));
            }
            catch
            {
                return MSDSettingsHelper.DefaultSettings();
            }
        }

        /// <summary>
        /// Reader-based counterpart of CreateMsdSettings with the same fallback to defaults on
        /// empty input or any exception.
        /// </summary>
        public static A4MSDSettings CreateMsdSettingsEx(string value)
        {
            if (string.IsNullOrEmpty(value)) return MSDSettingsHelper.DefaultSettings();
            try
            {
                return Rennodex.A4MSD.Data.StoreUtils.MSDSettingsUtils.LoadFromReader(new BinaryReader(new MemoryStream(System.Convert.FromBase64String(value))));
            }
            catch
            {
                return MSDSettingsHelper.DefaultSettings();
            }
        }

        /// <summary>
        /// Writes the instrument's analysis time into _msdConfig for good, then validates
        /// _deviceMethod, which the last RunMethod or proxy frame built. RunMethod treats a
        /// non-empty result as a reason to cancel.
        /// </summary>
        public string CheckMode()
        {
            _msdConfig.SessionTime = _instrument.GetAnalysisTime();
            return MSDSettingsHelper.CheckDeviceMethod(_deviceMethod, _msdSettings, _msdConfig);
        }

        /// <summary>
        /// Validates a mode string without touching _deviceMethod or _msdSettings: it builds a
        /// throwaway device method and swaps SessionTime in only for the check.
        /// </summary>
        public string CheckMode(string mode, double analysisTime)
        {
            DeviceMethod deviceMethod;
            A4MSDSettings settings = CreateMsdSettings(mode);
            double old = _msdConfig.SessionTime;
            _msdConfig.SessionTime = analysisTime;
            try
            {
                MsdSettingsConverter.CreateMethod(settings, _msdConfig, out deviceMethod);
                return MSDSettingsHelper.CheckDeviceMethod(deviceMethod, settings, _msdConfig);
            }
            finally
            {
                // Restores the previous session time even when the conversion or the check throws.
                _msdConfig.SessionTime = old;
            }
        }

        #endregion

        /// <summary>
        /// Replacing a running guardian clears its loop flag and joins it, so this call can block
        /// until that thread finishes its current sleep or connection attempt (up to the 5 second
        /// pause).
        /// </summary>
        public void Connect(string address, int port)
        {
            try
            {
                // Assigned before the guardian starts because GuardConnection and the
                // connect/disconnect logs read it.
                _connectionInfo = new ConnectionInfo(address, port);

                // остановим, если уже был запущен поток, для того чтобы установить params коннекта на новые
                if (_connectionGuardian != null && _connectionGuardian.IsAlive)
                {
                    _isConnectionActual = false;
                    _connectionGuardian.Join();
                }
                _isConnectionActual = true;

                _connectionGuardian = PanelThreadHelper.StartThread(GuardConnection, "MSDConnectionGuardian", true);
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{93239C8C-242E-4548-8C56-EA27E61DAD3B}");
            }
        }

        public ConnectionInfo ConnectionInfo => _connectionInfo;

        #region run method

        /// <summary>
        /// Rebuilds the method's segment list from the packet in place and returns the same
        /// instance; begin times and durations arrive in 10 µs units and go through MsdTimeHelper.
        /// </summary>
        private Method CorrectMsdMethod(Method method, Panel.MSD.MethodPacket packet)
        {
            method.Segments.Clear();
            foreach (Panel.MSD.MethodSegment segment in packet.Segments)
            {
                var addSegment = new MethodSegment
                {
                    BeginTime = TimeSpan.FromMinutes(MsdTimeHelper.ToNormalTimeMinutes(segment.BeginTime10us)),
                    EmissionCurrent = segment.EmissionCurrent,
                    Gain = segment.DetectorGain,
                    IsCatodeOn = segment.IsCatodeOn
                };
                method.Segments.Add(addSegment);
                foreach (Panel.MSD.MethodScan scan in segment.Scans)
                {
                    // Each scan keeps the Q1 mass range and tune key; IsNegativeIons is set only
                    // when IonizationPolarity equals 45.
                    addSegment.Scans.Add(new Rennodex.Msd.Communication.Scanning.MethodScan
                                             {
                                                 IsNegativeIons = scan.IonizationPolarity == 45,
                                                 TuneKey = scan.TuneKey.GetString(),
                                                 Duration = MsdTimeHelper.ToNormalTimeSeconds(scan.Duration10us),
                                                 IsSim = scan.IsSim,
                                                 MaxMass = scan.MassesQ1.Max,
                                                 MinMass = scan.MassesQ1.Min
                                             });
                }
            }
            return method;
        }

        /// <summary>
        /// Returns null when there is no device or when the transfer was queued, and returns the
        /// check message when validation fails; the transfer itself finishes asynchronously and is
        /// signalled through MethodTransferred.
        /// </summary>
        public string RunMethod(bool isChromatographPresent)
        {
            if (_msd == null) return null;
            // Rebuilds _deviceMethod from the current settings; storing the new method in
            // _lastMethod marks it as the only request whose worker may still send.
            Method method = MsdSettingsConverter.CreateMethod(_msdSettings, _msdConfig, out _deviceMethod);
            _lastMethod = method;

            string reason = CheckMode();
            if (!string.IsNullOrEmpty(reason))
            {
                EventsLogger.Info(this, "Передача метода МСД отменена из-за: {0}", reason);
                MessageHelper.ShowMessage(reason);
                return reason;
            }
            EventsLogger.Debug(this, "RunMethod+");
            // Reset before the work is queued so that waiters block until this request's worker
            // reaches its finally block.
            MethodTransferred.Reset();
            // A shutting-down device is re-initialized on a separate work item; the worker below
            // waits until the stage leaves ShuttingDown.
            if (_msd.Status.Stage == Stage.ShuttingDown)
            {
                PanelThreadHelper.QueueUserWorkItem(() => _msd.Initialize());
            }
            PanelThreadHelper.QueueUserWorkItem(() =>
                                                    {
                                                        EventsLogger.Debug(this, "Async RunMethod+");
                                                        try
                                                        {
                                                            // Waits for a stage that can accept a method and for
                                                            // no overheating lock; the third argument ends the
                                                            // wait once the device is no longer connected, and a
                                                            // false result abandons the transfer silently.
                                                            bool result = WaitHelper.Wait(() => _msd != null
                                                                        && (_msd.Status.Stage != Stage.None
                                                                            && _msd.Status.Stage != Stage.Initializing
                                                                            && _msd.Status.Stage != Stage.Stopped
                                                                            && _msd.Status.Stage != Stage.ShuttingDown
                                                                            && !_multiplierOverheating), 1000,
                                                                                  () => !IsConnected);
                                                            if(!result) return;
                                                            if (_msd == null)
                                                            {
                                                                EventsLogger.Info(this, "RunMethod не выполнился так как МСД отключился.");
                                                                return;
                                                            }

                                                            // Locking on the device serializes overlapping
                                                            // workers; the _lastMethod check inside the lock
                                                            // drops any request superseded by a later RunMethod.
                                                            lock (_msd)
                                                            {
                                                                if (_lastMethod != method) return;
                                                                // The running method is stopped before tuning or
                                                                // sending a new one.
                                                                _msd.StopMethod(true);
                                                                _isTuneFaulted = false;
                                                                //сначала выполняем настройку.
                                                                if (TemperatureControl && !_msd.CheckMethod(method, TemperatureDelta))
                                                                {
                                                                    _tune.Reset();
                                                                    EventsLogger.Info(this, "Включена компенсация температурного дрейфа и температура не прошла проверку. Запускаем настройку.");

                                                                    // Removing before adding keeps exactly one
                                                                    // subscription even if an earlier run left the
                                                                    // handler attached.
                                                                    QueueExecutor.Instance.OnProgress -= OnTuneProgress;
                                                                    QueueExecutor.Instance.OnProgress += OnTuneProgress;
                                                                    // Finds the queue whose display name equals
                                                                    // TuneName; when none matches, the default pair has
                                                                    // a null Key and the tune is skipped with a log
                                                                    // entry.
                                                                    KeyValuePair<string, string> tuneQueue = QueueStorage.GetNames(_msd).FirstOrDefault(t => t.Value == TuneName);
                                                                    if (tuneQueue.Key != null)
                                                                    {
                                                                        QueueItem[] queue = QueueStorage.LoadAsQueueItems(tuneQueue.Key);
                                                                        QueueExecutor.Instance.IsSkipErrors = false;
                                                                        // The queue stops on errors and runs asynchronously;
                                                                        // WaitOne then blocks here, still inside the device
                                                                        // lock, until OnTuneProgress or OnDisconnected sets
                                                                        // _tune.
                                                                        QueueExecutor.Instance.RunAsync(queue, new QueueState(_msd, _msd.Tunes["<E+>", true], true));
                                                                        _tune.WaitOne();
                                                                    }
                                                                    else
                                                                    {
                                                                        EventsLogger.Info(this, "Компенсация температурного дрейфа не выполнена из за отсутствия настройки {0}.", TuneName);
                                                                    }
                                                                }
                                                                // Unsubscribed on every path, including when no tune
                                                                // was needed.
                                                                QueueExecutor.Instance.OnProgress -= OnTuneProgress;
                                                                // A failed tune step aborts the transfer;
                                                                // MethodTransferred is still set in the finally
                                                                // block.
                                                                if (_isTuneFaulted)
                                                                {
                                                                    EventsLogger.Info(this, "Настройка МСД выполнена с ошибкой");
                                                                    return;
                                                                }
                                                                // After the method, the Mode string goes to the
                                                                // device as UTF-8 proxy bytes; MsdProxyReaded
                                                                // decodes incoming proxy bytes the same way back
                                                                // into Mode.
                                                                bool result1 = _msd.SendMethod(method);
                                                                _msd.Connection.SendProxy(Encoding.UTF8.GetBytes(Mode));
                                                                EventsLogger.Debug(this, "Msd.SendMethod = {0}", result1);
                                                                IsMethodTransferedAtLeastOnce = true;
                                                                
                                                            }
                                                        }
                                                        finally
                                                        {
                                                            // Runs on every exit path, including the early
                                                            // returns, so waiters on MethodTransferred are
                                                            // always released.
                                                            MethodTransferred.Set();    
                                                        }
                                                        
                                                        EventsLogger.Debug(this, "Async RunMethod-");
                                                    });

            EventsLogger.Debug(this, "RunMethod-");
            return null;
        }

        /// <summary>
        /// Handles only terminal phases: a Fail marks the tune as faulted, and only the item
        /// numbered int.MaxValue, the end of the queue, releases the waiting worker. Any other
        /// phase throws ArgumentOutOfRangeException from inside the executor's progress callback.
        /// </summary>
        private void OnTuneProgress(QueueState arg1, IQueueItem<QueueState> arg2, int number, QueueItemPhase phase)
        {
            switch (phase)
            {
                case QueueItemPhase.Fail:
                case QueueItemPhase.Cancel:
                case QueueItemPhase.Successful:
                    if (phase == QueueItemPhase.Fail) _isTuneFaulted = true;
                    if (number == int.MaxValue) _tune.Set();
                    break;
                default:
                    throw new ArgumentOutOfRangeException("phase");
            }
        }

        #endregion

        /// <summary>
        /// Clears the loop flag so the guardian exits after its current sleep, tears down the
        /// device at once, and resets the flag that records a transfer; it does not wait for the
        /// guardian thread.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                _isConnectionActual = false;
                OnDisconnected();
                IsMethodTransferedAtLeastOnce = false;
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{D8A2A9E7-AC73-40CE-81BE-ED5553EB1313}");
            }
        }

        /// <summary>
        /// Asks the device to shut down; RunMethod later re-initializes a device whose stage is
        /// ShuttingDown.
        /// </summary>
        public void StopMsd()
        {
            if(_msd == null) return;
            _msd.Shutdown();
            EventsLogger.Debug(this, "Shutdown MSD");
        }

        public string GetModeText()
        {
            return "";
        }

        /// <summary>
        /// Stops the running method and logs what the device returned.
        /// </summary>
        public void Stop()
        {
            EventsLogger.Debug(this, "Stop+");
            if (_msd == null) return;
            EventsLogger.Debug(this,"Msd.Connection.Stop = {0}", _msd.StopMethod(true));
            EventsLogger.Debug(this, "Stop-");
        }

        public void FinishSave()
        {
        }


        /// <summary>
        /// Starts the analysis on the device only when no gas chromatograph is connected; with one
        /// connected, nothing is sent.
        /// </summary>
        public void Start(bool isGcConnected)
        {
            EventsLogger.Debug(this, "Start+");
            if (_msd == null) return;
            if (!isGcConnected)
            {
                EventsLogger.Debug(this, "Msd.Connection.Start = {0}", _msd.Connection.StartAnalysis(false));
            }
            EventsLogger.Debug(this, "Start-");
        }

        /// <summary>
        /// Maps device stages to panel stages; no device, an unknown stage or any exception while
        /// reading gives Preparing.
        /// </summary>
        public InstrumentStage InstrumentStage
        {
            get
            {
                try
                {
                    Msd msd = _msd;
                    if (msd == null)
                    {
                        return InstrumentStage.Preparing;
                    }

                    // With the Raspberry command-line flag, a cooling error bit shows Warning
                    // unless a tune queue is running.
                    if (CommandLine.Raspberry && msd.Diagnostic.DigitalInOuts.HasFlag(DigitalState.RasberryCoolingError)
                        && !QueueExecutor.Instance.IsRunning)
                        return InstrumentStage.Warning;

                    switch (msd.Status.Stage)
                    {
                        case Stage.None:
                        case Stage.Initializing:
                        case Stage.Vacuuming:
                            return InstrumentStage.Preparing;
                        case Stage.Method:
                            return InstrumentStage.Ready;
                        case Stage.Scanning:
                            return InstrumentStage.Run;
                        case Stage.Stopped:
                            return InstrumentStage.Warning;
                        case Stage.ShuttingDown:
                            return InstrumentStage.Preparing;
                        default:
                            return InstrumentStage.Preparing;
                    }
                }
                catch
                {
                    return InstrumentStage.Preparing;
                }
            }
        }

        public event EventHandler Connected;
        public event EventHandler Disconnected;
        /// <summary>
        /// Raised by the guardian after each failed connection attempt, with null event arguments.
        /// </summary>
        public event EventHandler ConnectionFailed;
        /// <summary>
        /// Raised from DiagnosticsReaded when the external input is set and the device leaves
        /// Scanning for Stopped.
        /// </summary>
        public event EventHandler ExternalStart;

        #region Settings

        /// <summary>
        /// Guards against a null config, although _msdConfig is readonly and initialized at
        /// construction.
        /// </summary>
        public bool IsAdminMode
        {
            get { return _msdConfig != null && _msdConfig.AdminMode; }
            set
            {
                if (_msdConfig == null) return;
                _msdConfig.AdminMode = value;
            }
        }

        public string IsMethodCorrect
        {
            get
            {
                return null;
            }
        }

        #endregion

        #region Init

        protected virtual void RaiseConnected()
        {
            var handler = Connected;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        protected virtual void RaiseDisconnected()
        {
            var handler = Disconnected;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// While connected, the loop only checks once per second; a dead device is torn down, a new
        /// connection is attempted, and each attempt is followed by a 5 second pause before
        /// checking again.
        /// </summary>
        private void GuardConnection()
        {
            while (_isConnectionActual)
            {
                if (_msd != null && _msd.Status.IsAlive)
                {
                    // если уже подключены, спим таймаут и повторим проверку позже
                    Thread.Sleep(1000);
                    continue;
                }

                // A device that has stopped responding is torn down first, which clears _msd and
                // raises Disconnected before a reconnect is tried.
                if(_msd != null && !_msd.Status.IsAlive) OnDisconnected();
                if (!IsConnected && _isConnectionActual)
                {
                    try
                    {
                        EventsLogger.Debug(this, "Connecting MSD {0}:{1}", _connectionInfo.Hostname, _connectionInfo.Port);
                        _msd = new Msd(_connectionInfo, new MsdLogWriter(), true, this);
                        // A connection that cannot identify the device is treated like a socket
                        // failure.
                        if (_msd.Connection.Identify == null) throw new SocketException();
                    }
                    catch (SocketException)
                    {
                        // Both catch blocks dispose a half-built device and clear _msd, so the
                        // OnConnected check below is skipped after a failure.
                        if (_msd != null)
                        {
                            _msd.Dispose();
                            _msd = null;
                        }
                        EventsLogger.Info(this, "Connection to {0}:{1} failed",
                            _connectionInfo.Hostname, _connectionInfo.Port);
                        var handler = ConnectionFailed;
                        if (handler != null) handler(this, null);
                    }
                    catch (Exception ex)
                    {
                        if (_msd != null)
                        {
                            _msd.Dispose();
                            _msd = null;
                        }
                        EventsLogger.Error(this, ex, "{D0D64E40-724D-4483-A7A4-B98D6988376C}");
                        var handler = ConnectionFailed;
                        if (handler != null) handler(this, null);
                    }
                    // Handlers, parameters and settings are wired only after a connection that
                    // survived the identify check.
                    if (_msd != null) OnConnected();
                }
                // Also runs after a successful connect, so the one-second liveness checks begin
                // about 5 seconds later.
                Thread.Sleep(5000);
            }
        }
  
        /// <summary>
        /// Setting _tune first releases a RunMethod worker blocked on a tune queue. Parameter
        /// removal is queued to a worker thread, the handlers attached in OnConnected are detached,
        /// and _msdConfig is marked unfilled so FillSettings must run again.
        /// </summary>
        private void OnDisconnected()
        {
            _tune.Set();
            EventsLogger.Info(this,"Отключаем МСД {0}:{1}.",_connectionInfo.Hostname, _connectionInfo.Port);
            PanelThreadHelper.QueueUserWorkItem( () =>
            {
                for (int i = 0; i < 2; i++) DeleteParams();
            });
            
            DestroyCountersProcessor();
            if (_msd != null)
            {
                _msd.Connection.AlarmsReaded -= AlarmsReaded;
                _msd.Connection.DiagnosticReaded -= DiagnosticsReaded;
                _msd.Connection.DirectInputReaded -= DirectInputReaded;
                _msd.ScanBuilded -= ScanBuilded;
                _msd.Connection.ProxyReaded -= MsdProxyReaded;
                _msd.Status.PropertyChanged -= StatusProp0ertyChanged;
                _msd.Dispose();               
            }
            _msdConfig.SettingsFilled = false;
            _msd = null;

            RaiseDisconnected();
            RaisePropertyChanged(MsdModeControlProperty);
            EventsLogger.Info(this,"МСД отключился {0}:{1}.",_connectionInfo.Hostname, _connectionInfo.Port);
        }

        /// <summary>
        /// Builds a centroid or a profile scan depending on the current device method and passes it
        /// to ScanReceived; conversion errors are logged and the scan is dropped.
        /// </summary>
        private void ScanBuilded(ScanBuilded scan)
        {
            if (scan == null) return;
            try
            {
                if (_deviceMethod.IsCentroid)
                {
                    // Masses and values are parallel arrays taken from the same centroids;
                    // NumScanInClassicMode is one-based, so scan index 0 becomes 1.
                    float[] massess = scan.Centroids.Select(c => c.Mass).ToArray();
                    float[] values = scan.Centroids.Select(c => c.Value).ToArray();
                    var scanning = new CentroidScan
                    {
                        ArX = massess,
                        ArY = values,
                        Number = scan.ScanIndex,
                        NumSegment = (ushort) scan.SegmentIndex,
                        BeginTime = (float) scan.Time.TotalSeconds,
                        NumScanInGroup = (ushort) scan.ScanIndex,
                        NumScanInClassicMode = (short) (scan.ScanIndex + 1),
                        Count = values.Length,
                    };
                    if (ScanReceived != null) ScanReceived(scanning);
                }
                else
                {
                    // A profile scan carries only intensities; StartMass and SamplesPerMass let a
                    // consumer place each sample on the mass axis.
                    var scanning = new ProfileScan
                    {
                        Number = scan.ScanIndex,
                        NumSegment = (ushort) scan.SegmentIndex,
                        BeginTime = (float) scan.Time.TotalSeconds,
                        ArY = scan.Values.Select(v => (float) (v)).ToArray(),
                        NumScanInGroup = (ushort) scan.ScanIndex,
                        NumScanInClassicMode = (short) (scan.ScanIndex + 1),
                        SamplesPerMass = (float) scan.SamplesPerMass,
                        StartMass = (float) scan.MinMass,
                    };
                    if (ScanReceived != null) ScanReceived(scanning);
                }
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{1E0E0775-674B-4365-AE44-2B1992DD33BF}");
            }
        }

        public event Action<IScan> ScanReceived;

        /// <summary>
        /// The first frame after a connect builds the direct-input parameter set and its fixed
        /// parameters and announces IsDirectInput; every frame then refreshes the measured values.
        /// </summary>
        private void DirectInputReaded(DirectInputReadable directInput)
        {
            try
            {
                if (_directInputParams == null)
                {
                    _directInputParams = new FlatParams(new object(), _instrument, MsdDeviceName, 1, "DirectInput", "Measured");
                    CreateDirectInputFixedParams();
                    RaisePropertyChanged("IsDirectInput");
                }
                _directInputParams.Update("Measured");
                PanelThreadHelper.Invoke ( () =>
                {
                    _msdConfig.DirectInputPresent = IsDirectInput;
                    if (IsDirectInput)
                    {
                        // The direct input type is 2 when the heater reports None and 1 for any
                        // other heater state.
                        _msdConfig.DirectInputType =
                            _msd != null && _msd.DirectInput != null && _msd.DirectInput.State != null &&
                            _msd.DirectInput.State.Heater == DirectInputHeater.None ? 2 : 1;
                    }
                });
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{78239213-A4A8-415D-9255-FC9CC56290F8}");
            }
        }

        /// <summary>
        /// Per-frame handler that drives most of the panel state: overheat handling, lazy parameter
        /// creation, external start detection, alarm parameters, vacuum interlock follow-up and the
        /// diagnostics packet.
        /// </summary>
        private void DiagnosticsReaded(DiagnosticReadable diagnostic)
        {
            try
            {
                Msd msd = _msd;
                if (msd == null) return;
                RaisePropertyChanged("CathodeOneActivity");
                RaisePropertyChanged("CathodeTwoActivity");
                lock (this)
                {
                    // Multiplier overheating is acted on only while Stopped;
                    // _multiplierOverheating stays set until the message is closed, which keeps
                    // RunMethod workers waiting.
                    if (msd.Alerts.HasFlag(Alerts.MultiplierOverheating) && msd.Status.Stage == Stage.Stopped)
                    {
                        _multiplierOverheating = true;
                        msd.StopMethod(false);

                        PanelLog.ErrorMessage("MultiplierOverheating");
                        MessageHelper.ShowMessage("MultiplierOverheating", Ph.P(), () => { _multiplierOverheating = false; });
                    }
                    // Dynode overcurrent acts in any stage and also cancels a running tune queue,
                    // ignoring any failure of that cancel.
                    if (msd.Alerts.HasFlag(Alerts.DynodeOvercurrent))
                    {
                        _multiplierOverheating = true;
                        try
                        {
                            QueueExecutor.Instance.Cancel();
                        }
                        catch
                        {
                        }
                        msd.StopMethod(false);
                        PanelLog.ErrorMessage("DynodeOvercurrent");
                        MessageHelper.ShowMessage("DynodeOvercurrent", Ph.P(), () => { _multiplierOverheating = false; });
                    }


                    // _configParams is cleared by DeleteParams, so the config parameters are
                    // rebuilt on the first frame after each reconnect.
                    if (_configParams.Count == 0) CreateConfigParams();

                    // OnConnected clears this set, so it is rebuilt from the first frame of each
                    // connection; it covers both the diagnostic and the status objects.
                    if (_diagnosticParams == null)
                    {
                        _diagnosticParams = new FlatParams(
                            new {Diagnostic = diagnostic, Status = msd.Status}, _instrument,
                            MsdDeviceName, 1, "", "Measured");
                        CreateDiagnosticFixedParams();
                    }
                }

                // External start fires only on the frame where the stage has just moved from
                // Scanning to Stopped while the External input bit is set.
                if ((msd.Diagnostic.DigitalInOuts
                        & DigitalState.External) == DigitalState.External &&
                    _lastStage == Stage.Scanning &&
                    msd.Status.Stage == Stage.Stopped)
                {
                    RaiseExternalStart();
                }
                _lastStage = msd.Status.Stage;
                _diagnosticParams.Update("Measured");
                RaiseDiagnosticsUpdated(_diagnosticParams.Concat(_diagnosticFixedParams).Concat(_directInputFixedParams).ToArray());
                if (msd.Status.Stage == Stage.Initializing)
                {
                    UpdateAlarmParam("Initializing");
                }
                if (msd.Status.Stage == Stage.ShuttingDown)
                {
                    // The remaining shutdown time is shown as hours, minutes and seconds, for
                    // example 1 h 5 min 9 s as "01:05:09"; whole days are not included.
                    UpdateAlarmParam("ShuttingDown", string.Format("{0:00}:{1:00}:{2:00}",
                        msd.Status.Duration.Hours,
                        msd.Status.Duration.Minutes,
                        msd.Status.Duration.Seconds));
                }
                UpdateFixedParams();
                IsVaccumInterLockPresent = (diagnostic.Vacuum.Config & DiagnosticReadableVacuumConfig.InterlockValve)
                                           == DiagnosticReadableVacuumConfig.InterlockValve;
                // Checked before IsVacuumInterlockStarted is overwritten: if the previous frame
                // had the roughing valve open and this one has it closed, the method is sent
                // again.
                if (IsVacuumInterlockStarted && (diagnostic.Vacuum.Valves & VacuumValves.Roughing) == 0)
                {
                    RunMethod(false);
                }
                IsVacuumInterlockStarted = (diagnostic.Vacuum.Valves & VacuumValves.Roughing) ==
                    VacuumValves.Roughing;
                // Rechecks _msd because the invoke can run after a disconnect has cleared it.
                PanelThreadHelper.Invoke(() =>
                                             {
                                                 if (_msd == null)
                                                 {
                                                     return;
                                                 }
                                                 _msdConfig.ChemicalIonisationPresent = _msd.Diagnostic.Vacuum.Config.HasFlag(DiagnosticReadableVacuumConfig.ChemiIonisationModule);
                                             });
                // Each alert flag set on the device becomes a Wrong alarm parameter named after
                // the enum value.
                foreach (Alerts alert in Enum.GetValues(typeof (Alerts)).OfType<Alerts>()
                    .Where(msd.Alerts.HasFlag))
                {
                    UpdateAlarmParam(alert.ToString());
                }
                TemperaturesControl(diagnostic);
                // StageChanged is raised for every diagnostic frame as well as on each Stage
                // property change.
                StageChanged?.Invoke();
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{FC5CE632-309E-4CFC-A3E6-14D60AE60BE3}");
            }
        }

        /// <summary>
        /// Only the controller temperature is stored as the alarm value; for example 56 raises
        /// TMPControllerOverheating with 56, while 55 raises nothing.
        /// </summary>
        private void TemperaturesControl(DiagnosticReadable diag)
        {
            if(diag.Tmp.ControllerTemperature > 55) UpdateAlarmParam("TMPControllerOverheating", diag.Tmp.ControllerTemperature);
            if (diag.Tmp.MotorTemperature > 60) UpdateAlarmParam("TMPMotorOverheating");
            if (diag.Temperatures.VcbTemp > 45) UpdateAlarmParam("VacuumBoardOverheating");
            if (diag.Temperatures.McbTemp > 45) UpdateAlarmParam("MainBoardOverheating");
            if (diag.Temperatures.DetTemp > 60) UpdateAlarmParam("RFDetectorOverheating");
            if (diag.Temperatures.GenTemp > 60) UpdateAlarmParam("RFGeneratorOverheating");
        }

        /// <summary>
        /// Gets the parameter through CreateParam, marks it Wrong with an optional measured value,
        /// and hands it to the alarm watcher, whose list DeleteParams later clears from the
        /// instrument.
        /// </summary>
        private void UpdateAlarmParam(string paramName, object value = null)
        {
            ParamPropertyWrapper param = CreateParam(paramName);
            param.Wrong = true;
            param.Measured = value;
            _alarmParamsWatcher.UpdateParam(param);
        }

        /// <summary>
        /// The first alarm frame builds the alarm parameter set; each frame refreshes its Wrong
        /// values and adds an alarm parameter for each state flag that is set.
        /// </summary>
        private void AlarmsReaded(AlarmsReadable alarm)
        {
            try
            {
                if (_alarmParams == null)
                {
                    _alarmParams = new FlatParams(alarm, _instrument, MsdDeviceName, 1, "Alarm", "Measured");
                }
                _alarmParams.Update("Wrong");
                foreach (AlarmsState alarmState in Enum.GetValues(typeof(AlarmsState)).OfType<AlarmsState>()
                    .Where(alarm.State.HasFlag))
                {
                    UpdateAlarmParam(alarmState.ToString());
                }
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{20E046C8-D24E-415B-8926-032453CAF2E9}");
            }
        }

        /// <summary>
        /// Removes every parameter group from the instrument and disposes it; the flat sets are not
        /// nulled here because OnConnected resets them before the next frames arrive.
        /// </summary>
        private void DeleteParams()
        {
            _alarmParamsWatcher.Params.ProcessAll(RemoveParam);
            if (_diagnosticParams != null) _diagnosticParams.ProcessAll(RemoveParam);
            if (_alarmParams != null) _alarmParams.ProcessAll(RemoveParam);
            if (_directInputParams != null) _directInputParams.ProcessAll(RemoveParam);
            _configParams.ProcessAll(RemoveParam);
            _configParams.Clear();
            RemoveFixedParams();
        }

        private void RemoveParam(ParamPropertyWrapper param)
        {
            _instrument.RemoveParam(param);
            param.Dispose();
        }
        
        /// <summary>
        /// Resetting the three sets makes the first frames of this connection rebuild them.
        /// Handlers are attached before FillSettings and the counters, and Connected is raised
        /// before Tune is assigned.
        /// </summary>
        private void OnConnected()
        {
            _alarmParams = null;
            _diagnosticParams = null;
			_directInputParams = null;
            EventsLogger.Info(this,"МСД подключился {0}:{1}.",_connectionInfo.Hostname, _connectionInfo.Port);
            _msd.Connection.AlarmsReaded += AlarmsReaded;
            _msd.Connection.DiagnosticReaded += DiagnosticsReaded;
            _msd.Connection.DirectInputReaded += DirectInputReaded;
            _msd.ScanBuilded += ScanBuilded;
            _msd.Connection.ProxyReaded += MsdProxyReaded;
            _msd.Status.PropertyChanged += StatusProp0ertyChanged;
            FillSettings();
            CreateCounters(_msd);
            RaiseConnected();
            Tune tune = _msd.Tunes["<E+>", true];
            // Without a stored tune under the "<E+>" key, an empty tune carrying only the device
            // serial is used.
            if (tune == null)
            {
                tune = new Tune { InstrumentId = _msd.Connection.Identify.SerialId };
            }
            Tune = tune;
            ScanNowFake = new ScanNowFake();
        }

        public Tune Tune { get; set; }
        public ScanNowFake ScanNowFake { get; private set; }

        /// <summary>
        /// Forwards only changes of the Stage property.
        /// </summary>
        private void StatusProp0ertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Stage") return;
            StageChanged?.Invoke();
        }

        
        public event Action StageChanged;


        /// <summary>
        /// Incoming proxy bytes are taken as a Mode string, so they replace _msdSettings and
        /// _deviceMethod, and the rebuilt method is sent back without the CheckMode validation that
        /// RunMethod applies.
        /// </summary>
        private void MsdProxyReaded(ProxyReadable readeble)
        {
            Mode = Encoding.UTF8.GetString(readeble.Bytes);
            Method test = MsdSettingsConverter.CreateMethod(_msdSettings, _msdConfig, out _deviceMethod);
            _msd.SendMethod(test, true);

            MethodReceived?.Invoke(this);
        }

        public event Action<MsdProcessor> MethodReceived;

        /// <summary>
        /// Installs the callbacks that MSConfig uses for tune defaults, dialogs, messages, profile
        /// storage and scan durations, then fills the four tune lists on the panel thread; errors
        /// are only logged.
        /// </summary>
        private void FillSettings()
        {
            try
            {
                TuneStorage tunes = _msd.Tunes;
                _msdConfig.Converter = param =>
                {
                    #region Converter
                    ConverterResult result;
                    try
                    {
                        // The converter uses the tune storage captured here; with no FileName it
                        // picks the last tune key for the given ionization and polarity, and any
                        // failure yields ConverterResult.Default().
                        Tune tune = tunes[string.IsNullOrEmpty(param.FileName)
                                              ? LastTune.GetKey(param.IonizationType == 2, param.PolarityType == 2)
                                              : param.FileName, true];
                        result = new ConverterResult
                                     {
                                         DefEmmissionCurrent = (int)tune.EmissionCurrent,
                                         DefGain = tune.DetectorGain,
                                         DefMultiplierVoltage = double.NaN
                                     };
                    }
                    catch 
                    {
                        result = ConverterResult.Default();
                    }
                    return result;
   
                    #endregion
                };
                _msdConfig.ShowProjectDialog = ProjectWindowHelper.ShowProjectDialog;
                _msdConfig.ShowMessage = s => MessageHelper.ShowMessage(s);
                _msdConfig.LoadValue = name => ProfileStorage.Instance[name];
                _msdConfig.StoreValue = (name, value) => ProfileStorage.Instance[name] = value;
                _msdConfig.ShowParams = ProjectWindowHelper.EditParams;
                _msdConfig.ScanConverter = value => RealScan.GetDuration(value.MinMass, value.MaxMass, value.ScanLength, value.FastScan);
                _msdConfig.CancelWithProgress = MessageHelper.CancelWithProgress;
                PanelThreadHelper.Invoke(() => _msdConfig.FillSettings(GetCollection(tunes, "<E+>"),
                                                           GetCollection(tunes, "<E->"),
                                                           GetCollection(tunes, "<C+>"),
                                                           GetCollection(tunes, "<C->")));
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{7FD50953-B531-4F66-A507-BB7D2FCF1613}");
            }
        }

        public ManualResetEvent MethodTransferred { get; private set; }

        /// <summary>
        /// Returns an empty entry first, then the matching tune keys newest first; with matching
        /// tunes A stamped later than B the list is "", A, B.
        /// </summary>
        private static IEnumerable<string> GetCollection(TuneStorage storage, string key)
        {
            return new[] {string.Empty}.Concat(storage.TuneInfos.OrderByDescending(t => t.Value.TimeStamp).Where(
                                                   LastTune.GetPredicate(key)).Select(a => a.Key));
        }

        /// <summary>
        /// Getters capture the diagnostic, status and pump objects of the current device and read
        /// them each time the parameters are notified; the list is cleared first so a rebuild does
        /// not duplicate entries.
        /// </summary>
        private void CreateDiagnosticFixedParams()
        {
            var msd = _msd;
            if (msd == null) return;
            var diagnostic = msd.Diagnostic;
            var status = msd.Status;
            var pump = msd.TurboMolecularPump;
            if (msd.Diagnostic == null || status == null || pump == null) return;

            _diagnosticFixedParams.Clear();
            var ionSourceTemp = CreateParam("SourceTemperature");
            ionSourceTemp.MeasuredGetter = () => diagnostic.Temperatures.SrcTemp;
            ionSourceTemp.ControlledGetter = () =>
            {
                // The setpoint is reported only while a method is loaded, 0 during shutdown and
                // null otherwise.
                return IsMsdHasMethod(status.Stage) ? _msdSettings.IonSourceTemp : status.Stage == Stage.ShuttingDown ? 0 : null;
            };
            // With a method loaded at setpoint 250, a reading of 253 differs by 3 and is Wrong,
            // while 251.5 is not; during shutdown the reading is Wrong while above 120.
            ionSourceTemp.WrongGetter = () => (status.Stage == Stage.ShuttingDown && diagnostic.Temperatures.SrcTemp > ShutDownMaxTemp) || (IsMsdHasMethod(status.Stage) && Math.Abs(diagnostic.Temperatures.SrcTemp - _msdSettings.IonSourceTemp) > TemperatureTolerance);
            _diagnosticFixedParams.Add(ionSourceTemp);
            var transferLineTemperature = CreateParam("TransferlineTemperature");
            transferLineTemperature.MeasuredGetter = () => diagnostic.Temperatures.LinTemp;
            transferLineTemperature.ControlledGetter = () =>
            {
                return IsMsdHasMethod(status.Stage) ? _msdSettings.TransferLineTemp : status.Stage == Stage.ShuttingDown ? 0 : null;
            };
            transferLineTemperature.WrongGetter = () => (status.Stage == Stage.ShuttingDown && diagnostic.Temperatures.LinTemp > ShutDownMaxTemp) || (IsMsdHasMethod(status.Stage) && Math.Abs(diagnostic.Temperatures.LinTemp - _msdSettings.TransferLineTemp) > TemperatureTolerance);
            _diagnosticFixedParams.Add(transferLineTemperature);

            // Reports 1 when the vacuum state says the high-pressure sensor is present and 0
            // otherwise.
            var energyMode = CreateParam("HighPressureSensorEnabled");
            energyMode.MeasuredGetter = () =>
            {
                return diagnostic.Vacuum.State.HasFlag(DiagnosticReadableVacuumState.TcaHighSensorIsPresent) ? 1 : 0;
            };
            _diagnosticFixedParams.Add(energyMode);

            var pumpRotationPercent = CreateParam("PumpRotationPercent");
            pumpRotationPercent.MeasuredGetter = () => pump.RotationPercent;
            pumpRotationPercent.ControlledGetter = () => status.Stage == Stage.ShuttingDown ? 0 : null;
            // During shutdown any rotation above 1 percent is Wrong; outside shutdown a rotation
            // below 80 percent is Wrong, so 75 percent while running is flagged.
            pumpRotationPercent.WrongGetter = () => (status.Stage == Stage.ShuttingDown && Math.Abs(pump.RotationPercent) > 1) || (Math.Abs(pump.RotationPercent) < 80 && !(status.Stage == Stage.ShuttingDown));
            _diagnosticFixedParams.Add(pumpRotationPercent);

            var pumpName = CreateParam("PumpName");
            pumpName.MeasuredGetter = () => pump.Name;
            _diagnosticFixedParams.Add(pumpName);

            var pumpVersion = CreateParam("PumpVersion");
            pumpVersion.MeasuredGetter = () => pump.Version;
            _diagnosticFixedParams.Add(pumpVersion);

            var diffusionPumpTemperature = CreateParam("DiffusionPumpTemperature");
            // This parameter has only a Wrong value: it is flagged when a diffusion pump is
            // present but off and no turbo pump is configured.
            diffusionPumpTemperature.WrongGetter = () => !diagnostic.Vacuum.State.HasFlag(DiagnosticReadableVacuumState.DifforPumpIsOn) && diagnostic.Vacuum.State.HasFlag(DiagnosticReadableVacuumState.DifforPumpIsPresent)
                    && !diagnostic.Vacuum.Config.HasFlag(DiagnosticReadableVacuumConfig.TurboPump);
            _diagnosticFixedParams.Add(diffusionPumpTemperature);

            var CiPresent = CreateParam("CiPresent");
            // True only with the CI module present, a non-zero reagent gas type and IonizationType
            // 2.
            CiPresent.MeasuredGetter = () => diagnostic.Vacuum.Config.HasFlag(DiagnosticReadableVacuumConfig.ChemiIonisationModule)
                                          && _msdSettings.GasReagentType != 0 
                                          && _msdSettings.IonizationType == 2;
            _diagnosticFixedParams.Add(CiPresent);

            var CiGasFlow = CreateParam("CiGasFlow");
            // Converts the CI flow feedback voltage to a gas flow through the selected reagent
            // type.
            CiGasFlow.MeasuredGetter = () => ((GasReagent)_msdSettings.GasReagentType).Voltage2GasFlow(diagnostic.Voltages.CiFlowFb);
            _diagnosticFixedParams.Add(CiGasFlow);

            var TurboPumpPresent = CreateParam("TurboPumpPresent");
            TurboPumpPresent.MeasuredGetter = () => diagnostic.Vacuum.Config.HasFlag(DiagnosticReadableVacuumConfig.TurboPump) ? 1 : 0;
            _diagnosticFixedParams.Add(TurboPumpPresent);

        }

        /// <summary>
        /// Binds three assigned parameters to properties persisted in the instrument settings, so
        /// edits in the parameter view change those properties.
        /// </summary>
        private void CreateConfigParams()
        {
            var temperatureDelta = CreateParam("TemperatureControl");
            temperatureDelta.AssignedGetter = () => TemperatureControl;
            temperatureDelta.AssignedSetter = o => TemperatureControl = (bool)o;
            _configParams.Add(temperatureDelta);

            var delta = CreateParam("TemperatureDelta");
            delta.AssignedGetter = () => TemperatureDelta;
            delta.AssignedSetter = o => TemperatureDelta = (double)o;
            _configParams.Add(delta);

            var tuneFileName = CreateParam("TuneName");
            tuneFileName.AssignedGetter = () => TuneName;
            tuneFileName.AssignedSetter = o => TuneName = o == null ? "" : o.ToString();
            _configParams.Add(tuneFileName);
        }

        /// <summary>
        /// Stored as text in the instrument settings; a missing or unparsable value reads as false.
        /// </summary>
        public bool TemperatureControl
        {
            get
            {
                bool result = false;
                return Boolean.TryParse(_instrument.Settings["MsdTemperatureControl"], out result) && result;
            }
            set
            {
                _instrument.Settings["MsdTemperatureControl"] = value.ToString();
                RaisePropertyChanged(TemperatureControlPropertyName);
            }
        }

        /// <summary>
        /// Parsed and written with the invariant culture, so "1.5" reads as 1.5 on any locale; an
        /// unparsable value reads as 0.
        /// </summary>
        public double TemperatureDelta
        {
            get
            {
                double result = 0.0;
                if (!Double.TryParse(_instrument.Settings["MsdTemperatureDelta"], NumberStyles.Any,
                                    CultureInfo.InvariantCulture, out result))
                    return 0.0;
                return result;
            }
            set
            {
                _instrument.Settings["MsdTemperatureDelta"] = value.ToString(CultureInfo.InvariantCulture);
                RaisePropertyChanged("TemperatureDelta");
            }
        }

        /// <summary>
        /// The raw setting, which may be null; RunMethod compares it with the tune queue names.
        /// </summary>
        public string TuneName
        {
            get
            {
                return _instrument.Settings["MsdTuneName"];
            }
            set
            {
                _instrument.Settings["MsdTuneName"] = value;
                RaisePropertyChanged(TuneNamePropertyName);
            }
        }

        /// <summary>
        /// Stages in which a method is loaded, whether idle, stopped or scanning.
        /// </summary>
        private bool IsMsdHasMethod(Stage stage)
        {
            return stage == Stage.Method || stage == Stage.Stopped ||
                   stage == Stage.Scanning;
        }

        /// <summary>
        /// Getters guard a missing state and report 0; the target value is hidden under a
        /// SurgeCurrent error, and Warmup marks the state parameter Wrong.
        /// </summary>
        private void CreateDirectInputFixedParams()
        {
            if (_msd == null || _msd.DirectInput == null) return;
            try
            {
                _directInputFixedParams.Clear();
                var directInput = _msd.DirectInput;
                var heater = CreateParam("DirectInputType");
                heater.MeasuredGetter = () => directInput == null || directInput.State == null ? 0 : (int)directInput.State.Heater;
                _directInputFixedParams.Add(heater);

                var value = CreateParam("DirectInputValue");
                value.MeasuredGetter = () => directInput == null || directInput.State == null ? 0d : directInput.State.ActualValue;
                value.ControlledGetter = () => directInput != null && directInput.State != null && directInput.State.Error != DirectInputError.SurgeCurrent ? directInput.State.TargetValue : null;
                _directInputFixedParams.Add(value);

                var status = CreateParam("DirectInputState");
                status.MeasuredGetter = () => directInput == null || directInput.State == null ? 0 : (int)directInput.State.Error;
                status.WrongGetter = () => directInput != null && directInput.State != null && directInput.State.Error == DirectInputError.Warmup;
                _directInputFixedParams.Add(status);
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{F6DE3012-F67E-4871-ADA1-1C8DBA85B457}");
            }
        }

        /// <summary>
        /// The name goes through ParamNameCorrector and is registered under the MSD device, number
        /// 1; the factory lambda supplies the wrapper type the instrument creates.
        /// </summary>
        private ParamPropertyWrapper CreateParam(string parameterName)
        {
            string correctName = ParamNameCorrector.CorrectName(parameterName);
            return _instrument.AddParam(MsdDeviceName, 1, correctName, (devName, devNumber, peramName, paramInfo) => new ParamPropertyWrapper(devName, devNumber, peramName, paramInfo, _instrument));
        }

        /// <summary>
        /// Removes the fixed parameters from the instrument but leaves both lists filled; the
        /// Create methods clear them when they rebuild.
        /// </summary>
        private void RemoveFixedParams()
        {
            _diagnosticFixedParams.Concat(_directInputFixedParams).ToArray()
                .ProcessAll(RemoveParam);
        }

        /// <summary>
        /// Notifies Measured, Controlled and Wrong so bindings run the getters again; it iterates
        /// over a copy of the two lists.
        /// </summary>
        private void UpdateFixedParams()
        {
            foreach (ParamPropertyWrapper p in _diagnosticFixedParams.Concat(_directInputFixedParams).ToArray())
            {
                p.NotifyParamPropertyChanged(new[] { "Measured", "Controlled", "Wrong" });
            }
        }

        protected virtual void RaiseExternalStart()
        {
            var handler = ExternalStart;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns null when either the device or its connection is missing.
        /// </summary>
        private Rennodex.Msd.Communication.Frames.IdentifyReadable GetIdentify()
        {
            Msd msd = _msd;
            if (msd == null) return null;
            TypedConnection connection = msd.Connection;
            if (connection == null) return null;
            return connection.Identify;
        }

        /// <summary>
        /// Null when no identification or no serial is available; embedded NUL characters are
        /// removed.
        /// </summary>
        public string Serial
        {
            get
            {
                Rennodex.Msd.Communication.Frames.IdentifyReadable identify = GetIdentify();
                if (identify == null) return null;
                if (string.IsNullOrEmpty(identify.SerialId)) return null;
                return identify.SerialId.Replace("\0", "");
            }
        }

        /// <summary>
        /// Returns null when there is no identification or its SerialId is empty; otherwise it
        /// returns SoftVersion with NUL characters removed.
        /// </summary>
        public string Version
        {
            get
            {
                Rennodex.Msd.Communication.Frames.IdentifyReadable identify = GetIdentify();
                if (identify == null) return null;
                if (string.IsNullOrEmpty(identify.SerialId)) return null;
                return identify.SoftVersion.Replace("\0", "");
            }
        }

        /// <summary>
        /// The counters processor exists only between OnConnected and OnDisconnected.
        /// </summary>
        public IMsdCounters Counters => _countersProcessor.Counters;

        /// <summary>
        /// Reads true without a device or diagnostics, and also when the two-cathodes bit is clear.
        /// The setter stops a running method, toggles ShutdownFilament in a copy of the
        /// configuration, sends it, and runs the method again if one was stopped.
        /// </summary>
        public bool CathodeOneActivity
        {
            get
            {
                return _msd == null || _msd.Diagnostic == null ||
                       !_msd.Diagnostic.DigitalInOuts.HasFlag(DigitalState.TwoCathodesEnabled);
            }
            set
            {
                if (_msd != null)
                {
                    bool stopped = _msd.Status.Stage == Stage.Scanning || _msd.Status.Stage == Stage.Method;
                    if (stopped) _msd.StopMethod(true);
                    ConfigurationWritable conf = new ConfigurationWritable().CopyFrom(_msd.Connection.Configuration);
                    if (value)
                    {
                        conf.Params &= ~ConfigurationParams.ShutdownFilament;
                    }
                    else
                    {
                        conf.Params |= ConfigurationParams.ShutdownFilament;
                    }
                    _msd.Connection.SendConfiguration(conf, true);
                    if (stopped) RunMethod(false);
                }
                RaisePropertyChanged("CathodeOneActivity");
                RaisePropertyChanged("CathodeTwoActivity");
            }
        }

        /// <summary>
        /// Always the inverse of CathodeOneActivity, which stores the state.
        /// </summary>
        public bool CathodeTwoActivity
        {
            get { return !CathodeOneActivity; }
            set { CathodeOneActivity = !value; }
        }

        /// <summary>
        /// Requires a connection, because _countersProcessor is null otherwise.
        /// </summary>
        public void UpdateCounters()
        {
            _countersProcessor.UpdateCounters();
        }

        public event Action<ArraySegment<byte>> DiagnosticsUpdated;

        public object Msd => _msd;

        #region Counters
        private void CreateCounters(Msd msd)
        {
            _countersProcessor = new MsdCountersProcessor(msd);
        }

        private void DestroyCountersProcessor()
        {
            if (_countersProcessor == null) return;
            _countersProcessor.Dispose();
            _countersProcessor = null;
        }
        #endregion
        /// <summary>
        /// Writes a shared Type parameter with Assigned 1 as the Multiple header, then each
        /// parameter, into the reused buffer; only bytes up to the write position are packed,
        /// because the buffer can still hold longer data from an earlier frame. Nothing is written
        /// when there are no subscribers.
        /// </summary>
        protected virtual void RaiseDiagnosticsUpdated(ICollection<Param> @params)
        {
            Param msdParram = _msdParam ?? (_msdParam = new Param(MsdDeviceName, 1, "Type", _instrument.ParamInfos)
                                                            {
                                                                Assigned = 1
                                                            });
            var handler = DiagnosticsUpdated;
            if (handler == null) return;

            _diagnosticsBuffer.Position = 0;
            _paramWriter.Write(msdParram, ParamType.Multiple, _diagnosticsBuffer);
            foreach (Param param in @params.ToArray())
            {
                _paramWriter.Write(param, ParamType.None, _diagnosticsBuffer);
            }
            handler(_frameProcessor.CreatePacket(_diagnosticsBuffer.GetBuffer().Take((int)_diagnosticsBuffer.Position)));
        }

        /// <summary>
        /// IEvent members forward to these settable delegates and do nothing when one is not
        /// assigned.
        /// </summary>
        public Action<uint, uint[]> OnInitLayout { get; set; }
        public void InitLayout(uint col, params uint[] indexes)
        {
            OnInitLayout?.Invoke(col, indexes);
        }

        public Action<uint, string, string, string> OnInitGraph { get; set; }
        public void InitGraph(uint layoutIndex, string labelX, string labelY, string header)
        {
            OnInitGraph?.Invoke(layoutIndex, labelX, labelY, header);
        }

        public Action<uint, bool, GraphSeq[]> OnUpdateGraph { get; set; }
        public void UpdateGraph(uint layoutIndex, bool append, params GraphSeq[] seqs)
        {
            OnUpdateGraph?.Invoke(layoutIndex, append, seqs);
        }

        public Action<uint, string[]> OnInitTable { get; set; }
        public void InitTable(uint layoutIndex, params string[] headers)
        {
            OnInitTable?.Invoke(layoutIndex, headers);
        }

        public Action<uint, bool, TableCell[]> OnUpdateTable { get; set; }
        public void UpdateTable(uint layoutIndex, bool append, params TableCell[] cells)
        {
            OnUpdateTable?.Invoke(layoutIndex, append, cells);
        }
        
        public Action<string, string, string> OnReportGenerated { get; set; }
        public void ReportGenerated(string path, string serial, string timestamp)
        {
            OnReportGenerated?.Invoke(path, serial, timestamp);
        }
        #endregion
    }
}
