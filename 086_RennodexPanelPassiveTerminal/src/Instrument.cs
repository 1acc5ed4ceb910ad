/*
 * Serial-port terminal instrument that reads text lines of tagged numbers from a COM port and
 * exposes them as change-notifying properties. Connect deserializes the connection string,
 * replaces the ClientCom and opens it. Received chunks first go to the diagnostic Rx events and
 * then to the FrameProcessor, which calls PacketBuilded once per complete line. PacketBuilded
 * pulls each field out with a regex and scales it into Time, T1S, T1M, T1PWM, T2S, T2M and T2PWM.
 * Start, Stop and RunMethod only set InstrumentStage, which raises StageChanged. The mode and
 * config members are empty or return empty or null results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Common.Primitives;

namespace Rennodex.Panel.Passive.Terminal
{
    public class Instrument : NotifyPropertyChanged, IInstrument, IDisposable, IDiagnosticLogSupport, ISingleStartInstrument
    {
        /// <summary>
        /// Each pattern captures the digits after its tag and needs a space after them, so a field
        /// at the very end of a line with no trailing space does not match.
        /// </summary>
        private static readonly Regex TimeExp = new Regex(@"Time:([0-9]+) ");
        private static readonly Regex T1SExp = new Regex(@"T1S:([0-9]+) ");
        private static readonly Regex T1MExp = new Regex(@"T1M:([0-9]+) ");
        private static readonly Regex T1PWMExp = new Regex(@"T1PWM:([0-9]+) ");
        private static readonly Regex T2SExp = new Regex(@"T2S:([0-9]+) ");
        private static readonly Regex T2MExp = new Regex(@"T2M:([0-9]+) ");
        private static readonly Regex T2PWMExp = new Regex(@"T2PWM:([0-9]+) ");
        
        private readonly Params _params;
        private readonly ParamInfoEngine _paramInfoEngine;
        private readonly ParamInfos _paramInfos;
        private readonly RefParamInfos _refParamInfos;
        private readonly FlatParams<byte> _flatParams;
        
        private string _connection;
        /// <summary>
        /// The single line splitter for this instrument; its buffer persists across chunks and is
        /// reset on each Connected event.
        /// </summary>
        private readonly FrameProcessor _freFrameProcessor;
        private ClientCom _client;

        public Instrument()
        {
            _params = new Params();
            _paramInfos = new ParamInfos();
            ParamInfos = _paramInfos;
            _refParamInfos = new RefParamInfos(_paramInfos);
            _paramInfoEngine = new ParamInfoEngine(this);
            // Wiring the callback here sends every line completed inside Read straight into
            // PacketBuilded, on the same thread that called Read.
            _freFrameProcessor = new FrameProcessor { PacketBuilded = PacketBuilded };
            _flatParams = new FlatParams<byte>(this, this);
        }



        private void PacketBuilded(ArraySegment<byte> data)
        {
            try
            {
                // The raw values are divided by 100 for the S and M fields and by 10 for the PWM
                // fields. For example, "T1S:2534 " gives 25.34 and "T1PWM:455 " gives 45.5, while
                // Time stays an integer.
                string message = Encoding.ASCII.GetString(data.Array, data.Offset, data.Count).Replace("\r", "").Replace("\n", "");
                // Fields are assigned one by one in this order. If a tag is missing,
                // Groups[1].Value is empty and Convert throws, so the fields already set keep
                // their new values and the later ones keep their old values.
                Time = Convert.ToInt32(TimeExp.Match(message).Groups[1].Value);
                T1S = Convert.ToDouble(T1SExp.Match(message).Groups[1].Value) / 100;
                T1M = Convert.ToDouble(T1MExp.Match(message).Groups[1].Value) / 100;
                T1PWM = Convert.ToDouble(T1PWMExp.Match(message).Groups[1].Value) / 10;
                T2S = Convert.ToDouble(T2SExp.Match(message).Groups[1].Value) / 100;
                T2M = Convert.ToDouble(T2MExp.Match(message).Groups[1].Value) / 100;
                T2PWM = Convert.ToDouble(T2PWMExp.Match(message).Groups[1].Value) / 10;
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so one malformed line does not escape
                // into FrameProcessor.Read and the lines after it are still processed.
                EventsLogger.Error(this, ex, "{DD1EFD41-270B-4199-B2AF-88CA4D29DB41}");
            }
        }
        
        public void Dispose()
        {
            _client?.Close();
        }

        public event Action<IDiagnosticLogSupport, ArraySegment<byte>> DiagDataRx;
        public event Action<IDiagnosticLogSupport, ArraySegment<byte>> DiagDataTx;
        public event Action<IDiagnosticLogSupport, string> DiagDataTextRx;
        public event Action<IDiagnosticLogSupport, string> DiagDataTextTx;

        public void Initialize(InstrumentSettings settings)
        {
            Settings = settings;
        }

        public string PluginId => "Terminal";
        public InstrumentNamespace NameSpace => InstrumentNamespace.Terminal;
        public Params Params => _params;
        public ParamInfos ParamInfos { get; private set; }
        public void RefreshParamInfos()
        {
        }
        public void RunConfig()
        {
        }

        public void Connect(string connection)
        {
            _connection = connection;          
            ConnectionParameters parameters = ConnectionParameters.Deserialize(connection);

            // Detaches the previous client's handlers before the field is replaced, so events from
            // the old client no longer reach this instrument.
            UnsubscribeClient(_client);
            _client = new ClientCom();
            // Handlers are attached before Open, so the Connected event and any early data are not
            // missed.
            SubscribeClient(_client);
            _client.Port = parameters.ComPortName;
            // The baud rate is fixed here; the baud rate stored in the connection parameters is
            // not read.
            _client.BaudRate = 115200;
            _client.Open();
        }
        private void SubscribeClient(ClientCom client)
        {
            _client.DataReceived1 += ClientDataReceived;
            _client.Connected += ClientConnected;
            _client.Disconnected += ClientDisconnected;
            _client.ConnectionFailed += ClientConnectionFailed;
        }
        private void ClientConnectionFailed(object sender, EventArgs e)
        {
        }
        private void ClientDisconnected(object sender, EventArgs e)
        {
            ConnectedStateChanged?.Invoke(this, EventArgs.Empty);
        }
        private void ClientConnected(object sender, EventArgs e)
        {
            // Discards any partial line left from an earlier session, so the first frame after
            // connecting does not start with stale bytes.
            _freFrameProcessor.Reset();
            ConnectedStateChanged?.Invoke(this, EventArgs.Empty);
        }
        private void ClientDataReceived(ArraySegment<byte> data)
        {
            DiagDataRx?.Invoke(this, data);
            // string.Join over a single-element array returns that element unchanged, so listeners
            // get the ASCII text of the chunk.
            DiagDataTextRx?.Invoke(this, string.Join(" ", new string[] { Encoding.ASCII.GetString(data.Array.Take(data.Count).ToArray()) }));
            // Diagnostics are raised before framing, so listeners see every raw chunk, even one
            // that does not finish a line.
            _freFrameProcessor.Read(data);
        }
        private void UnsubscribeClient(ClientCom client)
        {
            if (_client == null)
            {
                return;
            }
            _client.DataReceived1 -= ClientDataReceived;
            _client.Connected -= ClientConnected;
            _client.Disconnected -= ClientDisconnected;
        }
        
        public void Connect(Client connection)
        {
            throw new NotSupportedException();
        }

        public void Disconnect()
        {
            _client?.Close();
        }

        /// <summary>
        /// False when no client has been created yet.
        /// </summary>
        public bool IsConnected => _client?.IsConnected ?? false; 
        public bool IsAllParamsLoaded => true;
        public string GetModeText { get; set; }

        public event EventHandler ConnectedStateChanged;
        public event Action<IInstrument> AllParametersLoaded;

        public string GetModeXml(ModeType modeType)
        {
            return "";
        }

        public void SetModeXml(ModeType modeType, string xml)
        {
        }
        
        public IInstrumentUnits Units { get; set; }

        public Params LoadModeParams(string xml)
        {
            return null;
        }
        /// <summary>
        /// Returns the parameter already stored under the deviceId, number and paramId key.
        /// Otherwise it builds one through the factory with a placeholder info of Unknown category,
        /// lets the engine supply the real info, and stores it. The final cast throws if an
        /// existing parameter under that key is not a T.
        /// </summary>
        public T AddParam<T>(string deviceId, int number, string paramId, Func<string, int, string, ParamInfo, T> factory) where T : Param
        {
            Param param = _params[deviceId, number, paramId];

            if (param == null)
            {
                param = factory(deviceId, number, paramId, new ParamInfo(deviceId, paramId, new DeviceInfo(deviceId, DeviceCategory.Unknown, string.Empty)));
                // The placeholder ParamInfo only serves the factory call; it is replaced here
                // before the parameter is stored.
                param.Info = _paramInfoEngine.GetInfo(param, Params, _paramInfos, _refParamInfos, factory);
                _params[deviceId, number, paramId] = param;
            }

            return (T)param;
        }
        
        public void RemoveParam(Param param)
        {
            _params.Remove(param);
        }

        public object Tag { get; set; }
        public string Version { get; set; }

        public void ResendData()
        {
        }

        public InstrumentSettings Settings { get; set; }

        public bool IsOnAnalysis(int channel)
        {
            return false;
        }
        public string Model { get; set; }
        public string SerialNumber => "NS";
        
        public IEnumerable<UnitVersion> GetVersions()
        {
            return new List<UnitVersion>();
        }

        public event Action<IInstrument> OnShutDown;
        public event Action<IInstrument> OnConnectionFailed;
        public event Action<IInstrument> OnDataCorrupted;

        public string CheckMode(ModeType modeType, string xml, int startChannel)
        {
            return null;
        }



        public const string TimePropertyName = "Time";
        private int _time;
        [MeasuredParameter(Alias = TimePropertyName)]
        public int Time
        {
            get => _time;
            set => SetProperty(ref _time, value, TimePropertyName);
        }
        public const string T1SPropertyName = "T1S";
        private double _t1S;
        [ControlledParameter(Alias = T1MPropertyName)]
        public double T1S
        {
            get => _t1S;
            set => SetProperty(ref _t1S, value, T1SPropertyName);
        }
        public const string T1MPropertyName = "T1M";
        private double _t1M;
        [MeasuredParameter(Alias = T1MPropertyName)]
        public double T1M
        {
            get => _t1M;
            set => SetProperty(ref _t1M, value, T1MPropertyName);
        }
        public const string T1PWMPropertyName = "T1PWM";
        private double _t1Pwm;
        [MeasuredParameter(Alias = T1PWMPropertyName)]
        public double T1PWM
        {
            get => _t1Pwm;
            set => SetProperty(ref _t1Pwm, value, T1PWMPropertyName);
        }
        public const string T2SPropertyName = "T2S";
        private double _t2S;
        [ControlledParameter(Alias = T2MPropertyName)]
        public double T2S
        {
            get => _t2S;
            set => SetProperty(ref _t2S, value, T2SPropertyName);
        }
        public const string T2MPropertyName = "T2M";
        private double _t2M;
        [MeasuredParameter(Alias = T2MPropertyName)]
        public double T2M
        {
            get => _t2M;
            set => SetProperty(ref _t2M, value, T2MPropertyName);
        }
        public const string T2PWMPropertyName = "T2PWM";
        private double _t2Pwm;
        [MeasuredParameter(Alias = T2PWMPropertyName)]
        public double T2PWM
        {
            get => _t2Pwm;
            set => SetProperty(ref _t2Pwm, value, T2PWMPropertyName);
        }



        public const string InstrumentStagePropertyName = "InstrumentStage";
        private InstrumentStage _instrumentStage;

        public InstrumentStage InstrumentStage
        {
            get => _instrumentStage;
            // prev is read before SetProperty overwrites the field, so the event can report both
            // the old and the new stage. The event fires on every assignment, even when the value
            // is the same.
            set
            {
                var prev = _instrumentStage;
                SetProperty(ref _instrumentStage, value, InstrumentStagePropertyName);
                // The first constructor argument is the fixed value 1.
                StageChanged?.Invoke(this, new StageChangedEventArgs(1, prev, value));
            }
        }

        public event StageChangedEventHandler StageChanged;


        public void Start()
        {
            InstrumentStage = InstrumentStage.Start;
        }

        public void Stop()
        {
            InstrumentStage = InstrumentStage.Stop;
        }

        public ManualResetEvent RunMethod()
        {
            InstrumentStage = InstrumentStage.Analysis;
            // No wait handle is returned, so a caller that waits on the result must handle null.
            return null;
        }

       
    }
}
