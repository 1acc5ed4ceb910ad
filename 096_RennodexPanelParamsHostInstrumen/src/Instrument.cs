/*
 * Stands in as an in-process host instrument with no device behind it. Callers fill its parameter
 * collection through AddParam. Connect reports success at once and announces that all parameters
 * are loaded. A measurement run is simulated by moving InstrumentStage on a worker thread, and
 * each stage change raises PropertyChanged and StageChanged.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.Common.Primitives.Helpers;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Rennodex.Panel.ParamsHostInstrument
{
    public class Instrument : NotifyPropertyChanged, IInstrument, IDiagnosticLogSupport
    {
        #region Properties

        /// <summary>
        /// Passed to SetProperty so that stage changes are announced under this exact property
        /// name.
        /// </summary>
        public const string InstrumentStagePropertyName = "InstrumentStage";

        public Params Params { get; } = new Params();

        public ParamInfos ParamInfos { get; } = new ParamInfos();

        public void Dispose()
        {
        }

        public event Action<IDiagnosticLogSupport, ArraySegment<byte>> DiagDataRx;

        public event Action<IDiagnosticLogSupport, ArraySegment<byte>> DiagDataTx;

        public event Action<IDiagnosticLogSupport, string> DiagDataTextRx;

        public event Action<IDiagnosticLogSupport, string> DiagDataTextTx;

        /// <summary>
        /// Only stores the settings; no method here reads them.
        /// </summary>
        public void Initialize(InstrumentSettings settings)
        {
            Settings = settings;
        }

        public string PluginId => "ParamsHostInstrument";

        public InstrumentNamespace NameSpace => InstrumentNamespace.HOST;

        public void RefreshParamInfos()
        {
        }

        public void RunConfig()
        {
        }

        /// <summary>
        /// Ignores the connection string. IsConnected is set before either event, so handlers
        /// already see true, and AllParametersLoaded follows at once because IsAllParamsLoaded is
        /// constant.
        /// </summary>
        public void Connect(string connection)
        {
            IsConnected = true;
            ConnectedStateChanged?.Invoke(this, EventArgs.Empty);
            AllParametersLoaded?.Invoke(this);
        }

        /// <summary>
        /// Ignores the client and behaves exactly like the string overload.
        /// </summary>
        public void Connect(Client connection)
        {
            IsConnected = true;
            ConnectedStateChanged?.Invoke(this, EventArgs.Empty);
            AllParametersLoaded?.Invoke(this);
        }

        /// <summary>
        /// Raises only ConnectedStateChanged; AllParametersLoaded has no counterpart on disconnect.
        /// </summary>
        public void Disconnect()
        {
            IsConnected = false;
            ConnectedStateChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool IsConnected { get; set; }

        public bool IsAllParamsLoaded => true;

        public string GetModeText => null;

        public event EventHandler ConnectedStateChanged;
        public event Action<IInstrument> AllParametersLoaded;
        public string GetModeXml(ModeType modeType)
        {
            return null;
        }

        public void SetModeXml(ModeType modeType, string xml)
        {
        }

        public IInstrumentUnits Units { get; set; }

        /// <summary>
        /// Ignores the xml and returns the same Params instance that AddParam fills.
        /// </summary>
        public Params LoadModeParams(string xml)
        {
            return Params;
        }

        /// <summary>
        /// The ParamInfo is built from deviceId with category RENNODEX, and its Name is set to
        /// paramId. For example, AddParam("dev", 3, "Gain", f) hands f ("dev", 3, "Gain", info)
        /// with info.Name "Gain". The result is owned by this instrument before it enters Params.
        /// </summary>
        public T AddParam<T>(string deviceId, int number, string paramId, Func<string, int, string, ParamInfo, T> factory) where T : Param
        {
            var info = new ParamInfo(deviceId, paramId, new DeviceInfo(deviceId, DeviceCategory.RENNODEX, null));
            info.Name = paramId;
            var param = factory(deviceId, number, paramId, info);
            param.Owner = this;
            Params.Add(param);
            return param;
        }

        /// <summary>
        /// Leaves the removed param's Owner pointing at this instrument.
        /// </summary>
        public void RemoveParam(Param param)
        {
            Params.Remove(param);
        }

        public object Tag { get; set; }

        public string Version => "1.0.0.0";

        public void ResendData()
        {
        }

        public InstrumentSettings Settings { get; set; }

        public bool IsOnAnalysis(int channel)
        {
            return false;
        }

        public string Model { get; set; }

        public string SerialNumber { get; set; }

        public IEnumerable<UnitVersion> GetVersions()
        {
            yield break;
        }

        public event Action<IInstrument> OnShutDown;

        public event Action<IInstrument> OnConnectionFailed;

        public event Action<IInstrument> OnDataCorrupted;

        public string CheckMode(ModeType modeType, string xml, int startChannel)
        {
            return null;
        }

        /// <summary>
        /// prev is read before SetProperty overwrites the field. StageChanged fires only when
        /// SetProperty returns true, and it always carries StageType.MEASURE. For example, going
        /// from IDLING to STARTING gives (MEASURE, IDLING, STARTING).
        /// </summary>
        public InstrumentStage InstrumentStage
        {
            get => _instrumentStage;
            set
            {
                var prev = _instrumentStage;
                if (SetProperty(ref _instrumentStage, value, InstrumentStagePropertyName))
                {
                    StageChanged?.Invoke(this, new StageChangedEventArgs(StageType.MEASURE, prev, value));
                }
            }
        }

        private InstrumentStage _instrumentStage;

        public event StageChangedEventHandler StageChanged;

        /// <summary>
        /// The stage event fires before Started, so Started handlers already see STARTING.
        /// </summary>
        public void Start()
        {
            InstrumentStage = InstrumentStage.STARTING;
            Started?.Invoke(this);
        }

        public void Stop()
        {
            InstrumentStage = InstrumentStage.IDLING;
        }

        /// <summary>
        /// Returns null at once, so there is no handle to wait on. On the worker, the stage goes to
        /// MEASURING and returns to IDLING after 3000 ms, and those notifications are raised on
        /// that worker thread.
        /// </summary>
        public ManualResetEvent RunMethod()
        {
            PanelThreadHelper.QueueUserWorkItem(() =>
            {
                InstrumentStage = InstrumentStage.MEASURING;
                Thread.Sleep(3000);
                InstrumentStage = InstrumentStage.IDLING;
            });
            return null;
        }

        public event Action<IInstrument> Started;

        #endregion Properties
    }
}
