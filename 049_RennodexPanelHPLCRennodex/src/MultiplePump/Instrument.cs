/*
 * Presents two pump instruments as one HPLC device. The constructor builds two Pump.Instrument
 * objects and wraps their packets, either both pumps together or one pump each. It then subscribes
 * to the packets' and pumps' events so their changes reach this object as combined values and
 * events. Lifecycle, purge and standby calls are handed to the pump list through ProcessAll.
 * Connect must run before the pumps report loaded parameters, because it resets the counter that
 * decides when AllParametersLoaded is raised. The program manager returns step packets with a pump
 * index, and this object routes each packet to that pump.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml.Linq;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Net;
using Rennodex.Converter.Logger.Integration;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Modes;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Periphery.Common;
using Rennodex.Panel.Plugin.Common;
using Rennodex.Panel.HPLC.Rennodex.Helpers;
using Rennodex.Panel.HPLC.Rennodex.Pump;

namespace Rennodex.Panel.HPLC.Rennodex.MultiplePump
{
    public class Instrument : NotifyPropertyChanged, ISingleStartInstrument, IDiagnosticLogSupport, ILicenseDependentInstrument, IHPLCLeakControlDevice, IHPLCInstrument, IHPLCOverPressuarableDevice, IHPLCPurgeSupport, ISingleStartSource
    {
        /// <summary>
        /// Index 0 is the pump at the configured address and index 1 the pump at the next address.
        /// Diagnostic text numbers them 1 and 2, and ProgramManagerNeedSendPackets indexes this
        /// list directly.
        /// </summary>
        private readonly List<Pump.Instrument> _instruments;
        private readonly InfoPacketI _infoPacketI;
        private readonly InfoPacketII _infoPacketII;
        private readonly ConfigPacket _configPacket;
        private readonly ModeIPacket _modeIPacket;
        private readonly ModeIIPacket _modeIIPacket;
        private readonly ModeIIIPacket _modeIIIPacket;
        private readonly StatePacketI _statePacketI;
        private readonly StatePacketII _statePacketII;
        private readonly DiagnosticConfigPacket _diagnosticConfigPacket;
        private readonly DiagnosticResultPacketI _diagnosticResultPacketI;
        private readonly DiagnosticResultPacketII _diagnosticResultPacketII;
        private readonly CommandCalibrationPacket _commandCalibrationPacket;
        private readonly CompressibilityCompensationPacket _compressibilityCompensationPacket;

        private readonly RefParamInfos _refParamInfos;
        private readonly ParamInfoEngine _paramInfoEngine;
        private readonly ProgramManager _programManager;
        private readonly FlatParams<byte> _flatParams;
        /// <summary>
        /// Counts AllParametersLoaded events from the pumps since the last Connect. It does not
        /// record which pump raised each one.
        /// </summary>
        private int _allParamsLoadedCount;

        private InstrumentStage _instrumentStage;
        /// <summary>
        /// Passed to SetProperty as the change-notification name for InstrumentStage.
        /// </summary>
        public static string InstrumentStagePropertyName = "InstrumentStage";

        /// <summary>
        /// Two pumps (the second at the next address, see Connect). Packets read from both pumps
        /// (config, modes, diagnostics configuration, calibration, compensation) are wrapped so a
        /// write goes to both; state, info and diagnostic results are shown per pump (I, II).
        /// The pumps' mode packets feed the program manager, which hands step packets back per pump.
        /// </summary>
        public Instrument()
        {
            _instruments = new List<Pump.Instrument> { new Pump.Instrument(), new Pump.Instrument() };
            var pumps = _instruments.ToArray();

            _infoPacketI = new InfoPacketI(new[] { pumps[0]._infoPacket });
            _infoPacketII = new InfoPacketII(new[] { pumps[1]._infoPacket });
            _configPacket = new ConfigPacket(pumps.Select(p => p._configPacket).ToArray());
            _modeIPacket = new ModeIPacket(pumps.Select(p => p._modeIPacket).ToArray());
            _modeIIPacket = new ModeIIPacket(pumps.Select(p => p._modeIIPacket).ToArray());
            _modeIIIPacket = new ModeIIIPacket(pumps.Select(p => p._modeIIIPacket).ToArray());
            _statePacketI = new StatePacketI(new[] { pumps[0]._statePacket });
            _statePacketII = new StatePacketII(new[] { pumps[1]._statePacket });
            _diagnosticConfigPacket = new DiagnosticConfigPacket(pumps.Select(p => p._diagnosticConfigPacket).ToArray());
            _diagnosticResultPacketI = new DiagnosticResultPacketI(new[] { pumps[0]._diagnosticResultPacket });
            _diagnosticResultPacketII = new DiagnosticResultPacketII(new[] { pumps[1]._diagnosticResultPacket });
            _commandCalibrationPacket = new CommandCalibrationPacket(pumps.Select(p => p._commandCalibrationPacket).ToArray());
            _compressibilityCompensationPacket = new CompressibilityCompensationPacket(pumps.Select(p => p._compressibilityCompensationPacket).ToArray());

            // The mode packets are passed in the order I, II, III for pump 0 and then for pump 1.
            // The index in NeedSendPackets follows this pump order.
            _programManager = new ProgramManager(pumps[0]._modeIPacket, pumps[0]._modeIIPacket, pumps[0]._modeIIIPacket,
                pumps[1]._modeIPacket, pumps[1]._modeIIPacket, pumps[1]._modeIIIPacket);
            _programManager.PropertyChanged += ProgramManagerPropertyChanged;
            _programManager.NeedSendPackets += ProgramManagerNeedSendPackets;

            _statePacketI.PropertyChanged += StatePropertyChanged;
            _statePacketII.PropertyChanged += StatePropertyChanged;
            _infoPacketI.PropertyChanged += InfoPropertyChanged;
            _infoPacketII.PropertyChanged += InfoPropertyChanged;

            foreach (var pump in _instruments)
            {
                pump.DiagDataTextTx += InstrumentTextTx;
                pump.DiagDataTextRx += InstrumentTextRx;
                pump.AllParametersLoaded += InstrumentAllParamsLoaded;
                pump.StageChanged += InstrumentStageChanged;
                pump.ConnectedStateChanged += InstrumentConnectedStateChanged;
            }

            Params = new Params();
            ParamInfos = new ParamInfos();
            // ParamInfos must be filled before RefParamInfos is built from it. The ParamInfoEngine
            // is created after both.
            LoadParamInfos(ParamInfos);
            _refParamInfos = new RefParamInfos(ParamInfos);
            _paramInfoEngine = new ParamInfoEngine(this);
            // The common model is built from every wrapper packet, the program manager and this
            // object. FlatParams then works from that combined model, so packets created after
            // this point would not be part of it.
            var common = new global::Rennodex.HPLC.Common.Helpers.CommonModelFactory("RennodexMultiplePump").CreateCommonObject(new INotifyPropertyChanged[]
            {
                _infoPacketI, _infoPacketII, _configPacket, _modeIPacket, _modeIIPacket, _modeIIIPacket, _statePacketI, _statePacketII,
                _diagnosticConfigPacket, _diagnosticResultPacketI, _diagnosticResultPacketII, _commandCalibrationPacket,
                _compressibilityCompensationPacket, _programManager, this
            });
            _flatParams = new FlatParams<byte>(common, this);
        }

        #region IDiagnosticLogSupport

        public event Action<IDiagnosticLogSupport, ArraySegment<byte>> DiagDataRx;

        public event Action<IDiagnosticLogSupport, ArraySegment<byte>> DiagDataTx;

        public event Action<IDiagnosticLogSupport, string> DiagDataTextRx;

        public event Action<IDiagnosticLogSupport, string> DiagDataTextTx;

        private void InstrumentTextTx(IDiagnosticLogSupport diagnosticLogSupport, string s)
        {
            // IndexOf returns -1 for a sender that is not in the list, which gives the prefix 0.
            // Pump 0's text is prefixed "1 - ", pump 1's "2 - ".
            var num = _instruments.IndexOf(diagnosticLogSupport as Pump.Instrument) + 1;
            DiagDataTextTx?.Invoke(this, string.Format("{0} - {1}",num, s));
        }

        private void InstrumentTextRx(IDiagnosticLogSupport diagnosticLogSupport, string s)
        {
            var num = _instruments.IndexOf(diagnosticLogSupport as Pump.Instrument) + 1;
            DiagDataTextRx?.Invoke(this, string.Format("{0} - {1}", num, s));
        }

        #endregion

        #region IInstrument

        public void Initialize(InstrumentSettings settings)
        {
            Settings = settings;
        }

        public string PluginId
        {
            get { return "Rennodex.Panel.HPLC.Rennodex.MultiplePump"; }
        }

        public InstrumentNamespace NameSpace => InstrumentNamespace.Hplc;

        public Params Params { get; private set; }
        public ParamInfos ParamInfos { get; set; }

        private void LoadParamInfos(ParamInfos paramInfos)
        {
            ParamInfoEngine.LoadParamInfos(paramInfos, "RennodexMultiplePump_ParamInfos_Rus.xml");
        }

        public void RefreshParamInfos()
        {
            _instruments.ProcessAll(x => x.RefreshParamInfos());
        }

        public void RunConfig()
        {
            _instruments.ProcessAll(x => x.RunConfig());
        }

        /// <summary>
        /// Both pumps get the same connection settings except the address. Pump 1 is addressed one
        /// above pump 0 in the last octet.
        /// </summary>
        public void Connect(string connection)
        {
            // This reset must come before the pumps connect, so that load events from an earlier
            // connection do not count toward the new one.
            _allParamsLoadedCount = 0;
            // The same string is deserialized twice so each pump gets its own settings object.
            // Changing connection2's address does not touch connection1.
            var connection1 = Serializer.DeserializeFromString<ConnectionParameters>(connection);
            var connection2 = Serializer.DeserializeFromString<ConnectionParameters>(connection);
            var bytes = new IPAddress(connection1.Address).GetAddressBytes();
            bytes[3]++;
            connection2.Address = (uint)(new IPAddress(bytes).Address);
            _instruments[0].Connect(Serializer.SerializeToStrig(connection1));
            _instruments[1].Connect(Serializer.SerializeToStrig(connection2));
        }

        public void Connect(global::Rennodex.Panel.Common.Communication.Client connection)
        {
        }

        public void Disconnect()
        {
            _instruments.ProcessAll(x => x.Disconnect());
        }

        public event EventHandler ConnectedStateChanged;

        public bool IsConnected
        {
            // True only when every pump reports connected. ConnectedStateChanged is raised on any
            // pump change, so listeners must read this property to learn the combined state.
            get { return _instruments.All(i => i.IsConnected); }
        }

        public bool IsAllParamsLoaded
        {
            get { return _instruments.All(i => i.IsAllParamsLoaded); }
        }

        public string GetModeText
        {
            get { return ModeHelper.GetModeText(Params); }
        }

        public event Action<IInstrument> AllParametersLoaded;

        public string GetModeXml(ModeType modeType)
        {
            return ModeHelper.GetModeXml(modeType, (type) => ModeHelper.GetParamsForMode(Params, modeType), PluginId, "_versions.Center");
        }

        public void SetModeXml(ModeType modeType, string xml)
        {
            ModeHelper.SetModeXml(this, modeType, xml, LoadParamInfos);
        }

        public IInstrumentUnits Units { get; set; }

        public Params LoadModeParams(string xml)
        {
            return null;
        }

        /// <summary>
        /// Gets the parameter stored under (deviceId, number, paramId), or creates and stores it if
        /// none exists. A new parameter gets a default Pump-category ParamInfo, which is then
        /// replaced by the engine's info before the parameter is stored with this instrument as
        /// owner.
        /// </summary>
        public T AddParam<T>(string deviceId, int number, string paramId, Func<string, int, string, ParamInfo, T> factory)
            where T : Param
        {
            Param param = Params[deviceId, number, paramId];
            if (param == null)
            {
                param = factory(deviceId, number, paramId, new ParamInfo(deviceId, paramId,
                    new DeviceInfo(deviceId, DeviceCategory.Pump, string.Empty)));
                param.Info = _paramInfoEngine.GetInfo(param, Params, ParamInfos, _refParamInfos, factory);
                param.Owner = this;
                Params[deviceId, number, paramId] = param;
            }
            // An existing parameter stored under the same key but with a different type makes this
            // cast throw InvalidCastException.
            return (T) param;
        }

        public void RemoveParam(Param param)
        {
            Params.Remove(param);
            // Owner is cleared after removal, so the parameter no longer points at this
            // instrument.
            param.Owner = null;
        }

        public object Tag { get; set; }

        public string Version { get; set; }
        public void ResendData()
        {
        }

        public InstrumentSettings Settings { get; set; }

        public bool IsOnAnalysis(int channel)
        {
            // The channel counts as on analysis only if every pump reports it.
            return _instruments.All(i => i.IsOnAnalysis(channel));
        }

        public string Model { get; set; }

        public string SerialNumber { get; set; }

        public IEnumerable<UnitVersion> GetVersions()
        {
            // Versions from both pumps are concatenated in pump order, and the sequence is
            // evaluated lazily.
            return _instruments.SelectMany(i => i.GetVersions());
        }

        public event Action<IInstrument> OnShutDown;

        public event Action<IInstrument> OnConnectionFailed;

        public event Action<IInstrument> OnDataCorrupted;

        public string CheckMode(ModeType modeType, string xml, int startChannel)
        {
            return ModeHelper.CheckMode(this, ModeType.Method, xml, startChannel, (param, param1) => true);

        }

        [MeasuredParameterAttribute]
        public InstrumentStage InstrumentStage
        {
            get { return _instrumentStage; }
            set
            {
                var oldValue = _instrumentStage;
                if (SetProperty(ref _instrumentStage, value, InstrumentStagePropertyName))
                {
                    // StageChanged is raised only when SetProperty reports a real change. Setting
                    // the same stage again is silent.
                    StageChanged?.Invoke(this, new StageChangedEventArgs(1, oldValue, value));
                }
            }
        }
        public event StageChangedEventHandler StageChanged;

        public void Dispose()
        {

        }

        #endregion

        #region Component parts changed

        private void InstrumentConnectedStateChanged(object sender, EventArgs e)
        {
            ConnectedStateChanged?.Invoke(this, EventArgs.Empty);
        }

        private void InstrumentAllParamsLoaded(IInstrument instrument)
        {
            // With two pumps the event fires on the second report. Because the test is >=, any
            // later report raises it again until the next Connect resets the count. Two reports
            // from the same pump also reach the threshold.
            _allParamsLoadedCount++;
            if (_allParamsLoadedCount >= _instruments.Count)
            {
                AllParametersLoaded?.Invoke(this);
            }
        }

        private void InstrumentStageChanged(IInstrument sender, StageChangedEventArgs e)
        {
            SetStage();
        }
 
        /// <summary>
        /// Maps the two pump stages to one stage, checking in a fixed priority order. For example,
        /// ReadyToWork on one pump and OnAnalysis on the other gives ReadyToWork. OnAnalysis on one
        /// pump and ReadyToAnalysis on the other matches no rule, so the stage stays as it was.
        /// </summary>
        private void SetStage()
        {
            // ReadyToAnalysis and OnAnalysis need both pumps, while the later stages need only one
            // pump. The order of these checks therefore decides mixed cases.
            if (_instruments.All(i => i.InstrumentStage == InstrumentStage.ReadyToAnalysis))
            {
                InstrumentStage = InstrumentStage.ReadyToAnalysis;
                return;
            }

            if (_instruments.All(i => i.InstrumentStage == InstrumentStage.OnAnalysis))
            {
                InstrumentStage = InstrumentStage.OnAnalysis;
                return;
            }

            if (_instruments.Any(i => i.InstrumentStage == InstrumentStage.ReadyToWork))
            {
                InstrumentStage = InstrumentStage.ReadyToWork;
                return;
            }

            if (_instruments.Any(i => i.InstrumentStage == InstrumentStage.PreparingToAnalysis))
            {
                InstrumentStage = InstrumentStage.PreparingToAnalysis;
                return;
            }

            if (_instruments.Any(i => i.InstrumentStage == InstrumentStage.PostAnalysis))
            {
                InstrumentStage = InstrumentStage.PostAnalysis;
                return;
            }
        }

        public event Action<IInstrument> Started
        {
            // The handler is subscribed to each pump's event and nothing is stored here. Any raise
            // comes from a pump's own event, possibly once per pump.
            add { _instruments.ProcessAll(i => i.Started += value); }
            remove { _instruments.ProcessAll(i => i.Started -= value); }
        }

        public void Start()
        {
            _instruments.ProcessAll(x => x.Start());
        }

        public void Stop()
        {
            _instruments.ProcessAll(x => x.Stop());
        }

        /// <summary>
        /// Sends every packet held by the program manager to the pumps. It returns null instead of
        /// a wait handle, so callers must not wait on the result.
        /// </summary>
        public ManualResetEvent RunMethod()
        {
            _programManager.SendAllPackets();
            return null;
        }

        public bool IsLocked { get; set; }

        #endregion

        #region Packet state part

        public const string FlowPropertyName = "Flow";
        private double _flow;

        [MeasuredParameter(Alias = FlowPropertyName)]
        public double Flow
        {
            get { return _flow; }
            set { SetProperty(ref _flow, value, FlowPropertyName); }
        }

        public const string PressurePropertyName = "Pressure";
        private double _pressure;

        [MeasuredParameter(Alias = PressurePropertyName)]
        public double Pressure
        {
            get { return _pressure; }
            set { SetProperty(ref _pressure, value, PressurePropertyName); }
        }

        public const string APropertyName = "A";
        private double _a;

        [MeasuredParameter(Alias = APropertyName)]
        public double A
        {
            get { return _a; }
            set { SetProperty(ref _a, value, APropertyName); }
        }

        public const string BPropertyName = "B";
        private double _b;

        [MeasuredParameter(Alias = BPropertyName)]
        public double B
        {
            get { return _b; }
            set { SetProperty(ref _b, value, BPropertyName); }
        }

        /// <summary>
        /// This handler is attached to both state packets and always reads both, so a change on
        /// either pump recomputes the totals.
        /// </summary>
        private void StatePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == FlowPropertyName)
            {
                // Flow is the sum of both pumps, and A and B are each pump's share in percent. For
                // example, 0.6 and 0.4 give Flow 1.0, A 60 and B 40.
                Flow = _statePacketI.Flow + _statePacketII.Flow;
                // With zero total flow the percentages would be 0/0, which is NaN for doubles, so
                // both are set to 0 instead.
                if (Flow == 0)
                {
                    A = 0;
                    B = 0;
                }
                else
                {
                    // A and B are recomputed only on a Flow change. A Pressure change leaves them
                    // as they are.
                    A = _statePacketI.Flow * 100 / Flow;
                    B = _statePacketII.Flow * 100 / Flow;
                }
            }

            if (e.PropertyName == PressurePropertyName)
            {
                // Pressure is the mean of the two pumps, for example 200 and 220 give 210.
                Pressure = (_statePacketI.Pressure + _statePacketII.Pressure) / 2;
            }
        }

        #endregion

        #region IHPLCLeakControlDevice

        public event Action<IHPLCLeakControlDevice> OnLeakDetected
        {
            // Like Started, the subscription goes to both pumps. A leak on either pump calls the
            // handler with that pump's own argument.
            add { _instruments.ProcessAll(i => i.OnLeakDetected += value); }
            remove { _instruments.ProcessAll(i => i.OnLeakDetected -= value); }
        }

        #endregion

        #region IHPLCOverPressuarableDevice

        public event Action<IHPLCOverPressuarableDevice> OnOverPressure
        {
            // Forwarded to each pump in the same way as OnLeakDetected.
            add { _instruments.ProcessAll(i => i.OnOverPressure += value); }
            remove { _instruments.ProcessAll(i => i.OnOverPressure -= value); }
        }

        #endregion

        public void StandBy()
        {
            _instruments.ProcessAll(i => i.StandBy());
        }

        #region IHPLCPurgeSupport

        public void Purge()
        {
            // Only pumps whose last reported flow is above zero are purged. If neither pump is
            // flowing, nothing is purged, while StopPurge is always passed to both.
            _instruments.Where(i => i._statePacket.Flow > 0).ProcessAll(i => i.Purge());
        }

        public void StopPurge()
        {
            _instruments.ProcessAll(i => i.StopPurge());
        }

        /// <summary>
        /// True while at least one pump is purging, unlike IsConnected, which needs both.
        /// </summary>
        public bool IsPurging => _instruments.Any(i => i.IsPurging);

        public event Action<IHPLCPurgeSupport> IsPurgingChanged
        {
            add { _instruments.ProcessAll(i => i.IsPurgingChanged += value); }
            remove { _instruments.ProcessAll(i => i.IsPurgingChanged -= value); }
        }

        #endregion 

        #region Packet info part

        private void InfoPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on either info packet is reported as a Serial change.
            RaisePropertyChanged("Serial");
        }

        #endregion

        #region ProgramManager

        private void ProgramManagerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The index i selects the pump, 0 for the first and 1 for the second. Any other value
        /// makes the list indexer throw ArgumentOutOfRangeException, because ?. only guards a null
        /// element.
        /// </summary>
        private void ProgramManagerNeedSendPackets(IEnumerable<IPacket> packets, int i)
        {
            foreach (var packet in packets)
            {
                _instruments[i]?.SendPacket(packet);
            }
        }

        #endregion
    }
}
