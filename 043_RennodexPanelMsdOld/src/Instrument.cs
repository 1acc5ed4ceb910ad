/*
 * Adapts an MsdProcessor to the panel's instrument interfaces by forwarding its connection, stage,
 * scan and method events. The single current method lives in _methodPacket. Initialize, SetModeXml
 * and SetMethod write into or replace it, and RunMethod turns it into the processor's Mode string
 * before running. StoreMethod and GetModeXml serialize it with _packetSerializer to Base64, and
 * StoreMethod saves it in Settings under MSD_Settings, where Initialize reads it back on the next
 * start. Diagnostics and stored queues run through the shared QueueExecutor.Instance and
 * QueueStorage, and the result is reported back through QueueProgress.
 */
namespace Rennodex.Panel.MsdOld
{
    using Rennodex.A4MSD.Data.Scans;
    using Rennodex.A4MSD.Model.Classes;
    using Rennodex.Panel.Common;
    using Rennodex.Panel.Common.Helpers;
    using Rennodex.Panel.Common.Primitives;
    using Rennodex.Panel.Common.Primitives.Helpers;
    using Rennodex.Panel.Common.ParamsModelPresenter;
    using Rennodex.Panel.MsdOld.Helpers;
    using Rennodex.Panel.MsdOld.Maintenance;
    using Rennodex.Panel.MSD;
    using Rennodex.Panel.Updater;
    using Rennodex.Panel3.Maintenance;
    using Rennodex.Msd.AutoTune;
    using Rennodex.Msd.AutoTune.Helpers;
    using Rennodex.Msd.AutoTune.Tests;
    using Rennodex.Msd.Communication;
    using Rennodex.Msd.Communication.Scanning;
    using Rennodex.Panel.MSD.Model.Mode;
    using Rennodex.Converter.Logger;
    using Rennodex.Panel.MSD.Model.MRM;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using ModeType = Rennodex.Panel.Common.ModeType;

    /// <summary>
    /// Many interface members here are empty or return fixed values, so the working state is only
    /// the processor, the method packet and the parameters added on connect.
    /// </summary>
    public class Instrument : NotifyPropertyChanged, ISingleStopSource, ISingleStartInstrument, IInstrument, IDisposable, IDiagnosticLogSupport, IMSDInstrument, ILicenseDependentInstrument, ITouchScreenUpdater, IMaintenanceSupportInstrument
    {
        /// <summary>
        /// These names are passed to SetProperty so change notifications carry them.
        /// </summary>
        public static string IsConnectedPropertyName = "IsConnected";
        public static string InstrumentStagePropertyName = "InstrumentStage";

        /// <summary>
        /// Owns the device connection; every device call and most read-only properties go through
        /// it, and Dispose releases it.
        /// </summary>
        private readonly MsdProcessor _msdProcessor;
        private readonly RefParamInfos _refParamInfos;
        private readonly ParamInfoEngine _paramInfoEngine;
        private MsdOldMaintenanceManager _maintenanceManager;
        /// <summary>
        /// Settings key holding the Base64-serialized method packet; Initialize reads it and
        /// StoreMethod writes it.
        /// </summary>
        private const string MSD_SettingsKey = "MSD_Settings";

        private bool _isConnected;
        /// <summary>
        /// Created anew on each successful connect, so it stays null until the first connection.
        /// </summary>
        private MalinaHelper _malinaHelper;

        public Instrument()
        {
            Params = new Params();
            ParamInfos = new ParamInfos();
            // ParamInfos must be loaded before RefParamInfos wraps them.
            LoadParamInfos(ParamInfos);
            _refParamInfos = new RefParamInfos(ParamInfos);
            _paramInfoEngine = new ParamInfoEngine(this);
            // Mode starts null, so the processor has no settings string until Initialize or
            // RunMethod sets one.
            _msdProcessor = new MsdProcessor(this) { Mode = null };
            _msdProcessor.Connected += ProcessorConnected;
            _msdProcessor.Disconnected += ProcessorDisconnected;
            _msdProcessor.ConnectionFailed += ConnectionFailed;
            _msdProcessor.ScanReceived += ScanReceived;
            _msdProcessor.MethodReceived += ProcessorMethodReceived;
            _msdProcessor.StageChanged += ProcessorStageChanged;
            // Field initializers run before the constructor body, so _methodPacket is already an
            // MSDMethodPacket when the serializer receives it.
            _packetSerializer = new PacketSerializer<uint>(() => new MSDHeaderPacket(), _methodPacket)
            {
                Reverse = ReverseFlag.Header
            };
            _maintenanceManager = new MsdOldMaintenanceManager(this);
        }

        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe between the null check and the
        /// call cannot cause a null call; this pattern repeats below.
        /// </summary>
        private void ConnectionFailed(object sender, EventArgs e)
        {
            var handler = OnConnectionFailed;
            handler?.Invoke(this);
        }

        /// <summary>
        /// The InstrumentStage setter raises StageChanged only if the value actually changes.
        /// </summary>
        private void ProcessorStageChanged()
        { InstrumentStage = _msdProcessor.InstrumentStage; }

        /// <summary>
        /// Copies the processor's settings into the existing _methodPacket, then reports the result
        /// as UI-method JSON through GetMethod.
        /// </summary>
        private void ProcessorMethodReceived(MsdProcessor processor)
        {
            var settings = processor._msdSettings;
            var method = processor._deviceMethod;
            Helpers.MsdSettingsConverter.ToMethodPacket(settings, _methodPacket);
            var uiMethod = GetMethod();
            var handler = MethodReceived;
            handler?.Invoke(this, uiMethod);
        }

        /// <summary>
        /// Scans are dropped while IsLocked is true. Otherwise the loop waits for a subscriber, up
        /// to 1000 sleeps of 1 ms: counter takes 0..999 before the test fails at 1000. If nobody
        /// subscribes by then, the scan is dropped, and the processor's calling thread is blocked
        /// for that time.
        /// </summary>
        private void ScanReceived(IScan scan)
        {
            if (IsLocked)
                return;
            var counter = 0;
            while (ScanBuilded == null && counter++ < 1000)
                Thread.Sleep(1);
            var handler = ScanBuilded;
            handler?.Invoke(this, scan);
        }

        /// <summary>
        /// Stage is checked before IsConnected is cleared, so a disconnect during Analysis raises
        /// OnDataCorrupted first and ConnectedStateChanged after.
        /// </summary>
        private void ProcessorDisconnected(object sender, EventArgs e)
        {
            if (InstrumentStage == InstrumentStage.Analysis)
            {
                var handler = OnDataCorrupted;
                handler?.Invoke(this);
            }
            IsConnected = false;
            ConnectedStateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Connected state is published before the Malina setup. Any failure, for example
        /// IPAddress.Parse throwing on a non-numeric hostname, is logged, and AllParametersLoaded
        /// is then not raised.
        /// </summary>
        private void ProcessorConnected(object sender, EventArgs e)
        {
            IsConnected = true;
            ConnectedStateChanged?.Invoke(this, EventArgs.Empty);
            try
            {
                _malinaHelper = new MalinaHelper(IPAddress.Parse(_msdProcessor.ConnectionInfo.Hostname));
                RaisePropertyChanged("IsMalinaExists");

                // AddParam returns the existing parameter on a reconnect, so the Malina parameters
                // are not duplicated.
                var malinaParam = AddParam<Param>("MSD", 1, "Malina", (s, i, arg3, arg4) => new Param(s, i, arg3, arg4, this));
                var malinaParamValue = _malinaHelper.MalinaExists;
                // Stores the detection result as 1 or 0.
                malinaParam.Assigned = malinaParamValue ? 1 : 0;

                // The IP and gateway parameters are added only when Malina is found. Their lambdas
                // read the _malinaHelper field rather than a local, so after a reconnect they use
                // the newest helper.
                if (malinaParamValue)
                {
                    var malinaIp = AddParam<AdjustableParam>("MSD", 1, "MalinaIp",
                        (s, i, arg3, arg4) => new AdjustableParam(s, i, arg3, arg4, this));
                    malinaIp.AssignedGetter = () => _malinaHelper.IpAddress;
                    malinaIp.AssignedSetter = o =>
                    {
                        // The "as" cast turns any non-string value into null.
                        _malinaHelper.IpAddress = o as string;
                    };
                    var malinaGateway = AddParam<AdjustableParam>("MSD", 1, "MalinaGateway",
                        (s, i, arg3, arg4) => new AdjustableParam(s, i, arg3, arg4, this));
                    malinaGateway.AssignedGetter = () => _malinaHelper.Gateway;
                    malinaGateway.AssignedSetter = o =>
                    {
                        _malinaHelper.Gateway = o as string;
                    };
                }
                var handler = AllParametersLoaded;
                handler?.Invoke(this);
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{9bd702d6-c648-4eab-8ed8-70b23698e66a}");
            }
        }

        protected void LoadParamInfos(ParamInfos paramInfos)
        {
            ParamInfoEngine.LoadParamInfos(paramInfos, "MsdOld_ParamInfos_Rus.xml");
        }

        public void Dispose()
        {
            _msdProcessor.Dispose();
        }

        #region Implementation of IDiagnosticLogSupport

        public event Action<IDiagnosticLogSupport, ArraySegment<byte>> DiagDataRx;

        public event Action<IDiagnosticLogSupport, ArraySegment<byte>> DiagDataTx;

        public event Action<IDiagnosticLogSupport, string> DiagDataTextRx;

        public event Action<IDiagnosticLogSupport, string> DiagDataTextTx;

        #endregion Implementation of IDiagnosticLogSupport

        #region Implementation of IInstrument

        /// <summary>
        /// Keeps the settings even when no stored method exists; StoreMethod later writes into the
        /// same object. Invalid Base64 makes Convert.FromBase64String throw a FormatException.
        /// </summary>
        public void Initialize(InstrumentSettings settings)
        {
            Settings = settings;
            var s = settings[MSD_SettingsKey];
            if (!String.IsNullOrEmpty(s))
            {
                using (var stream = new MemoryStream(Convert.FromBase64String(s)))
                {
                    var p = _packetSerializer.Deserialize(stream);
                    // Round-trips the packet through the UI method with the flag false, captures
                    // _mrmWritable, then builds the processor's Mode from the A4 settings, as
                    // RunMethod does.
                    var uiMethod = _methodPacket.ToUiMethod(MSDType);
                    uiMethod.ToOriginalMethodEx(this, _methodPacket, false, out _mrmWritable);
                    _msdProcessor.Mode = MsdProcessor
                        .GetMsdSettingsStr(uiMethod.ToA4Settings(false, Processor.IsDirectInput));
                    var handler = MethodReceived;
                    handler?.Invoke(this, uiMethod.JsonSerializeToString());
                }
            }
        }

        public string PluginId => "Rennodex.Panel.MsdOld";

        public InstrumentNamespace NameSpace => InstrumentNamespace.Context;

        public Params Params { get; set; }

        public ParamInfos ParamInfos { get; set; }

        public void RefreshParamInfos()
        {
        }

        public void RunConfig()
        { }

        /// <summary>
        /// The address from the connection string is turned into an IPAddress and back to text
        /// before the processor gets it.
        /// </summary>
        public void Connect(string connection)
        {
            var cp = Serializer.DeserializeFromString<ConnectionParameters>(connection);
            _msdProcessor.Connect(new IPAddress(cp.Address).ToString(), cp.Port);
        }

        public void Connect(Rennodex.Panel.Common.Communication.Client connection)
        { }

        public void Disconnect()
        {
            _msdProcessor.Disconnect();
        }

        public bool IsConnected
        {
            get => _isConnected;
            set => SetProperty(ref _isConnected, value, IsConnectedPropertyName);
        }

        /// <summary>
        /// Parameters count as loaded whenever the instrument is connected.
        /// </summary>
        public bool IsAllParamsLoaded
        {
            get { return IsConnected; }
        }

        public string GetModeText { get; set; }

        public event EventHandler ConnectedStateChanged;
        public event Action<IInstrument> AllParametersLoaded;

        /// <summary>
        /// Serializes the current packet for every modeType. After rewinding, the whole stream is
        /// copied back into an array of the same length and Base64-encoded.
        /// </summary>
        public string GetModeXml(ModeType modeType)
        {
            using (var stream = new MemoryStream())
            {
                _packetSerializer.Serialize(stream, _methodPacket);
                var buf = new byte[stream.Length];
                stream.Position = 0;
                stream.Read(buf, 0, buf.Length);
                return Convert.ToBase64String(buf);
            }
        }

        /// <summary>
        /// A null or empty string leaves the current method untouched.
        /// </summary>
        public void SetModeXml(ModeType modeType, string xml)
        {
            if (String.IsNullOrEmpty(xml))
                return;
            using (var stream = new MemoryStream(Convert.FromBase64String(xml)))
            {
                // When the first four bytes equal 256, they are skipped. Otherwise the stream is
                // rewound so the deserializer sees the whole buffer.
                if (StreamHelper.ReadUInt32(stream) != 256u)
                    stream.Position = 0;
                var p = _packetSerializer.Deserialize(stream) as MethodPacket;
                // A result that is not a MethodPacket is logged and ignored, and the previous
                // method stays in use.
                if (p == null)
                {
                    EventsLogger.Debug(this, "Unknown Method format");
                    return;
                }
                // Replaces the packet instance, persists it, then announces it as JSON.
                _methodPacket = p;
                StoreMethod();
                var uiMethod = _methodPacket.ToUiMethod(MSDType);
                var handler = MethodReceived;
                handler?.Invoke(this, uiMethod.JsonSerializeToString());
            }
        }

        public IInstrumentUnits Units { get; set; }

        public Params LoadModeParams(string xml)
        {
            return new Params();
        }

        /// <summary>
        /// Looks up by (deviceId, number, paramId) and builds a parameter only if none exists. For
        /// example, a second AddParam&lt;Param&gt;("MSD", 1, "Malina", ...) returns the first
        /// instance. The cast throws InvalidCastException if the stored parameter has an
        /// incompatible type.
        /// </summary>
        public T AddParam<T>(string deviceId, int number, string paramId, Func<string, int, string, ParamInfo, T> factory)
            where T : Param
        {
            var p = Params[deviceId, number, paramId];
            if (p == null)
            {
                p = factory(deviceId, number, paramId, new ParamInfo(deviceId, paramId, new DeviceInfo(deviceId, DeviceCategory.Instrument, string.Empty)));
                p.Info = _paramInfoEngine.GetInfo(p, Params, ParamInfos, _refParamInfos, factory);
                Params[deviceId, number, paramId] = p;
            }
            return (T)p;
        }

        public void RemoveParam(Param param)
        {
            Params.Remove(param);
        }

        public object Tag { get; set; }

        public string Version { get; set; }

        public void ResendData()
        {
        }

        public InstrumentSettings Settings { get; set; }

        /// <summary>
        /// The channel is ignored; every channel reports the single instrument stage.
        /// </summary>
        public bool IsOnAnalysis(int channel)
        {
            return InstrumentStage == InstrumentStage.Analysis;
        }

        public string Model { get; set; }

        public string SerialNumber => _msdProcessor.Serial;

        public System.Collections.Generic.IEnumerable<UnitVersion> GetVersions()
        { yield break; }

        public event Action<IInstrument> OnShutDown;
        public event Action<IInstrument> OnConnectionFailed;
        public event Action<IInstrument> OnDataCorrupted;

        public string CheckMode(ModeType modeType, string xml, int startChannel)
        {
            return null;
        }

        private InstrumentStage _instrumentStage = InstrumentStage.NotConnected;

        public InstrumentStage InstrumentStage
        {
            get => _instrumentStage;
            set
            {
                // The old value is captured before SetProperty overwrites it. Setting the same
                // stage twice logs and raises StageChanged once, always for channel 1.
                var oldStage = _instrumentStage;
                if (SetProperty(ref _instrumentStage, value, InstrumentStagePropertyName))
                {
                    EventsLogger.Info(this, $"Stage {oldStage} --> {InstrumentStage}");
                    StageChanged?.Invoke(this, new StageChangedEventArgs(1, oldStage, InstrumentStage));
                }
            }
        }

        public event StageChangedEventHandler StageChanged;

        public void Start()
        {
            // Tells the processor whether any GC was found in the global flags.
            _msdProcessor.Start(GlobalFlagsManager.Instance.IsAnyGCFound());
        }

        public void Stop()
        {
            _msdProcessor.Stop();
        }

        /// <summary>
        /// Rebuilds the processor's Mode from the current packet before running, so the latest
        /// method is used. No wait handle is returned.
        /// </summary>
        public ManualResetEvent RunMethod()
        {
            var uiMethod = _methodPacket.ToUiMethod(MSDType);
            uiMethod.ToOriginalMethodEx(this, _methodPacket, false, out _mrmWritable);
            _msdProcessor.Mode = MsdProcessor
                .GetMsdSettingsStr(uiMethod.ToA4Settings(false, Processor.IsDirectInput));
            _msdProcessor.RunMethod(false);
            MethodReceived?.Invoke(this, uiMethod.JsonSerializeToString());
            return null;
        }

        public event Action<IInstrument> Started;

        public event Action<IMSDInstrument, object> ScanBuilded;

        #endregion Implementation of IInstrument

        #region Implementation of IMSDInstrument

        public object MsdSettings => _msdProcessor._msdSettings;

        public object DeviceMethod => _msdProcessor._deviceMethod;

        public MSDType MSDType => MSDType.Rennodex;

        /// <summary>
        /// Returns null when no packet exists; each call builds a fresh UI method.
        /// </summary>
        public string GetMethod()
        {
            var original = _methodPacket;
            if (original == null)
                return null;
            var uiMethod = original.ToUiMethod(MSDType);
            return uiMethod?.JsonSerializeToString();
        }

        public void SetMethod(string uiMethod)
        {
            // The flag passed to ToOriginalMethodEx is always false here, because MSDType is fixed
            // to Rennodex.
            uiMethod.JsonDeserializeFromString<UiMsdMethod>()
                .ToOriginalMethodEx(this, _methodPacket, MSDType == MSDType.Malina || MSDType == MSDType.GcMsdOneCatalyst,out _mrmWritable);
            // The caller's JSON is re-announced unchanged, then the updated packet is persisted.
            var handler = MethodReceived;
            handler?.Invoke(this, uiMethod);
            StoreMethod();
        }

        /// <summary>
        /// Fixed 8192-byte buffer: a MemoryStream over an array cannot grow, so a larger serialized
        /// method throws NotSupportedException. The buffer doubles as the lock object, so
        /// concurrent StoreMethod calls run one at a time.
        /// </summary>
        private readonly byte[] _storeBuffer = new byte[8192];
        internal MethodPacket _methodPacket = new MSDMethodPacket();
        private readonly PacketSerializer<uint> _packetSerializer;
        private MrmWritable _mrmWritable;

        private void StoreMethod()
        {
            lock (_storeBuffer)
            {
                using (var stream = new MemoryStream(_storeBuffer))
                {
                    _packetSerializer.Serialize(stream, _methodPacket);

                    // Only bytes up to stream.Position are encoded, so leftovers from an earlier,
                    // longer method are excluded.
                    Settings[MSD_SettingsKey] = Convert.ToBase64String(_storeBuffer, 0, (int)stream.Position);
                    StoreManager.StoreSettings(this, true);
                }
            }
        }

        public event Action<IMSDInstrument, string> MethodReceived;

        public string[] GetCalibrations()
        {
            // Expects the processor's Msd to be an Msd instance; the direct cast throws otherwise.
            return ((Msd)_msdProcessor.Msd).Tunes.TuneInfos.Select(ti => ti.Key).ToArray();
        }

        public void StopMsd()
        {
            _msdProcessor.StopMsd();
        }

        /// <summary>
        /// Diagnostic events are set up before the type check. The default report items run except
        /// SystemTest, and IsSkipErrors is true so one failure does not end the run.
        /// </summary>
        public void RunDiagnostics()
        {
            MsdDiagnosticsHelper.SetupDiagnosticsEvents("Diagnostic", SerialNumber, this);
            if (_msdProcessor.Msd is not Msd msd) return;
            // QueueExecutor is a shared singleton, so this flag stays set until RunQueue sets it
            // again.
            QueueExecutor.Instance.IsSkipErrors = true;
            QueueExecutor.Instance.RunAsync(ReportTest.DefaultQueueItems.Where(t => t is not SystemTest),
                new QueueState(msd, msd.Tunes["<E+>", true], true));
        }

        public KeyValuePair<string, string>[] GetQueues()
        {
            return QueueStorage.GetNames(_msdProcessor.Msd as Msd).ToArray();
        }

        /// <summary>
        /// Items are numbered by position, 0 to n-1; an unknown queue name returns null.
        /// </summary>
        public MsdQueueEventItem[] GetQueue(string name)
        {
            var queue = QueueStorage.LoadAsQueueItems(name);
            if (queue == null)
                return null;
            return queue.Select((item, i) => new MsdQueueEventItem {Name = item.Name, Number = i}).ToArray();
        }

        public string GetUiMode(string xml)
        {
            if (String.IsNullOrEmpty(xml))
                return null;
            using (var stream = new MemoryStream(Convert.FromBase64String(xml)))
            {

                var p = _packetSerializer.Deserialize(stream) as MethodPacket;
                if (p == null)
                {
                    EventsLogger.Debug(this, "Unknown Method format");
                    return null;
                }

                return p.ToUiMethod(MSDType).JsonSerializeToString();
            }
        }

        public string[] GetTunes()
        {
            return (_msdProcessor.Msd as Msd).Tunes.TuneInfos.Select(kv => kv.Key).ToArray();
        }

        public TuneDummy GetTune(string tuneName)
        {
            var tune = ((Msd)Processor.Msd).Tunes[tuneName, false];
            if (tune == null)
                return null;
            return new TuneDummy
            {
                DetectorGain = tune.DetectorGain,
                EmissionCurrent = tune.EmissionCurrent
            };
        }

        public void RunQueue(string autoTune, int[] excludes)
        {
            // An unknown name yields a default pair whose null Value becomes an empty string.
            var queueName = GetQueues().FirstOrDefault(t => t.Key == autoTune);

            MsdDiagnosticsHelper.SetupDiagnosticsEvents(queueName.Value ?? string.Empty, SerialNumber, this);
            var msd = _msdProcessor.Msd as Msd;

            var queueItems = QueueStorage.LoadAsQueueItems(autoTune);
            // Excludes are positions in the loaded queue, checked before filtering: items A, B, C
            // with excludes [1] leave A and C.
            if (excludes != null && excludes.Length > 0)
                queueItems = queueItems.Where((t, i) => !excludes.Contains(i)).ToArray();

            // Unlike diagnostics, a failing step here stops the queue.
            QueueExecutor.Instance.IsSkipErrors = false;
            QueueExecutor.Instance.RunAsync(queueItems, new QueueState(msd, msd.Tunes["<E+>", true], true));
        }

        /// <summary>
        /// DirectInputType is read from the processor's config, the other flags from its
        /// properties.
        /// </summary>
        public MsdConfigInfo GetConfig()
        {
            if (_msdProcessor == null)
                return null;
            return new MsdConfigInfo
            {
                IsDirectInput = _msdProcessor.IsDirectInput,
                IsChemicalIonizationModule = _msdProcessor.IsChemicalIonizationModule,
                IsVaccumInterLockPresent = _msdProcessor.IsVaccumInterLockPresent,
                SerialNumber = SerialNumber,
                MsdType = MSDType,
                ScanDelay = ScanDelay,
                DirectInputType = _msdProcessor._msdConfig.DirectInputType
            };
        }

        public void StartVacuumInterlock()
        {
            Processor.StartVacuumInterLock();
        }

        /// <summary>
        /// CathodeOneActivity true maps to 0 and false to 1.
        /// </summary>
        public int GetCathodeActivity()
        {
            return Processor.CathodeOneActivity ? 0 : 1;
        }

        public void SetCathodeActivity(int cathode)
        {
            // Only 0 selects cathode one; any other value clears it, so SetCathodeActivity(2)
            // makes GetCathodeActivity return 1.
            Processor.CathodeOneActivity = cathode == 0;
        }

        /// <summary>
        /// Counts as running while the shared executor is either scanning or running a queue.
        /// </summary>
        public bool IsTuneRunning => QueueExecutor.Instance.IsScanning || QueueExecutor.Instance.IsRunning;

        public object MrmWritable => null;

        /// <summary>
        /// Reported through GetConfig as ScanDelay.
        /// </summary>
        public double ScanDelay { get; set; } = 0.01;

        #endregion Implementation of IMSDInstrument

        #region Implementation of ILicenseDependentInstrument

        /// <summary>
        /// Builds a new UI method on every read.
        /// </summary>
        public object MsdMode => _methodPacket.ToUiMethod(MSDType);

        public object OriginalMethod => _methodPacket;

        /// <summary>
        /// Cancellation errors are logged, not thrown to the caller.
        /// </summary>
        public void CancelQueue()
        {
            try
            {
                QueueExecutor.Instance.Cancel();
            }
            catch (Exception xe)
            {
                EventsLogger.Error(this, xe, "{F9E50D1E-0BD8-456E-A4A8-C72F12C0BC7B}");
            }
        }

        public event Action<MsdQueueEvent> QueueProgress;

        /// <summary>
        /// Lets code in this assembly raise QueueProgress, which has no other raiser here.
        /// </summary>
        internal void RaiseQueueProgress(MsdQueueEvent @event)
        {
            QueueProgress?.Invoke(@event);
        }

        #endregion Implementation of ILicenseDependentInstrument

        #region ISingleStopSource

        public TimeSpan InstrumentTime { get; set; }

        public event Action<TimeSpan> StageTimeChanged;

        public event Action<IInstrument> Stopped;

        /// <summary>
        /// Analysis time is stored on the processor, not in this class.
        /// </summary>
        public void SetAnalysisTime(double time)
        {
            _msdProcessor.SessionTime = time;
        }

        public double GetAnalysisTime()
        {
            return _msdProcessor.SessionTime;
        }

        #endregion ISingleStopSource

        /// <summary>
        /// While true, ScanReceived drops incoming scans.
        /// </summary>
        public bool IsLocked { get; set; }

        public MsdProcessor Processor => _msdProcessor;

        /// <summary>
        /// Runs on a worker thread via PanelThreadHelper, passing the processor's hostname, a fixed
        /// second host and port 5300.
        /// </summary>
        public void UpdateTouchScreen()
        {
            
            PanelThreadHelper.QueueUserWorkItem(() =>
            {
                const String malinaIp = "192.168.55.3";
                TouchScreenUpdater.UpdateTouch(_msdProcessor._connectionInfo.Hostname, malinaIp ?? "", 5300);
            });
        }

        #region Interface IMaintenanceSupportInstrument

        /// <summary>
        /// Operations come from the maintenance manager built in the constructor.
        /// </summary>
        public InstrumentMaintenance GetInstrumentMaintenance()
        {
            return new InstrumentMaintenance
            {
                Instrument = this,
                Operations = _maintenanceManager.MaintenanceOperations
            };

        }

        #endregion Interface IMaintenanceSupportInstrument
    }

}
