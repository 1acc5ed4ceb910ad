/*
 * Drives a serial-attached detector with single-byte requests and ASCII line replies, and
 * publishes its readings as notifying properties. Requests go through GetResponse, which sends a
 * byte and blocks on a shared event. DataReceived, fed by the connection, stores a matching reply
 * in a shared buffer and sets that event. After the Connected handler configures the unit, a
 * background loop polls temperature, optical balance and output once a second, except in Run, when
 * unsolicited lines update the signal directly. Alarm lines bypass the buffer and are cleared by a
 * one-shot timer three seconds after the last one.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.Common.Interfaces;
using Rennodex.GCEmulator.Communication;
using Rennodex.Converter.Logger;
using Rennodex.VirtualChromatograph.CALNOREN.Common;
using Rennodex.VirtualChromatograph.CALNOREN.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.RID9170
{
    #region Responce

    /// <summary>
    /// Extension helpers that decode the detector's ASCII replies; numeric fields are integers
    /// scaled by 1000, and a parse failure yields a fallback value instead of throwing.
    /// </summary>
    internal static class ResponseHelper
    {
        public static string AsString(this byte[] response)
        {
            // A null reply, as GetResponse returns on timeout, decodes to an empty string, so the
            // helpers below fall through to their fallbacks.
            if (response == null)
                return string.Empty;
            return Encoding.ASCII.GetString(response);
        }

        public static string[] AsSplitString(this byte[] response)
        {
            // Splits on single spaces, so consecutive spaces produce empty tokens.
            return response.AsString().Split(' ');
        }

        public static double AsDouble(this byte[] response)
        {           
            var str = response.AsSplitString().FirstOrDefault();
            if (string.IsNullOrEmpty(str))
                return double.NaN;
            try
            {
                // Scales the first token by 1/1000, e.g. "-1234 ..." gives -1.234; non-integer
                // text or overflow yields NaN.
                return int.Parse(str) / 1000.0;
            }
            catch (Exception)
            {
                return double.NaN;
            }
        }

        public static int AsInt(this byte[] response)
        {
            var str = response.AsSplitString().FirstOrDefault();
            if (string.IsNullOrEmpty(str))
                return 0;
            try
            {
                // Unscaled, unlike AsDouble; a missing or unparsable first token gives 0.
                return int.Parse(str);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public static StructResponse AsStruct(this byte[] response)
        {
            // Fields are filled left to right, and the partial result is kept when a later field
            // is missing or fails to parse. For example, "1500 -200 !SA" gives 1.5, -0.2 and
            // "!SA", while "1500 x" gives 1.5 and leaves the rest unset.
            StructResponse result = new StructResponse();
            try
            {
                var str = response.AsSplitString();
                if (str.Length < 1) return result;
                result.Value1 = int.Parse(str[0]) / 1000.0;
                if (str.Length < 2) return result;
                result.Value2 = int.Parse(str[1]) / 1000.0;
                if (str.Length < 3) return result;
                result.StrValue = str[2];
                return result;
            }
            catch
            {
                return result;
            }
        }
    }

    #endregion 

   /// <summary>
   /// Used by the connection's callbacks, by the polling thread started in Connected and by callers
   /// of the public members. Request/reply exchanges are serialized on _responceSync, and polling
   /// is paused by holding _updateSync.
   /// </summary>
   internal class Device : NotifyPropertyChanged, ILcDiagnosticsLogSupport, ILcRemoteDevice, ILcPurgeDetectorSupport, ILcStandBySupport
    {
        #region Приватные поля

        /// <summary>
        /// One-shot timer that stays idle until DataReceived arms it; when it fires it clears
        /// Alarm.
        /// </summary>
        private readonly Timer _alarmTimer;
        /// <summary>
        /// Predicate of the latest GetResponse; DataReceived sets the reply event only for lines it
        /// accepts, so unrelated lines do not end the wait.
        /// </summary>
        private Predicate<string> _checkResponse;
        /// <summary>
        /// Bounds applied by the TargetTemperature setter.
        /// </summary>
        private const int MinTemperature = 35;
        private const int MaxTemperature = 55;
        private const string PurgeOff = "PURGE OFF";
        private const string PurgeOn = "PURGE ON";
        private const string StartSign = "!SA";
        private const string StopSign = "!HL";
        private const string AlarmSign = "ALARM:";
        private readonly SerialConnection _connection;

        #endregion

        #region Публичные свойста

        public const string Id = "OKFRID";
        [IgnoreParameter]
        string ILcDevice.Id { get { return Id; } }

        [IgnoreParameter]
        public string Serial
        {
            get { return "NS"; }
        }
        [IgnoreParameter]
        public string Name { get { return Properties.Resources.RID9170Plugin_Name; } }

        #endregion

        public Device()
        {
            // Defaults to 9600 baud on the first serial port name the system lists, which is null
            // when there are none.
            _connection = new SerialConnection(isText: true)
            {
                BaudRate = SerialBaudRate.BaudRate9600,
                Port = SerialPort.GetPortNames().FirstOrDefault()
            };
            _connection.CheckConnected += CheckConnected;
            _connection.DataReceived += DataReceived;
            _connection.Connected += Connected;
            _connection.Disconnected += Disconnected;
            Parameters = new FlatParams(new object[] { this }, Id); 
            // Created without a due time, so it does not fire until DataReceived calls Change.
            // Firing resets Alarm, which also clears AlarmWrong.
            _alarmTimer = new Timer(_ =>
                {
                    Alarm = "";
                });
        }

        /// <summary>
        /// Polling loop run on a background thread started from Connected. It exits when the
        /// connection drops, and a failed iteration is logged without stopping the loop.
        /// </summary>
        private void Update()
        {
            while (_connection.IsConnected)
            {
                try
                {
                    // Holding _updateSync lets StartAnalysis and StopAnalysis exclude a whole
                    // polling round, so their requests are not interleaved with these.
                    lock (_updateSync)
                    {
                        try
                        {
                            // In Run the detector streams output lines on its own, and
                            // DataReceived handles them. The continue still passes through the
                            // outer finally, so the loop keeps sleeping one second between checks.
                            if (CurrentState == CurrentState.Run)
                                continue;
                            Temperature = GetResponse(Requests.TemperatureRequest, DigitsPredicate).AsDouble();
                            OpticalBalance = GetResponse(Requests.OpticalBalanceRequest, DigitsPredicate).AsDouble();
                            var response = GetResponse(Requests.OutputRequest, StructPredicate).AsStruct();
                            Signal = response.Value1;
                            UnknownValue = response.Value2;
                            // Purge takes priority, then any temperature or alarm fault gives
                            // Invalid; e.g. with purge off and a reading 0.3 away from the target,
                            // the state becomes Invalid.
                            CurrentState = PurgeControl ? CurrentState.PurgeOn : TemperatureWrong || AlarmWrong ? CurrentState.Invalid : CurrentState.Ready;
                            
                        }
                        finally
                        {
                        }
                    }


                }
                catch (Exception e)
                {
                    EventsLogger.Error(this, e);
                }
                finally
                {
                    // Runs on success, failure and skip alike, spacing polling rounds one second
                    // apart.
                    Thread.Sleep(1000);
                }
            }
        }

        private void Disconnected(object sender, EventArgs e)
        {
            // Wakes any GetResponse blocked on the 10 second wait, which then returns the last
            // stored buffer instead of waiting out the timeout.
            _response.Set();
        }

        private void Connected(object sender, EventArgs e)
        {
            // Runs outside the Connected event, so the 3 second pause and the blocking requests
            // below do not run inside the handler.
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    // Stops any run first and pauses 3 seconds before querying. Polling starts
                    // only after this configuration, so its requests cannot interleave with these.
                    Send(Requests.StopRequest);
                    Thread.Sleep(3000);
                    Model = GetResponse(Requests.ModelRequest, ModelPredicate).AsString();
                    // Setting false blocks until the unit reports purge off.
                    PurgeControl = false;
                    // Maps the reported label to an index shifted down by one with wrap-around.
                    // "2Hz" (index 2) gives 1, "LOW" (index 0) gives 4, and an unrecognized reply
                    // (index -1) gives 3; the Frequency setter then also sets FreqValue.
                    Frequency = (FrequencySet.ToList().IndexOf(GetResponse(Requests.FrequencyRequest, FrequencyPredicate).AsString()) - 1 + FrequencySet.Length)%FrequencySet.Length;
                    // Background, so it does not keep the process alive; it runs until IsConnected
                    // turns false.
                    var thread = new Thread(Update)
                    {
                        IsBackground = true
                    };
                    thread.Start();
                }
                catch (Exception ex)
                {
                    EventsLogger.Error(this, ex);
                }
            });
        }

        private static bool IsAlarm(string s)
        {
            // Lines that contain the alarm prefix, end in "ow" or start with a NUL character count
            // as alarms. They are never stored as replies and never complete a request.
            return s.Contains(AlarmSign) || s.EndsWith("ow") || s.StartsWith("\0");
        }

        private bool StructPredicate(string s)
        {
            // Accepts a line of at least three space-separated fields whose first field, with +
            // and - removed, passes IsDigitsOnly, e.g. "-1500 20 !SA".
            var split = s.Split(' ').ToArray();
            if (split.Length < 3)
                return false;
            return (split[0].Replace("+", "").Replace("-", "")).IsDigitsOnly();
        }

        /// <summary>
        /// Labels as the detector reports them; FreqValueSet holds the matching rates at the same
        /// indexes, so index 3 gives "5Hz" and 5.
        /// </summary>
        private static readonly string[] FrequencySet = { "LOW", "1Hz", "2Hz", "5Hz", "10Hz" };

        private static bool FrequencyPredicate(string s)
        {
            return FrequencySet.Contains(s);
        }

        private static readonly double[] FreqValueSet = { 0.4, 1, 2, 5, 10 };

        private static bool PurgePredicate(string s)
        {
            // Uses Contains, while PurgeControl compares the whole reply for equality, so a reply
            // with extra text completes the request but keeps that loop going.
            return s.Contains(PurgeOn) || s.Contains(PurgeOff);
        }

        private static bool ModelPredicate(string s)
        {
            return s.Contains("I750");
        }

        private bool DigitsPredicate(string s)
        {
            // Round-trips through ASCII bytes so it tokenizes exactly like AsSplitString on a
            // received buffer; it checks only the first field.
            var str = Encoding.ASCII.GetBytes(s).AsSplitString().FirstOrDefault();
            if (string.IsNullOrEmpty(str))
                return false;
            return str.Replace("+","").Replace("-","").IsDigitsOnly();
        }

        private bool CheckConnected(SerialPort port)
        {
            try
            {
                // Probe byte; any reply within 100 ms counts as connected.
                port.Write(new byte[] {73}, 0, 1);
                Thread.Sleep(100);
                try
                {
                    var readCount = port.BytesToRead;
                    if (readCount > 0)
                        port.ReadExisting();
                    return readCount > 0;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e);
            }
            return false;
        }

        /// <summary>
        /// Handles one received line. Stored replies complete GetResponse, and while running,
        /// output lines update Signal and UnknownValue directly.
        /// </summary>
        private void DataReceived(System.IO.Stream stream)
        {
            try
            {
                var s = String.Empty;
                try
                {
                    // After one byte is skipped, the buffer is Length - 2 long, so one trailing
                    // byte is not read; e.g. a 10-byte stream yields an 8-byte buffer. Short
                    // streams still get 3 bytes, with the unfilled ones left zero.
                    stream.ReadByte();
                    var buffer = new byte[Math.Max(stream.Length - 2, 3)];
                    stream.Read(buffer, 0, buffer.Length);
                    RaiseRx(this, new ArraySegment<byte>(buffer), buffer.AsString());
                    s = buffer.AsString();
                    if (IsAlarm(s))
                    {
                        var alarm = s;
                        // Alarm updates go through the queue processor instead of the receive
                        // path. Each alarm restarts the 3 second timer, so Alarm stays set until
                        // alarms stop arriving.
                        _queueProcessor.Process(() =>
                            {
                                Alarm = alarm;
                                _alarmTimer.Change(3000, 0);
                            });
                    // Returns before _buffer is replaced, so an alarm never overwrites a pending
                    // reply; the finally below also skips the event for it.
                    return;
                }
                    // Stored before the filters below, so purge, model and status replies are all
                    // visible to WaitForResponse.
                    _buffer = buffer;
                    // Purge and model replies need no state handling; the finally still completes
                    // their request.
                    if (PurgePredicate(s))
                        return;
                    if (ModelPredicate(s))
                        return;
                    var buffStruct = _buffer.AsStruct();
                    // A third field of !SA enters Run once; a repeat while already running falls
                    // through to the signal update below.
                    if (buffStruct.StrValue == StartSign && CurrentState != CurrentState.Run)
                    {
                        CurrentState = CurrentState.Run;
                        return;
                    }
                    if (buffStruct.StrValue == StopSign)
                    {
                        CurrentState = CurrentState.Ready;
                        return;
                    }
                    // Update polling is paused in Run, so these unsolicited lines are then the
                    // only signal source.
                    if (CurrentState == CurrentState.Run)
                    {
                        Signal = buffStruct.Value1;
                        UnknownValue = buffStruct.Value2;
                    }
                }
                finally
                {
                    // Signals the waiting request only for non-alarm lines that its predicate
                    // accepts; before any request has been made, any non-alarm line signals.
                    if (!IsAlarm(s) && (_checkResponse == null || _checkResponse(s)))
                        _response.Set();
                }
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e);
            }
        }

        [IgnoreParameter] public FlatParams Parameters { get; private set; }

        [IgnoreParameter]
        public ILcConnection Connection
        {
            get
            {
                return _connection;
            }
        }

        /// <summary>
        /// Blocks until the unit confirms purge off, because the PurgeControl setter waits for that
        /// reply.
        /// </summary>
        public void RunMethod()
        {
            PurgeControl = false;
        }
        [IgnoreParameter]
        public bool IsReady
        {
            get { return CurrentState == CurrentState.Ready; }
        }

        public void StartAnalysis()
        {
            // Holds _updateSync so the poller is paused for the whole start sequence.
            lock(_updateSync)
            {
                if (AutoZero)
                    Send(Requests.AutozeroRequest);
                // Sends the start request up to six times (i from 0 to 5). It stops once
                // DataReceived has switched to Run or a reply carries the start sign in its third
                // field.
                for (int i = 0; i <= 5; i++)
                {
                    var result = GetResponse(Requests.StartRequest, StructPredicate).AsStruct();
                    if (CurrentState == CurrentState.Run)
                        break;
                    if (result.StrValue == StartSign)
                        break;
                }
            }
        }

        public void StopAnalysis()
        {
            lock (_updateSync)
            {
                // The parsed value is discarded; the call only waits for a reply or the timeout
                // before the state is forced back to Ready.
                GetResponse(Requests.StopRequest, StructPredicate).AsDouble();
                CurrentState = CurrentState.Ready;
            }
        }

        /// <summary>
        /// Serializes whole request/reply exchanges. Send and WaitForResponse take it again inside
        /// GetResponse, which works because Monitor locks are reentrant.
        /// </summary>
        private readonly object _responceSync = new object();
        /// <summary>
        /// Held by each polling round and by StartAnalysis and StopAnalysis.
        /// </summary>
        private readonly object _updateSync = new object();
        /// <summary>
        /// Manual-reset, so GetResponse must Reset it before sending; otherwise a signal left from
        /// an earlier reply would end the next wait at once.
        /// </summary>
        private readonly ManualResetEvent _response = new ManualResetEvent(false);
        /// <summary>
        /// Latest non-alarm line; DataReceived writes it and WaitForResponse reads it.
        /// </summary>
        private byte[] _buffer = new byte[0];
        private readonly QueueProcessor _queueProcessor = new QueueProcessor(1000);
        private const int ResponseTimeOut = 10000; //10sek


        private byte[] GetResponse(Requests request, Predicate<string> predicate)
        {
            lock (_responceSync)
            {
                // The event is reset and the predicate set before sending, so a reply arriving
                // right after the write is matched against this request, not the previous one.
                _response.Reset();
                _checkResponse = predicate;
                Send(request);
                var response = WaitForResponse(request);
                if (response == null)
                    return null;
                var c = Encoding.ASCII.GetString(response);
                // A reply can still fail the predicate, e.g. when Disconnected set the event or
                // _buffer was replaced after the event was set; it is logged but still returned.
                if (!predicate(c))
                    EventsLogger.Info(
                        this, "На запрос {0} получен неожиданный ответ {1}", request, c);
                return response;
            }  
        }

        private byte[] WaitForResponse(Requests request)
        {
            lock (_responceSync)
            {
                // Returns null after 10 seconds without a matching reply; the parse helpers turn
                // null into their fallback values.
                if (!_response.WaitOne(ResponseTimeOut))
                {
                    EventsLogger.Info(this, string.Format("Нет ответа на запрос {0}", request));
                    return null;
                }
                return _buffer;
            }
        }
        
        private void Send(Requests request)
        {
            lock (_responceSync)
            {
                // The request's enum value is the single byte sent, while Tx logs its name.
                _connection.Write(new[] {(byte) request});
                RaiseTx(this, new ArraySegment<byte>(Encoding.UTF8.GetBytes(request.ToString())), request.ToString());
            }
        }

        [MeasuredParameter(Alias = "Model")]
        public string Model
        {
            get { return _model; }
            set
            {
                SetProperty(ref _model, value);
            }
        }
        private string _model;

        #region Состояние и ошибки

        [MeasuredParameter(Alias = "Alarm")]
        public string Alarm
        {
            get { return _alarm; }
            set
            {
                SetProperty(ref _alarm, value);
                // Any non-empty alarm marks a warning; the alarm timer clearing it to empty resets
                // the flag.
                AlarmWrong = !string.IsNullOrEmpty(value); 
            }
        }
        private string _alarm;

        private bool _alarmWrong;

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
                SetProperty(ref _currentState, value);
            }
        }
        private CurrentState _currentState;

        [MeasuredParameter(Alias = "Temperature")]
        public double Temperature
        {
            get { return _temperature; }
            set
            {
                _temperature = value;
                RaisePropertyChanged("Temperature");
                // A deviation over 0.2 from the target marks a warning, e.g. 40.3 against 40. A
                // NaN reading compares false and leaves the flag off.
                TemperatureWrong = Math.Abs(Temperature - TargetTemperature) > 0.2;
            }
        }
        private double _temperature;

        private bool _temperatureWrong;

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
                _opticalBalance = value;
                RaisePropertyChanged("OpticalBalance");
            }
        }
        private double _opticalBalance;

        [MeasuredParameter(Alias = "S")]
        public double Signal
        {
            get { return _signal; }
            set
            {
                _signal = value; 
                RaisePropertyChanged("Signal");
            }
        }
        private double _signal;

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
        private double _unknownValue;

        [ConfigParameter(Alias = "Polarity")]
        public string Polarity
        {
            // Always reads back empty. Any non-empty value sends the inverse request once, so the
            // text itself is ignored, and an empty value sends nothing.
            get { return string.Empty; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                    Send(Requests.InverseRequest);
                RaisePropertyChanged("Polarity");
            }
        }

        #endregion

        [ConfigParameter(Alias="PurgeControl")]
        public bool PurgeControl
        {
            get { return _purgeControl; }
            set
            {
                // The field is stored before confirmation, so readers see the new value while the
                // loop below is still running.
                SetProperty(ref _purgeControl, value);
                if (value)
                {
                    // Repeats the same request until the reply text equals PurgeOn exactly, with
                    // no retry limit; only a disconnect ends it early. A timeout gives null, which
                    // reads as empty and retries.
                    do
                    {
                        if (_connection.IsConnected == false)
                            break;
                    } while (GetResponse(Requests.PurgeOnOffRequest, PurgePredicate).AsString() != PurgeOn);
                }
                else
                {
                    // Mirror of the loop above, waiting for PurgeOff; the condition itself sends
                    // each request.
                    while ((_connection.IsConnected) && (GetResponse(Requests.PurgeOnOffRequest, PurgePredicate).AsString() != PurgeOff)){}
                }
                RaisePropertyChanged("PurgeControl");
            }
        }
        private bool _purgeControl;

        [IgnoreParameter]
        public bool TempControl
        {
            get { return _tempControl; }
            set
            {
                SetProperty(ref _tempControl, value);
                // Sends the same request whatever the value, and any reply is accepted.
                GetResponse(Requests.TempOnOffRequest, s => true);
            }
        }
        private bool _tempControl;

        private int _targetTemperature = 34;
        [ModeParameter(Alias="Temperature")]
        public int TargetTemperature
        {
            get { return _targetTemperature; }
            set
            {
                // Clamps to 35..55, e.g. 60 becomes 55 and 20 becomes 35.
                if (value > MaxTemperature) value = MaxTemperature;
                if (value < MinTemperature) value = MinTemperature;                
                // Passes ControlledTemperature too, since that property reads this value.
                SetProperty(ref _targetTemperature, value, "TargetTemperature", "ControlledTemperature");
                GetResponse(Requests.TempOnOffRequest, s => true);
                // The body is empty because the condition sends each query. It repeats until the
                // reported setpoint reaches the target, for at most 100 tries or until disconnect;
                // a failed read gives 0 and keeps the loop going.
                for (var i = 0; _connection.IsConnected && GetTemperature() < value && i < 100; i++)
                {
                }
            }
        }

        private int GetTemperature()
        {
            // Parsed unscaled with AsInt so it compares directly with the integer target; no reply
            // or an unparsable one gives 0.
            var result = GetResponse(Requests.UpTemperatureRequest, DigitsPredicate).AsInt();
            EventsLogger.Debug(this, string.Format("Current setted Temp = {0}", result));
            return result;
        }

        [ConfigParameter(Alias = "AutoZero")]
        public bool AutoZero
        {
            get { return _autoZero; }
            set
            {
                SetProperty(ref _autoZero, value);
            }
        }
        private bool _autoZero;

        [TargetParameter(Alias="Temperature")]
        public int ControlledTemperature
        {
            // Read-only mirror that exposes the same value as the target parameter.
            get { return TargetTemperature; }
        }

        #region Частота

        [ConfigParameter(Alias = "Frequency")]
        public int Frequency
        {
            get { return _frequency; }
            set
            {
                // Clamps only the upper end, e.g. 7 becomes 4.
                if (value >= FrequencySet.Length)
                    value = FrequencySet.Length - 1;
                SetProperty(ref _frequency, value);
                // With an empty action, this keeps checking the reported label against
                // FrequencySet[value], passing 20 as the helper's limit.
                AchieveHelper.Achieve(() => { }, () => _connection.IsConnected && GetFrequency() == FrequencySet[value], 20);
                // Index-aligned lookup, e.g. index 0 gives 0.4.
                FreqValue = FreqValueSet[value];
            }
        }
        private int _frequency;
        
        private string GetFrequency()
        {
            var result = GetResponse(Requests.FrequencyRequest, FrequencyPredicate).AsString();
            EventsLogger.Debug(this, string.Format("Current setted frequency = {0}", result));
            return result;
        }

        [ConfigParameter(Alias="FreqValue")]
        public double FreqValue
        {
            get { return _freqValue; }
            set
            {
                SetProperty(ref _freqValue, value);
            }
        }
        private double _freqValue;

        #endregion
        #region ILcStandBySupport

        void ILcStandBySupport.StandBy()
        {
            // Standby turns purge on and blocks until the unit confirms it.
            PurgeControl = true;
        }

        void ILcStandBySupport.Stop()
        {
        }

        #endregion

        #region ILcPurgeDetectorSupport

        void ILcPurgeDetectorSupport.Purge()
        {
            PurgeControl = true;
        }

        void ILcPurgeDetectorSupport.StopPurge()
        {
            PurgeControl = false;
        }

        #endregion

        public event Action<ILcDiagnosticsLogSupport, ArraySegment<byte>, string> Rx;
        public event Action<ILcDiagnosticsLogSupport, ArraySegment<byte>, string> Tx;
        
        protected virtual void RaiseRx(ILcDiagnosticsLogSupport arg1, ArraySegment<byte> arg2, string message)
        {
            var handler = Rx;
            // The handler is copied first, so an unsubscribe between the check and the call cannot
            // cause a null reference.
            if (handler != null) handler(arg1, arg2, message);
        }
        protected virtual void RaiseTx(ILcDiagnosticsLogSupport arg1, ArraySegment<byte> arg2, string message)
        {
            var handler = Tx;
            if (handler != null) handler(arg1, arg2, message);
        }    
    }
}
