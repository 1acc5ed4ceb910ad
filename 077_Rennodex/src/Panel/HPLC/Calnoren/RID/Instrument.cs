/*
 * Controls a refractive index detector over TCP or a 9600-baud serial port by sending one-byte
 * requests and matching the replies that come back. Incoming chunks go through a frame processor
 * whose packets reach PacketReaded. That method sends alarm text to a short-lived Alarm value and
 * stores every other packet in _buffer. It also signals the waiting GetResponse call when the
 * packet passes that call's predicate. After a connection is made, a pool thread runs the setup
 * queries and then starts Update, which polls temperature, optical balance and output once a
 * second while no run is active. Start and Stop share _updateSync with that loop, so their command
 * exchanges never overlap a poll cycle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.HPLC.Common;
using Rennodex.HPLC.Common.Helpers;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Modes;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.Common.ParamsModelPresenter;
using System.Net;
using System.IO.Ports;

namespace Rennodex.Panel.HPLC.Calnoren.RID
{
   public class Instrument : NotifyPropertyChanged, IInstrument, IDisposable, IDiagnosticLogSupport, ISingleStartInstrument, IHPLCInstrument, ILicenseDependentInstrument, IHPLCDetecttorPurgeSupport
   {
      /// <summary>
      /// One-shot timer that resets Alarm to an empty string; it is created without a due time and
      /// is only armed when an alarm packet arrives.
      /// </summary>
      private readonly Timer _alarmTimer;
      /// <summary>
      /// Predicate for the request that is waiting for a reply; PacketReaded signals _response only
      /// for non-alarm packets it accepts, or for any non-alarm packet while it is still null.
      /// </summary>
      private Predicate<string> _checkResponse;
      /// <summary>
      /// Bounds that TargetTemperature clamps every assigned setpoint into, in degrees.
      /// </summary>
      private const int MinTemperature = 35;
      private const int MaxTemperature = 55;

      public const string Id = "OKFRID";
      /// <summary>
      /// Milliseconds WaitForResponse waits on _response before it logs a missing reply and returns
      /// null.
      /// </summary>
      private const int ResponseTimeOut = 10000;

      #region Fields

      private Client _client;
      private readonly Params _params;
      private readonly ParamInfoEngine _paramInfoEngine;
      private readonly ParamInfos _paramInfos;
      private readonly RefParamInfos _refParamInfos;
      /// <summary>
      /// Serialises the whole request/reply exchange (reset, send, wait) so only one request at a
      /// time owns _checkResponse and _buffer; Send and WaitForResponse re-enter it from
      /// GetResponse.
      /// </summary>
      private readonly object _responceSync = new object();
      /// <summary>
      /// Held for each Update poll cycle and by Start and Stop, so run commands wait until the
      /// current poll finishes.
      /// </summary>
      private readonly object _updateSync = new object();
      private readonly FlatParams<byte> _flatParams;
      /// <summary>
      /// Parallel to FreqValueSet: the index stored in Frequency picks both the text the device
      /// reports and the numeric rate, e.g. index 0 is "LOW" and 0.4.
      /// </summary>
      private static readonly string[] FrequencySet = new[] { "LOW", "1Hz", "2Hz", "5Hz", "10Hz" };
      private static readonly double[] FreqValueSet = new[] { 0.4, 1, 2, 5, 10 };
      private string _ridModel;
      private string _alarm;
      private bool _alarmWrong;
      private CurrentState _currentState;
      private double _temperature;
      private bool _temperatureWrong;
      private double _opticalBalance;
      private double _signal;
      public const string PolarityValuePropertyName = "PolarityValue";
      private int _polarityValue;
      private bool _purgeControl;
      private bool _tempControl;
      private double _unknownValue;
      private int _frequency;
      private double _freqValue;
      private bool _autoZero;
      /// <summary>
      /// Set by PacketReaded when an accepted reply arrives, and by ClientDisconnected so a waiting
      /// request is released at once instead of after the timeout.
      /// </summary>
      private readonly System.Threading.ManualResetEvent _response = new System.Threading.ManualResetEvent(false);
      /// <summary>
      /// Last non-alarm packet received; WaitForResponse returns it as the reply.
      /// </summary>
      private byte[] _buffer = new byte[0];
      private InstrumentSettings _settings;
      private readonly QueueProcessor _queueProcessor = new QueueProcessor(1000);
      /// <summary>
      /// Starts one below MinTemperature so the first in-range assignment always differs and
      /// reaches the device.
      /// </summary>
      private int _targetTemperature = MinTemperature - 1;
      private const string PurgeOff = "PURGE OFF";
      private const string PurgeOn = "PURGE ON";
      private const string StartSign = "!SA";
      private const string StopSign = "!HL";
      private const string AlarmSign = "ALARM:";
      private readonly FrameProcessor _frameProcessor;
      #endregion

      #region Constructors

      /// <summary>
      /// Loads parameter descriptions from the XML before RefParamInfos is built from them, then
      /// wires the frame processor so every complete packet lands in PacketReaded.
      /// </summary>
      public Instrument()
      {
         _params = new Params();
         _paramInfoEngine = new ParamInfoEngine(this);
         LoadParamInfos(_paramInfos = new ParamInfos());
         _refParamInfos = new RefParamInfos(_paramInfos);
         var commonContainer = new CommonModelFactory("RID").CreateCommonObject(new[] { this });
         _flatParams = new FlatParams<byte>(commonContainer, this, null);

         _frameProcessor = new FrameProcessor();
         _frameProcessor.PacketReaded += PacketReaded;

         _alarmTimer = new Timer(state => Alarm = "");   //пусть алармы живут 3 секунды
      }
      #endregion

      #region Event

      /// <summary>
      /// Handles one reassembled packet from the device. The finally block runs even after the
      /// early returns, so purge and model replies can still complete a pending GetResponse.
      /// </summary>
      private void PacketReaded(System.ArraySegment<byte> data)
      {
         try
         {
            DiagDataTextRx?.Invoke(this, Encoding.ASCII.GetString(data.Array.Skip(data.Offset).Take(data.Count).ToArray()));
            var str = string.Empty;
            try
            {
               var buf = data.Array.Skip(data.Offset).Take(data.Count).ToArray();

               DiagDataRx?.Invoke(this, data);
               str = ResponseHelper.AsString(buf).Replace("\r", "").Replace("\n", "");
               // Alarm text is applied on the queue processor and each new alarm restarts the 3 s
               // timer; the return keeps _buffer unchanged, and the finally block does not signal
               // a waiter for an alarm.
               if (IsAlarm(str))
               {
                  string alarm = str;
                  _queueProcessor.Process(() =>
                  {
                     Alarm = alarm;
                     _alarmTimer.Change(3000, 0);
                  });
                  return;
               }
               // Stored before the type checks, so purge, model and status packets all become the
               // reply a waiter will read.
               _buffer = buf;
               if (PurgePredicate(str))
                  return;

               if (ModelPredicate(str))
                  return;

               var temp = ResponseHelper.AsStruct(_buffer);
               // The start sign switches to Run only once; while running, packets that are neither
               // start nor stop signs are streamed measurements copied into Signal and
               // UnknownValue.
               if (temp.StrValue == StartSign && CurrentState != CurrentState.Run)
               {
                  CurrentState = CurrentState.Run;
                  return;
               }
               if (temp.StrValue == StopSign)
                  CurrentState = CurrentState.Ready;
               else
               {
                  if (CurrentState == CurrentState.Run)
                  {
                     Signal = temp.Value1;
                     UnknownValue = temp.Value2;
                  }
               }
            }
            finally
            {
               // The check reuses str, which stays empty if the conversion threw, so a failed
               // packet is tested against the pending predicate as an empty string.
               if (!IsAlarm(str))
               {
               if (_checkResponse == null || _checkResponse(str))
                  {
                     _response.Set();
                  }
               }

            }
         }
         catch (Exception e)
         {
            EventsLogger.Error(this, e, "{79F93969-6F01-4276-8900-D265D2F88A4A}");
         }
      }

      /// <summary>
      /// Polling loop that ends when the client reports it is disconnected; every exception is
      /// logged and the loop goes on after the usual one-second pause.
      /// </summary>
      private void Update()
      {
         while (_client.IsConnected)
         {
            try
            {
               lock (_updateSync)
               {
                  try
                  {
                     // The continue still passes through the finally block with the sleep, so
                     // during a run the loop idles once a second and leaves the streamed values to
                     // PacketReaded.
                     if (CurrentState == CurrentState.Run)
                     {
                        continue;
                     }

                     Temperature = ResponseHelper.AsDouble(GetResponse(Requests.TemperatureRequest, DigitsPredicate));
                     OpticalBalance = ResponseHelper.AsDouble(GetResponse(Requests.OpticalBalanceRequest, DigitsPredicate));
                     var value = ResponseHelper.AsStruct(GetResponse(Requests.OutputRequest, StructPredicate));

                     Signal = value.Value1;
                     // The backing field is written directly instead of through PolarityValue,
                     // whose setter would send InverseRequest and flip the device back.
                     if (_polarityValue != value.Polarity)
                     {
                        _polarityValue = value.Polarity;
                        RaisePropertyChanged(PolarityValuePropertyName);
                     }
                     UnknownValue = value.Value2;
                     // Purge takes priority; otherwise an off-target temperature or an active
                     // alarm reports Initializing, e.g. target 40 with a reading of 40.5 gives
                     // Initializing.
                     CurrentState = PurgeControl ? CurrentState.Purge : TemperatureWrong || AlarmWrong ? CurrentState.Initializing : CurrentState.Ready;
                  }
                  finally
                  {
                  }
               }
            }
            catch (Exception e)
            {
               EventsLogger.Error(this, e, "{3F2453BC-FAC1-4FEE-AA38-4D69A187A036}");
            }
            finally
            {
               // The pause is taken outside the lock, so Start and Stop get it between cycles.
               Thread.Sleep(1000);
            }
         }
      }

      private void LoadParamInfos(ParamInfos paramInfos)
      {
         ParamInfoEngine.LoadParamInfos(paramInfos, "CALNOREN_Rid_ParamInfos_Rus.xml");
      }


      #endregion

      #region Implementation of IDisposable

      public void Dispose()
      {
         _client.Close();
      }

      #endregion

      #region Implementation of IInstrument

      #region IDiagnosticLogSupport

      public event Action<IDiagnosticLogSupport, ArraySegment<byte>> DiagDataRx;
      public event Action<IDiagnosticLogSupport, ArraySegment<byte>> DiagDataTx;
      public event Action<IDiagnosticLogSupport, string> DiagDataTextRx;
      public event Action<IDiagnosticLogSupport, string> DiagDataTextTx;

      #endregion

      public void Initialize(InstrumentSettings settings)
      {
         _settings = settings;
      }

      public string PluginId
      {
         get { return "Rennodex.Panel.HPLC.Calnoren.RID"; }
      }

      public InstrumentNamespace NameSpace
      {
         get { return InstrumentNamespace.HPLCDetector; }
      }

      public Params Params
      {
         get { return _params; }
      }

      public ParamInfos ParamInfos
      {
         get { return _paramInfos; }
      }

      /// <summary>
      /// Reloads the XML descriptions and reattaches Info to a snapshot copy of the parameters, so
      /// the collection can change while it is being walked.
      /// </summary>
      public void RefreshParamInfos()
      {
         LoadParamInfos(ParamInfos);
         foreach (var param in Params.ToArray())
         {
            param.Info = _paramInfoEngine.GetInfo(param, Params, ParamInfos, _refParamInfos, null);
         }
      }

      public void RunConfig()
      {
      }
      /// <summary>
      /// Detaches the previous client's events first, so an old connection no longer feeds this
      /// instance; an unknown connection type throws ArgumentOutOfRangeException before any client
      /// is opened.
      /// </summary>
      public void Connect(string connection)
      {
         UnSubscribeClient(_client);
         var connectionParameters = ConnectionParameters.Deserialize(connection);

         switch (connectionParameters.ConnectionType)
         {
            case ConnectionType.Tcp:
               _client = new ClientTcp(client => { }) { Ip = new IPAddress(connectionParameters.Address), Port = connectionParameters.Port };
               SubscribeClient(_client);
               _client.Open();
               break;

            case ConnectionType.Com:
               _client = new ClientCom { BaudRate = 9600, Port = connectionParameters.ComPortName };
               SubscribeClient(_client);
               _client.Open();
               break;

            default:
               throw new ArgumentOutOfRangeException();
         }
      }
      private void SubscribeClient(Client connection)
      {
         _client.DataReceived1 += ClientDataReceived;
         _client.Connected += ClientConnected;
         _client.Disconnected += ClientDisconnected;
         _client.ConnectionFailed += ClientConnectionFailed;
      }

      private void ClientConnectionFailed(object sender, EventArgs e)
      {
         OnConnectionFailed?.Invoke(this);
      }

      /// <summary>
      /// A disconnect during a run is reported as corrupted data before waiters are released and
      /// listeners are told that the connection state changed.
      /// </summary>
      private void ClientDisconnected(object sender, EventArgs e)
      {
         if (InstrumentStage == InstrumentStage.Run)
            OnDataCorrupted?.Invoke(this);
         _response.Set();
         ConnectedStateChanged?.Invoke(this, EventArgs.Empty);
      }

      private static bool IsAlarm(string s)
      {
         return s.Contains(AlarmSign);
      }

      /// <summary>
      /// Accepts replies with at least three space-separated fields whose first field passes
      /// IsDigitsOnly once signs are removed, e.g. "+123 45 0" is accepted and "!SA" is rejected.
      /// </summary>
      private bool StructPredicate(string s)
      {
         var array = s.Split(' ').ToArray();
         if (array.Length < 3)
            return false;

         return array[0].Replace("+", "").Replace("-", "").IsDigitsOnly();
      }

      private static bool FrequencyPredicate(string s)
      {
         return FrequencySet.Contains(s);
      }

      private static bool PurgePredicate(string s)
      {
         return s.Contains(PurgeOn) || s.Contains(PurgeOff);
      }

      private static bool ModelPredicate(string s)
      {
         return s.Contains("I750");
      }

      /// <summary>
      /// Tests the first item ResponseHelper splits out of the reply; empty text is rejected, and
      /// "+36" or "-2" pass because every '+' and '-' is removed before the digit check.
      /// </summary>
      private bool DigitsPredicate(string s)
      {
         var data = ResponseHelper.AsSplitString(Encoding.ASCII.GetBytes(s)).FirstOrDefault();
         if (string.IsNullOrEmpty(data))
            return false;

         return data.Replace("+", "").Replace("-", "").IsDigitsOnly();
      }

      /// <summary>
      /// Probes a serial port with the model request byte, waits 100 ms and reports true if any
      /// bytes arrived, discarding them; any write or read failure yields false.
      /// </summary>
      private bool CheckConnected(SerialPort port)
      {
         try
         {
            port.Write(new byte[] { (byte)Requests.ModelRequest }, 0, 1);
            Thread.Sleep(100);
            try
            {
               var bytesToRead = port.BytesToRead;
               if (bytesToRead > 0)
                  port.ReadExisting();
               return bytesToRead > 0;
            }
            catch (Exception)
            {
               return false;
            }
         }
         catch (Exception e)
         {
            EventsLogger.Error(this, e, "{6D819320-50B7-48A1-9FAB-35577491B247}");
         }
         return false;

      }

      /// <summary>
      /// Resets the frame processor so bytes left over from an earlier link are not joined to new
      /// frames, then does the slow setup on a pool thread so the connect callback returns quickly.
      /// </summary>
      private void ClientConnected(object sender, EventArgs e)
      {
         _frameProcessor.Reset();
         ConnectedStateChanged?.Invoke(this, EventArgs.Empty);
         AllParametersLoaded?.Invoke(this);
         ThreadPool.QueueUserWorkItem(state =>
                                      {
                                         try
                                         {
                                         Send(Requests.StopRequest);

                                         // Stops any run the device may still be in and waits
                                         // three seconds before the first query.
                                         Thread.Sleep(3000);
                                         RidModel = ResponseHelper.AsString(GetResponse(Requests.ModelRequest, ModelPredicate));
                                         // This assignment blocks until the device confirms purge
                                         // is off, so Update starts only after that.
                                         PurgeControl = false;

                                         var list = FrequencySet.ToList();
                                         // The index the device reports is shifted down by one and
                                         // wrapped: "1Hz" (index 1) gives 0, "LOW" (index 0) gives
                                         // (-1 + 5) % 5 = 4, and text not in the set gives (-2 +
                                         // 5) % 5 = 3.
                                         var position = list.IndexOf(ResponseHelper.AsString(GetResponse(Requests.FrequencyRequest, FrequencyPredicate))) - 1;
                                         Frequency = (position + FrequencySet.Length)%FrequencySet.Length;

                                         // A background thread, so the polling loop does not keep
                                         // the process alive.
                                         var updateThread = new Thread(Update){IsBackground = true};
                                         updateThread.Start();
                                         }
                                         catch (Exception ex)
                                         {
                                            EventsLogger.Error(this, ex, "{27CE3AB3-FDAB-4273-815D-A7E337766E03}");
                                         }
                                      });
      }

      /// <summary>
      /// Performs one request/reply exchange under _responceSync: the event is cleared and the
      /// predicate stored before sending, so only a reply that arrives afterwards can complete the
      /// wait. A reply that fails the predicate is still returned and only logged, and null means a
      /// timeout.
      /// </summary>
      private byte[] GetResponse(Requests request, Predicate<string> predicate)
      {
         lock (_responceSync)
         {
            _response.Reset();
            _checkResponse = predicate;
            Send(request);
            var value = WaitForResponse(request);
            if (value == null) return null;
            var s = Encoding.ASCII.GetString(value);
            if (!predicate(s))
            {
               EventsLogger.Info(this, "На запрос {0} получен неожиданный ответ {1}", request, s);
            }
            return value;
         }
      }

      /// <summary>
      /// Re-enters the lock already held by GetResponse; after the wait it returns whatever _buffer
      /// holds at that moment.
      /// </summary>
      private byte[] WaitForResponse(Requests request)
      {
         lock (_responceSync)
         {
            if (!_response.WaitOne(ResponseTimeOut))
            {
               EventsLogger.Info(this, string.Format("Нет ответа на запрос {0}", request));
               return null;
            }
            return _buffer;
         }
      }

      /// <summary>
      /// Logs the raw chunk, then lets the frame processor reassemble it; complete packets come
      /// back through PacketReaded.
      /// </summary>
      void ClientDataReceived(ArraySegment<byte> data)
      {
         DiagDataRx?.Invoke(this, data);
         _frameProcessor.Read(data);
      }

      private void UnSubscribeClient(Client connection)
      {
         if (_client == null) return;
         _client.DataReceived1 -= ClientDataReceived;
         _client.Connected -= ClientConnected;
         _client.Disconnected -= ClientDisconnected;
         _client.ConnectionFailed -= ClientConnectionFailed;
      }

      public void Connect(Client connection)
      {
      }

      public void Disconnect()
      {
         _client?.Close();
         UnSubscribeClient(_client);
      }

      public bool IsConnected
      {
         get { return _client.IsConnected; }
      }

      public bool IsAllParamsLoaded
      {
         get { return true; }
      }

      public string GetModeText
      {
         get { return ModeHelper.GetModeText(_params); }
      }

      public event EventHandler ConnectedStateChanged;
      public event Action<IInstrument> AllParametersLoaded;
      public string GetModeXml(ModeType modeType)
      {
         return ModeHelper.GetModeXml(modeType, type => ModeHelper.GetParamsForMode(Params, modeType, true), PluginId, "_versions.Center");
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
      /// Returns the existing parameter for the device, number and id key, or builds one, attaches
      /// its description and owner and stores it; a stored parameter of a different type makes the
      /// cast throw InvalidCastException.
      /// </summary>
      public T AddParam<T>(string deviceId, int number, string paramId, Func<string, int, string, ParamInfo, T> factory)
          where T : Param
      {
         var param = _params[deviceId, number, paramId];
         if (param == null)
         {
            param = factory(deviceId, number, paramId, new ParamInfo(deviceId, paramId, new DeviceInfo(deviceId, DeviceCategory.Composite, string.Empty)));
            param.Info = _paramInfoEngine.GetInfo(param, Params, _paramInfos, _refParamInfos, factory);
            param.Owner = this;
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
         return CurrentState == CurrentState.Run;
      }

      public string Model
      {
         get { return "RID"; }
      }

      public string SerialNumber
      {
         get { return "N/S"; }
      }

      public IEnumerable<UnitVersion> GetVersions()
      {
         yield break;
      }

      public event Action<IInstrument> OnShutDown;
      public event Action<IInstrument> OnConnectionFailed;
      public event Action<IInstrument> OnDataCorrupted;

      public string CheckMode(ModeType modeType, string xml, int startChannel)
      {
         return ModeHelper.CheckMode(this, ModeType.All, xml, startChannel, ((param, param1) => true));

      }

      /// <summary>
      /// Each request is a single byte, the value of the Requests member; diagnostics are raised
      /// around the write inside the same lock as the exchange.
      /// </summary>
      private void Send(Requests request)
      {
         lock (_responceSync)
         {
            ArraySegment<byte> packet = new ArraySegment<byte>(new byte[] { (byte)request });
            DiagDataTx?.Invoke(this, packet);
            DiagDataTextTx?.Invoke(this, request.ToString());
            _client.Write(packet);
            DiagDataTx?.Invoke(this, packet);
         }
      }

      [MeasuredParameter(Alias = "RidModel")]
      public string RidModel
      {
         get { return _ridModel; }
         set
         {
            SetProperty(ref _ridModel, value);
         }
      }

      [MeasuredParameter(Alias = "Alarm")]
      public string Alarm
      {
         get { return _alarm; }
         set
         {
            SetProperty(ref _alarm, value);
            // Any non-empty alarm text marks the warning, and the timer's reset to an empty string
            // clears it again.
            AlarmWrong = !string.IsNullOrEmpty(value);
         }
      }

      [WarningParameter(Alias = "Alarm")]
      public bool AlarmWrong
      {
         get { return _alarmWrong; }
         set
         {
            _alarmWrong = value;
            RaisePropertyChanged("AlarmWrong");
         }
      }

      [MeasuredParameter(Alias = "CurrentState")]
      public CurrentState CurrentState
      {
         get { return _currentState; }
         set
         {
            // The stage is read before the new state is stored, so StageChanged carries the old
            // and new stage for channel 1; it is raised even when the value did not change.
            var prevStage = InstrumentStage;
            SetProperty(ref _currentState, value);
            StageChanged?.Invoke(this, new StageChangedEventArgs(1, prevStage, InstrumentStage));
            RaisePropertyChanged("InstrumentStage");
         }
      }

      [MeasuredParameter(Alias = "Temperature")]
      public double Temperature
      {
         get { return _temperature; }
         set
         {
            _temperature = value;
            RaisePropertyChanged("Temperature");
            // Recomputed on every reading with a 0.2-degree tolerance, e.g. target 40 and reading
            // 40.3 marks the temperature as wrong.
            TemperatureWrong = Math.Abs(Temperature - TargetTemperature) > 0.2;
         }
      }

      [WarningParameter(Alias = "Temperature")]
      public bool TemperatureWrong
      {
         get { return _temperatureWrong; }
         set
         {
            _temperatureWrong = value;
            RaisePropertyChanged("TemperatureWrong");
         }
      }

      [MeasuredParameter(Alias = "OpticalBalance")]
      public double OpticalBalance
      {
         get { return _opticalBalance; }
         set
         {
            // While IsLocked is set, polled and streamed readings are dropped and the last value
            // stays.
            if (IsLocked) return;
            _opticalBalance = value;
            RaisePropertyChanged("OpticalBalance");
         }
      }

      [MeasuredParameter(Alias = "S")]
      public double Signal
      {
         get { return _signal; }
         set
         {
            if (IsLocked) return;
            _signal = value;
            RaisePropertyChanged("Signal");
         }
      }

      [MeasuredParameter(Alias = "UnknownValue")]
      public double UnknownValue
      {
         get { return _unknownValue; }
         set
         {
            _unknownValue = value;
            RaisePropertyChanged("UnknownValue");
         }
      }

      /// <summary>
      /// The getter always returns an empty string, so any non-empty assignment sends one
      /// InverseRequest.
      /// </summary>
      [AssignedParameter(Alias = "Polarity")]
      public string Polarity
      {
         get { return string.Empty; }
         set
         {
            if (!string.IsNullOrEmpty(value))
               Send(Requests.InverseRequest);
            RaisePropertyChanged("Polarity");
         }
      }

      [AssignedParameter(Alias = "PolarityValue")]
      public int PolarityValue
      {
         get { return _polarityValue; }
         set
         {
            // Sends the inversion only when SetProperty reports an actual change, so assigning the
            // current value sends nothing.
            if (SetProperty(ref _polarityValue, value, PolarityValuePropertyName))
               Send(Requests.InverseRequest);
         }
      }

      /// <summary>
      /// The field is set before the device confirms. The setter then repeats the purge request
      /// every 500 ms until the reply reads exactly "PURGE ON" or "PURGE OFF" as wanted, or the
      /// link drops, blocking the caller the whole time.
      /// </summary>
      public bool PurgeControl
      {
         get { return _purgeControl; }
         set
         {
            SetProperty(ref _purgeControl, value);
            if (value)
            {
               while (_client.IsConnected && ResponseHelper.AsString(GetResponse(Requests.PurgeOnOffRequest, PurgePredicate)) != PurgeOn)
                  Thread.Sleep(500);
            }
            else
            {
               while (_client.IsConnected && ResponseHelper.AsString(GetResponse(Requests.PurgeOnOffRequest, PurgePredicate)) != PurgeOff)
                  Thread.Sleep(500);
            }
            RaisePropertyChanged("PurgeControl");
            IsPurgingChanged?.Invoke(this);
         }
      }

      public bool TempControl
      {
         get { return _tempControl; }
         set
         {
            SetProperty(ref _tempControl, value);
            // Sends the temperature request and accepts any reply; the result is not used.
            GetResponse(Requests.TempOnOffRequest, s => true);
         }
      }

      [AssignedParameter(Alias = "Temperature")]
      public int TargetTemperature
      {
         get { return _targetTemperature; }
         // Values are clamped to 35..55 first, e.g. 60 becomes 55, so an out-of-range value equal
         // to the clamped current setpoint returns without contacting the device.
         set
         {
            if (value > MaxTemperature)
               value = MaxTemperature;
            if (value < MinTemperature)
               value = MinTemperature;
            if (value == _targetTemperature)
               return;
            SetProperty(ref _targetTemperature, value, "TargetTemperature", "ControlledTemperature");
            GetResponse(Requests.TempOnOffRequest, s => true);
            // The loop body is empty: each check sends UpTemperatureRequest, up to 101 times,
            // until the reported setpoint reaches the value or the link drops; each check may wait
            // up to the 10 s timeout.
            for (var i = 0; i <= 100 && _client.IsConnected && GetTemperature() < value; i++)
            {
            }
         }
      }

      private int GetTemperature()
      {
         var value = ResponseHelper.AsInt(GetResponse(Requests.UpTemperatureRequest, DigitsPredicate));
         EventsLogger.Debug(this, String.Format("Current setted Temp = {0}", value));
         return value;
      }

      [AssignedParameter(Alias = "AutoZero")]
      public bool AutoZero
      {
         get { return _autoZero; }
         set
         {
            SetProperty(ref _autoZero, value);
         }
      }

      [ControlledParameter(Alias = "Temperature")]
      public int ControlledTemperature
      {
         get { return TargetTemperature; }
         set
         {
         }
      }

      [AssignedParameter(Alias = "Frequency")]
      public int Frequency
      {
         get { return _frequency; }
         set
         {
            // Indexes at or above the set size are clamped to the last one, 4 ("10Hz").
            if (value >= FrequencySet.Length)
               value = FrequencySet.Length - 1;
            SetProperty(ref _frequency, value);
            // The check asks the device for its current frequency text and compares it with the
            // chosen entry; AchieveHelper gets an empty action, that check and 20.
            AchieveHelper.Achieve(() => { },
                () => _client.IsConnected && GetFrequency() == FrequencySet[value],
                20);
            // Keeps the numeric rate in step with the chosen index, e.g. index 2 gives 2.
            FreqValue = FreqValueSet[value];
         }
      }

      private string GetFrequency()
      {
         var value = ResponseHelper.AsString(GetResponse(Requests.FrequencyRequest, FrequencyPredicate));
         EventsLogger.Debug(this, String.Format("Current setted frequency = {0}", value));
         return value;
      }

      [AssignedParameter(Alias = "FreqValue")]
      public double FreqValue
      {
         get { return _freqValue; }
         set
         {
            SetProperty(ref _freqValue, value);
         }
      }

      #region ISingleStartInstrument

      /// <summary>
      /// Maps the detector state to a generic stage: Initializing and Purge both count as Idle, and
      /// any other state gives None.
      /// </summary>
      public InstrumentStage InstrumentStage
      {
         get
         {
            switch (CurrentState)
            {
               case CurrentState.Initializing:
                  return InstrumentStage.Idle;
               case CurrentState.Ready:
                  return InstrumentStage.Ready;
               case CurrentState.Run:
                  return InstrumentStage.Run;
               case CurrentState.Purge:
                  return InstrumentStage.Idle;
               default:
                  return InstrumentStage.None;
            }
         }
      }

      public event StageChangedEventHandler StageChanged;

      #region Methods of ISingleStartInstrument

      /// <summary>
      /// Holds _updateSync so no poll cycle runs meanwhile; after an optional autozero it sends the
      /// start request up to six times. It stops early once PacketReaded has set Run or a parsed
      /// reply carries the start sign.
      /// </summary>
      public void Start()
      {
         lock (_updateSync)
         {
            var i = 0;
            if (AutoZero)
            {
               Send(Requests.AutozeroRequest);
            }
            for (; i <= 5; i++)
            {
               var response = ResponseHelper.AsStruct(GetResponse(Requests.StartRequest, StructPredicate));
               if (CurrentState == CurrentState.Run || response.StrValue == StartSign)
                  break;
            }
         }
      }

      /// <summary>
      /// The stop reply is requested with the struct predicate and its parsed value is discarded;
      /// the state is set to Ready whether or not a reply came.
      /// </summary>
      public void Stop()
      {
         lock (_updateSync)
         {
            ResponseHelper.AsDouble(GetResponse(Requests.StopRequest, StructPredicate));
            CurrentState = CurrentState.Ready;
         }
      }

      #endregion Methods of ISingleStartInstrument

      #endregion

      #endregion

      /// <summary>
      /// Turns purge off before an analysis, which blocks until the device confirms, and always
      /// returns null.
      /// </summary>
      public ManualResetEvent RunMethod()
      {
         if (PurgeControl)
         {
            PurgeControl = false;
         }
         return null;
      }
      /// <summary>
      /// Set by callers to freeze OpticalBalance and Signal at their current values.
      /// </summary>
      public bool IsLocked { get; set; }

      #region Implementation of IHPLCDetecttorPurgeSupport

      public void StandBy()
      {
      }
      public void Purge()
      {
         PurgeControl = true;
      }

      public void StopPurge()
      {
         PurgeControl = false;
      }

      public bool IsPurging()
      {
         return PurgeControl;
      }

      public event Action<IHPLCDetecttorPurgeSupport> IsPurgingChanged;

      #endregion
   }
}
