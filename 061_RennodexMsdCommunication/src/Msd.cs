/*
 * Keeps the state of one detector in step with the frames its TypedConnection raises. Diagnostic
 * frames drive MsdStatus, and electrometer frames feed a ScanBuilder. A timer marks the detector
 * dead when frames stop. The constructor wires every handler before reading Identify; only when
 * Identify is present does it load the per-serial tunes, config, flash and pump. Sending a method
 * fills in missing tunes, resets the builder with that method and sends the composed frame. The
 * waiting variants subscribe a ScanObserver and block on a ManualResetEvent until the builder
 * completes or the timeout runs out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Rennodex.Logger;
using Rennodex.Msd.Communication.Connections;
using Rennodex.Msd.Communication.Frames;
using Rennodex.Msd.Communication.Helpers;
using Rennodex.Msd.Communication.Scanning;
using Rennodex.Msd.Communication.Web;

namespace Rennodex.Msd.Communication
{
    /// <summary>
    /// The detector's state as the periodic frames give it.
    /// </summary>
    public class MsdStatus : NotifyPropertyChanged
    {
        /// <summary>
        /// Undefined until the first diagnostic frame sets a stage.
        /// </summary>
        private Stage _stage = Stage.Undefined;
        private bool _isAlive;
        /// <summary>
        /// Start of the current scanning stage; Duration measures from here.
        /// </summary>
        private DateTime _scanningStart;

        public Stage Stage
        {
            get { return _stage; }
            internal set
            {
                // The start is stamped only on entering Scanning from another stage, so repeated
                // Scanning diagnostics do not restart Duration; it is stamped before the stage
                // changes.
                if (value == Stage.Scanning && _stage != Stage.Scanning) _scanningStart = DateTime.UtcNow;
                SetProperty(ref _stage, value);
            }
        }

        public bool IsAlive
        {
            get { return _isAlive; }
            internal set { SetProperty(ref _isAlive, value); }
        }

        /// <summary>
        /// How long the analysis has run.
        /// </summary>
        public TimeSpan Duration
        {
            // Computed on each read from UtcNow, so it grows while scanning and drops to zero as
            // soon as the stage leaves Scanning.
            get { return Stage == Stage.Scanning ? DateTime.UtcNow - _scanningStart : TimeSpan.Zero; }
        }
    }

    /// <summary>
    /// One mass-spectrometric detector on the network: its connection, state, flash, tunes and settings, and the
    /// methods and scans run on it.
    /// </summary>
    public class Msd : IDisposable, IApp
    {
        /// <summary>
        /// Milliseconds; used both as the timer's first delay and as the longest silence still
        /// counted as alive.
        /// </summary>
        private const int AliveTimeout = 5000;
        private readonly ILogWriter _log;
        private readonly ScanBuilder _scanBuilder;
        private readonly Timer _aliveTimer;
        /// <summary>
        /// Constructor switch, ANDed into the public SendMethod flag and passed on by Reconnect.
        /// </summary>
        private readonly bool _isScanBuildedEventEnabled;
        /// <summary>
        /// The last method sent and its flag are kept so that AnalysisStarting can reset the
        /// builder with them again.
        /// </summary>
        private Method _method;
        private bool _isMethodScanBuildedEventEnabled;

        /// <summary>
        /// Set by the identify of the last detector connected.
        /// </summary>
        public static bool IsElectronicsOld { get; private set; }

        public ConnectionInfo ConnectionInfo { get; private set; }
        public TypedConnection Connection { get; private set; }
        public MsdStatus Status { get; } = new MsdStatus();
        public DiagnosticReadable Diagnostic { get; private set; }
        public FlagsState<Alerts> Alerts { get; private set; }
        public FlagsState<AlarmsState> Alarms { get; private set; }
        public DirectInputReadable DirectInput { get; private set; }
        public TurboMolecularPump TurboMolecularPump { get; private set; }
        public Flash Flash { get; private set; }
        public TuneStorage Tunes { get; private set; }
        public MsdAppConfig AppConfig { get; private set; }
        public IEvent WebEvent { get; private set; }

        /// <summary>
        /// Handlers are stored on the builder itself, so they follow _scanBuilder and not this
        /// object.
        /// </summary>
        public event Action<ScanBuilded> ScanBuilded
        {
            add { _scanBuilder.ScanBuilded += value; }
            remove { _scanBuilder.ScanBuilded -= value; }
        }

        public Msd(ConnectionInfo connectionInfo, ILogWriter log, bool isScanBuildedEventEnabled, IEvent webEvent)
        {
            ConnectionInfo = connectionInfo;
            // A null log falls back to Log.Default, and that log also goes to the connection.
            _log = log ?? Log.Default;
            _isScanBuildedEventEnabled = isScanBuildedEventEnabled;
            WebEvent = webEvent;
            Connection = new TypedConnection(connectionInfo, _log);
            // The builder shares the connection's Context, which Flash also uses.
            _scanBuilder = new ScanBuilder(Connection.Context);
            Connection.DiagnosticReaded += OnDiagnostic;
            // Each frame replaces the property wholesale; nothing is merged with the previous
            // state.
            Connection.AlarmsReaded += frame => Alarms = frame.State;
            Connection.AlertsReaded += frame => Alerts = new FlagsState<Alerts>(frame.State);
            Connection.DirectInputReaded += frame => DirectInput = frame;
            Connection.ElectDataReaded += frame => _scanBuilder.Add(frame, _log);
            Connection.Disconnected += () => Status.IsAlive = false;
            // Each analysis builds its scans from its first frame on.
            Connection.AnalysisStarting += () => _scanBuilder.Reset(_method, _isMethodScanBuildedEventEnabled);
            // First fires after 5000 ms, then every 1000 ms; for example, a connected detector
            // silent for 6 s is marked not alive.
            _aliveTimer = new Timer(_ => Status.IsAlive = Connection.IsConnected && (DateTime.UtcNow - Connection.LastReceived).TotalMilliseconds < AliveTimeout, null, AliveTimeout, 1000);

            // With no Identify the constructor stops here, leaving Diagnostic, Tunes, AppConfig,
            // Flash and TurboMolecularPump null; Reconnect checks this same Identify.
            var identify = Connection.Identify;
            if (identify == null)
            {
                return;
            }
            // Static, so each detector constructed overwrites it.
            IsElectronicsOld = identify.Flags.HasFlag(IdentifyFlags.OldElectronics);
            Status.IsAlive = true;
            Diagnostic = new DiagnosticReadable();
            // Data lives under Instruments/MSD/<serial>, so each detector keeps its own tunes.
            var folder = Path.Combine(Analytic3DataPath.Instruments, "MSD", identify.SerialId);
            Tunes = new TuneStorage(Path.Combine(folder, "Tunes"), identify.SerialId);
            AppConfig = Helpers.AppConfig.Load(new MsdAppConfig(identify.SerialId));
            // The builder gets the same config instance that AppConfig exposes.
            _scanBuilder.MsdAppConfig = AppConfig;
            Flash = new Flash(Connection.ReadFlashPage, Connection.WriteFlashPage, Connection.Context, _log);
            TurboMolecularPump = new TurboMolecularPump(Connection.QueryPump);
            // The first pump query receives the empty DiagnosticReadable made above, since no
            // diagnostic frame has arrived yet.
            TurboMolecularPump.Query(Diagnostic);
        }

        private void OnDiagnostic(DiagnosticReadable diagnostic)
        {
            Diagnostic = diagnostic;
            // Read before the stage is overwritten so that a change from Scanning to any other
            // stage can be seen.
            var wasScanning = Status.Stage == Stage.Scanning;
            Status.Stage = diagnostic.Stage;
            Status.IsAlive = true;
            // The pump is null when Identify failed, so the rotation is only copied when it
            // exists.
            if (TurboMolecularPump != null) TurboMolecularPump.RotationPercent = diagnostic.Vacuum.PumpRotation;
            if (wasScanning && diagnostic.Stage != Stage.Scanning)
            {
                // The end of the analysis: scans held by the filters are flushed.
                _scanBuilder.Add(null, _log);
            }
        }

        /// <summary>
        /// Sends the method; with isScanBuildedEventEnabled the scans it gives are raised as ScanBuilded.
        /// </summary>
        public bool SendMethod(Method method, bool isScanBuildedEventEnabled = true)
        {
            // ScanBuilded is raised only when both the caller and the constructor allow it.
            return SendMethod(method, null, 0, isScanBuildedEventEnabled && _isScanBuildedEventEnabled);
        }

        private bool SendMethod(Method method, Tune tune, int noise, bool isScanBuildedEventEnabled)
        {
            // A null method sends nothing and returns false.
            if (method == null) return false;
            foreach (var scan in method.Scans)
            {
                if (scan.Tune == null)
                {
                    // Scans that already have a tune keep it. Otherwise an explicit tune wins,
                    // then the scan's TuneKey, then LastTune's key for its polarity. Without Tunes
                    // the tune stays null.
                    scan.Tune = tune ?? (Tunes == null ? null : Tunes[string.IsNullOrEmpty(scan.TuneKey) ? LastTune.GetKey(false, scan.IsNegativeIons) : scan.TuneKey, true]);
                }
            }
            // Kept for AnalysisStarting, which resets the builder again when the analysis really
            // starts.
            _method = method;
            _isMethodScanBuildedEventEnabled = isScanBuildedEventEnabled;
            // The builder is reset before the frame goes out, so frames of the new method never
            // mix with the old method's state.
            _scanBuilder.Reset(method, isScanBuildedEventEnabled);
            return Connection.SendMethod(MethodFrameComposer.Compose(method));
        }

        public bool SendMethodAndScan(Method method)
        {
            // The analysis is started only if the method was sent.
            return SendMethod(method) && Connection.StartAnalysis(false);
        }

        /// <summary>
        /// Sends the method (changed by change first), runs it and hands each scan to scanned, numbered in the
        /// whole method, until the analysis ends; false when it fails or does not end within timeout ms.
        /// </summary>
        public bool SendMethodAndScan(Method method, Tune tune, int noise, Action<Method> change, Action<ScanBuilded> scanned, int timeout = 600000)
        {
            // Runs before sending, so its edits reach the frame.
            change?.Invoke(method);
            var ended = new ManualResetEvent(false);
            // Each scan is cloned before renumbering, so the builder's own instance is left
            // untouched. Completion and errors both release the wait.
            var observer = new ScanObserver(scan => scanned?.Invoke(ToMethodScanIndex(method, scan.Clone())), () => ended.Set());
            // Disposing the subscription on every return path detaches the observer once the call
            // ends.
            using (_scanBuilder.Subscribe(observer))
            {
                // False here keeps these scans off the ScanBuilded event; they go only to the
                // observer.
                if (!SendMethod(method, tune, noise, false) || !Connection.StartAnalysis(false))
                {
                    return false;
                }
                // The default of 600000 ms is ten minutes. On a timeout the analysis is stopped
                // before returning false.
                if (!ended.WaitOne(timeout))
                {
                    StopMethod(true);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The scan numbered in the whole method (the scans of the segments before it counted first), as the
        /// tunes that make one segment of each scan read it.
        /// </summary>
        private static ScanBuilded ToMethodScanIndex(Method method, ScanBuilded scan)
        {
            // GetSegmentEndTime(-1) is the first segment's BeginTime. If that is after zero, the
            // builder's segment index counts one leading segment, which is taken off here.
            // Example: the first segment begins at 2 min and SegmentIndex is 2, so the index
            // becomes 1.
            var segmentIndex = scan.SegmentIndex - (method.GetSegmentEndTime(-1) > TimeSpan.Zero ? 1 : 0);
            // Adds the scan counts of all earlier segments, so with 3 scans in segment 0, scan 1
            // of segment 1 becomes 4. Math.Max keeps the leading period at zero.
            scan.ScanIndex += method.Segments.Take(Math.Max(0, segmentIndex)).Sum(segment => segment.Scans.Count);
            return scan;
        }

        /// <summary>
        /// Noise: the standard deviation of the readings of a short scan with the cathode off.
        /// </summary>
        public bool SendMethodAndCalcNoise(out int noise)
        {
            var values = new List<int>();
            // A short mass 10–20 scan of 0.1 s with the cathode off, run 5 times, so the readings
            // hold only noise.
            var method = Method.Create(new MethodScan { MinMass = 10, MaxMass = 20, Duration = 0.1 });
            method.Segments[0].IsCatodeOn = false;
            method.Segments[0].NumRepeats = 5;
            var ended = new ManualResetEvent(false);
            // Raw AdcValues are collected, not the intensities made from them.
            var observer = new ScanObserver(scan => values.AddRange(scan.AdcValues), () => ended.Set());
            noise = 0;
            using (_scanBuilder.Subscribe(observer))
            {
                // The wait here is fixed at 60 s; if it runs out, false is returned without
                // stopping the analysis.
                if (!SendMethod(method, null, 0, false) || !Connection.StartAnalysis(false) || !ended.WaitOne(60000))
                {
                    return false;
                }
            }
            // With no readings, the result is false and noise stays 0.
            if (values.Count == 0) return false;
            var mean = values.Average();
            // Population standard deviation rounded up. Example: readings 0 and 3 give mean 1.5,
            // variance 2.25, deviation 1.5, noise 2.
            noise = (int)Math.Ceiling(Math.Sqrt(values.Average(v => (v - mean) * (v - mean))));
            return true;
        }

        public bool StopMethod(bool isWaiting = true)
        {
            return Connection.Stop();
        }

        /// <summary>
        /// Whether the temperatures reached the method's, within delta degrees.
        /// </summary>
        public bool CheckMethod(Method method, double delta)
        {
            // Null before the first diagnostic or when Identify failed, so the check fails.
            var temperatures = Diagnostic?.Temperatures;
            if (temperatures == null) return false;
            // A NaN temperature is not part of the method and passes. Example: source at 228.5,
            // method at 230, delta 2 passes.
            return (double.IsNaN(method.IonSourceTemperature) || Math.Abs(temperatures.SrcTemp - method.IonSourceTemperature) <= delta)
                && (double.IsNaN(method.TransitionLineTemperature) || Math.Abs(temperatures.LinTemp - method.TransitionLineTemperature) <= delta);
        }

        public bool SetCalibrationGas(CalibrationGas gas)
        {
            // Starts from the valves now open, with Cal1 and Cal2 cleared. The switch then sets
            // the gas's valves, and None leaves both closed. Without a diagnostic it starts from
            // no valves.
            var valves = (Diagnostic?.Vacuum.Valves ?? VacuumValves.None).Set(VacuumValves.Cal1 | VacuumValves.Cal2, false);
            switch (gas)
            {
                case CalibrationGas.Low:
                    valves |= VacuumValves.Cal1;
                    break;
                case CalibrationGas.High:
                    valves |= VacuumValves.Cal2;
                    break;
                case CalibrationGas.GcGasOn:
                    valves |= VacuumValves.Cal1 | VacuumValves.Cal2;
                    break;
            }
            return Connection.OpenValves(valves);
        }

        /// <summary>
        /// Keeps the cathode and calibration gas as they are now in the detector's configuration.
        /// </summary>
        public bool SaveCathodeAndGas()
        {
            // The configuration now held by the connection is copied into a writable frame and
            // sent back to the detector.
            return Connection.SendConfiguration(new ConfigurationWritable().CopyFrom(Connection.Configuration), true);
        }

        public bool Initialize()
        {
            return Connection.Command(FrameId.Initialize);
        }

        public bool Shutdown()
        {
            return Connection.Command(FrameId.Shutdown);
        }

        public bool VacuumInterlock()
        {
            return Connection.Command(FrameId.VacuumInterlock);
        }

        public bool IsVacuumInterlockPresent
        {
            // False until a diagnostic frame has arrived.
            get { return Diagnostic != null && Diagnostic.Vacuum.Config.HasFlag(DiagnosticReadableVacuumConfig.InterlockValve); }
        }

        public bool ClearAlarms(AlarmsState alarms)
        {
            return Connection.ClearAlarms(alarms);
        }

        public bool ClearAlerts(Alerts alerts)
        {
            return Connection.ClearAlerts(alerts);
        }

        /// <summary>
        /// High vacuum gauge reading.
        /// </summary>
        public double GetIghr()
        {
            // NaN when no diagnostic has arrived; GetMcurr does the same.
            return Diagnostic?.Voltages.IgOutFb ?? double.NaN;
        }

        /// <summary>
        /// Magnet (cathode emission) current reading.
        /// </summary>
        public double GetMcurr()
        {
            return Diagnostic?.Voltages.CgOutFb ?? double.NaN;
        }

        /// <summary>
        /// A new connection to the detector, at the new address if one is given; this one is closed.
        /// </summary>
        public Msd Reconnect(ConnectionInfo connectionInfo)
        {
            // A null argument keeps the current address.
            var info = connectionInfo ?? ConnectionInfo;
            // This instance is disposed first, so its connection is closed before a new one opens,
            // and it must not be used afterwards.
            Dispose();
            // Up to 10 attempts, 1 s apart. An instance without Identify is disposed, exceptions
            // are logged, and null is returned if every attempt fails.
            for (var attempt = 0; attempt < 10; attempt++)
            {
                try
                {
                    var msd = new Msd(info, _log, _isScanBuildedEventEnabled, WebEvent);
                    if (msd.Connection.Identify != null) return msd;
                    msd.Dispose();
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                }
                Thread.Sleep(1000);
            }
            return null;
        }

        public void Dispose()
        {
            // The timer is disposed first so it cannot read the closed connection; IsAlive is then
            // left false.
            _aliveTimer.Dispose();
            Connection.Dispose();
            Status.IsAlive = false;
        }

        /// <summary>
        /// Wraps two delegates as an observer. Errors call the same action as completion, so a
        /// waiting call always wakes.
        /// </summary>
        private class ScanObserver : IObserver<ScanBuilded>
        {
            private readonly Action<ScanBuilded> _next;
            private readonly Action _completed;

            public ScanObserver(Action<ScanBuilded> next, Action completed)
            {
                _next = next;
                _completed = completed;
            }

            public void OnNext(ScanBuilded value) => _next(value);
            public void OnCompleted() => _completed();
            public void OnError(Exception error) => _completed();
        }
    }
}
