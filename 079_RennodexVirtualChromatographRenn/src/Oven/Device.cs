/*
 * Drives a remote two-channel temperature controller with two valve programs over TCP. A set of
 * reusable packet objects is bound to the device's properties through FlatParams, and any
 * parameter change on a packet puts that packet on a send queue. Sending is pulled by the
 * connection: each NeedData call takes one queued packet, serializes it, encodes it and writes it,
 * and a timer started on connect queues an init packet every second. Incoming bytes pass through a
 * frame processor into PacketReded, which runs under _syncReceive with the change handler
 * detached, so values copied from the device are not echoed back. Programs go out one step per
 * packet, and each step waits for the device's reply through PacketEventManager before the next.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using NotifyPropertyChanged = Rennodex.VirtualChromatograph.Common.Helpers.NotifyPropertyChanged;
using Rennodex.VirtualChromatograph.Common.Interfaces;

namespace Rennodex.VirtualChromatograph.Rennodex.Oven
{
    /// <summary>
    /// One instance owns one connection and one reused object per packet kind; the same objects
    /// serve for reading, writing and identity checks.
    /// </summary>
    class Device : NotifyPropertyChanged, ILcDiagnosticsLogSupport, ILcRemoteDevice, ILcPassiveDevice, ILcExtStartDevice, ILcLeakControlDevice
    {
        /// <summary>
        /// Built from this device and the packets; its ParameterChanged event is what routes edited
        /// packets onto the send queue.
        /// </summary>
        private readonly FlatParams _parameters;
        private readonly TcpConnection _connection;
        private readonly PacketSerializer _packetSerializer;
        /// <summary>
        /// Packets known to the serializer and exposed as parameter sources.
        /// </summary>
        private readonly IPacket[] _packets;
        /// <summary>
        /// Recreated on each connect and disposed on disconnect.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// Timer period in milliseconds for the periodic init packet.
        /// </summary>
        const int SendSupportPacketInterval = 1000;
        private readonly FrameProcessor _frameProcessor;
        /// <summary>
        /// Shared with DevicePlugin so plugin and device report the same identifier.
        /// </summary>
        internal const string ID = "RennodexOven";
        public event EventHandler OnExternalStart;

        protected virtual void RaiseOnExternalStart()
        {
            OnExternalStart?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Field initializers run before this body, so every packet field referenced here is
        /// already constructed.
        /// </summary>
        public Device()
        {
            //Creating all packets
            _packets = new IPacket[] { _informPacket, _configPacket, _radiatorIModePacket, _radiatorIIModePacket, _valveIModePacket, _valveIIModePacket, _statePacket, _diagnosticsPacket, _commandPacket, _targetTempPacket };

            //Готовим объект для сериализации/десериализации пакетов
            _packetSerializer = new PacketSerializer(_packets);

            // The device itself comes first, then the packets, as objects whose members become
            // parameters.
            var parameters = new List<object>() { this };
            parameters.AddRange(_packets);
            
            _frameProcessor = new FrameProcessor();
            // Called once per complete frame assembled from the raw byte stream.
            _frameProcessor.PacketReaded = PacketReded;

            // The same lock object that guards packet fields in this class is handed to
            // FlatParams.
            _parameters = new FlatParams(parameters, Id, null, true, _syncReceive);
            _parameters.ParameterChanged += ParameterChanged;

            _connection = new TcpConnection { Ip = new System.Net.IPAddress(new byte[] { 10, 10, 10, 130 }), Port = 4242 };
            // Connection events drive the session: Connected starts it, DataReceived feeds
            // incoming bytes and NeedData is the hook for outgoing ones.
            _connection.Connected += Connected;
            _connection.Disconnected += Disconnected;
            _connection.DataReceived1 += DataReceived;
            _connection.NeedData += NeedData;
        }

        public event Action<ILcDiagnosticsLogSupport, ArraySegment<byte>, string> Rx;
        public event Action<ILcDiagnosticsLogSupport, ArraySegment<byte>, string> Tx;

        /// <summary>
        /// Exceptions from diagnostics subscribers are swallowed so a failing log handler cannot
        /// abort packet processing; the text argument is always null.
        /// </summary>
        protected virtual void RaiseRx(ILcDiagnosticsLogSupport arg1, ArraySegment<byte> arg2)
        {
            try
            {
                Rx?.Invoke(arg1, arg2, null);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Same as RaiseRx for outgoing frames.
        /// </summary>
        protected virtual void RaiseTx(ILcDiagnosticsLogSupport arg1, ArraySegment<byte> arg2)
        {
            try
            {
                Tx?.Invoke(arg1, arg2, null);
            }
            catch
            {
                // ignored
            }
        }
        public event Action<ILcLeakControlDevice> OnLeakDetected;

        /// <summary>
        /// Raised from PacketReded when a state packet carries the leakage flag.
        /// </summary>
        protected virtual void RaiseLeakDetected(ILcLeakControlDevice obj)
        {
            OnLeakDetected?.Invoke(obj);
        }

        /// <summary>
        /// Changes on the device object itself are ignored; only packet senders count. The queue
        /// holds the packet reference, so the values serialized are whatever the packet holds when
        /// NeedData dequeues it, and repeated changes can queue it several times.
        /// </summary>
        private void ParameterChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!(sender is IPacket packet)) return;
            if (ReferenceEquals(packet, _informPacket))
            {
                // Serial is computed from the inform packet, so bindings must re-read it.
                RaisePropertyChanged("Serial");
            }
            _packetQueue.Enqueue(packet);
        }

        private void Connected(object sender, EventArgs e)
        {
            // Assigning through the setters clears cached radiator programs from a previous
            // session; with an empty array the send loop runs zero steps.
            RadiatorIProgram = new float[] { };
            RadiatorIIProgram = new float[] { };

            // Drops any partial frame left from the previous session.
            _frameProcessor.Reset();
            // Due time 0 means the first init packet is queued at once, then every
            // SendSupportPacketInterval ms on a thread-pool thread.
            _timer = new Timer(state => _packetQueue.Enqueue(_initPacket));
            _timer.Change(0, SendSupportPacketInterval);

            // Asks the device for its information right after connecting.
            _packetQueue.Enqueue(_informPacket);
            RaisePropertyChanged("IsReady");
        }

        private void Disconnected(object sender, EventArgs e)
        {
            // Nothing to stop if Connected never ran.
            if (_timer == null) return;
            _timer.Dispose();
            RaisePropertyChanged("IsReady");
        }
        
        /// <summary>
        /// The whole handler runs under _syncReceive with ParameterChanged detached, because
        /// deserializing writes into the shared packet objects and would otherwise queue them
        /// straight back to the device. The finally block reattaches the handler on every exit
        /// path, including the early returns.
        /// </summary>
        private void PacketReded(ArraySegment<byte> data)
        {
            lock (_syncReceive)
            {
                _parameters.ParameterChanged -= ParameterChanged;
                try
                {
                    // Every frame is reported to diagnostics before parsing, even one that later
                    // fails.
                    RaiseRx(this, data);

                    try
                    {
                        var br = new BinaryReader(new MemoryStream(data.Array));
                        // The identity checks below only match when this returns one of the shared
                        // packet instances.
                        var packet = _packetSerializer.Deserialize(br);
                        //Если готовится пакет - установим сигнал о его подготовке для продолжения параллельной работы функции получения пакета с устройства
                        if (packet == null) return;
                        // When a sender is waiting for this packet, signalling it is the only
                        // handling and the reply's values are not copied into properties. Events
                        // are never removed, so once a packet has been waited on, its later
                        // arrivals are also consumed here.
                        if (_packetEventManager.Set(packet)) return;
                        // Only a start-analysis command does anything; other commands from the
                        // device are dropped.
                        if (packet is CommandPacket command)
                        {
                            if (command.Command == (byte)CommandPacket.Commands.StartAnalysis)
                            {
                                RaiseOnExternalStart();
                            }
                            return;
                        }
                        
                        if (packet is StatePacket state)
                        {
                            // State changes can flip IsReady, so it is re-announced on every state
                            // packet.
                            RaisePropertyChanged("IsReady");
                            TemperatureI = state.TemperatureRadiatorI;
                            TemperatureII = state.TemperatureRadiatorII;
                            // ErrorCode is tested as a flag set, so a leak is reported even when
                            // combined with other flags.
                            if (state.ErrorCode.HasFlag(ErrorCode.ERR_LEAKAGE)) RaiseLeakDetected(this);
                        }

                        // Compared by reference because the target temperature packet is matched
                        // as the shared instance.
                        if (ReferenceEquals(packet, _targetTempPacket))
                        {
                            TargetTemperatureI = _targetTempPacket.TargetTempRadiatorI;
                            TargetTemperatureII = _targetTempPacket.TargetTempRadiatorII;
                        }

                        if (packet is RadiatorIModePacket mode1)
                        {
                            // The backing field is written directly so the public setter does not
                            // send the program back to the device.
                            SetRadiatorProgram(mode1, ()=> RadiatorIProgram, f => _radiatorIProgram = f, () => RaisePropertyChanged("RadiatorIProgram"));
                        }

                        if (packet is RadiatorIIModePacket mode2)
                        {
                            SetRadiatorProgram(mode2, ()=> RadiatorIIProgram, f => _radiatorIIProgram = f, () => RaisePropertyChanged("RadiatorIIProgram"));
                        }

                        if (packet is ValveIModePacket mode3)
                        {
                            // Valve programs are updated the same way, one step per packet.
                            SetValveProgram(mode3, ()=> ValveIProgram, f => _valveIProgram = f, () => RaisePropertyChanged("ValveIProgram"));
                        }
                        if (packet is ValveIIModePacket mode4)
                        {
                            SetValveProgram(mode4, ()=> ValveIIProgram, f => _valveIIProgram = f, () => RaisePropertyChanged("ValveIIProgram"));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logs failures while deserializing or applying a packet.
                        EventsLogger.Error(this, ex,
                            "Не удалось обработать пакет данных с термостата Rennodex-Crystal {84C3EB78-F39B-43D5-BC06-A85389842143}");
                    }
                }
                catch (Exception ex)
                {
                    EventsLogger.Error(this, ex,
                        "Не удалось прочитать пакет данных от термостата Rennodex-Crystal {9B46DFB8-A25A-41A6-AF5F-9FC4F31A01E1}}");
                }
                finally
                {
                    // Reattached here so the handler is restored even when processing throws.
                    _parameters.ParameterChanged += ParameterChanged;
                }
            }
        }

        private void DataReceived(ArraySegment<byte> data)
        {
            // The frame processor calls PacketReded for each complete frame it finds.
            _frameProcessor.Read(data);
        }

        /// <summary>
        /// A program is a flat float list of (time, temperature) pairs. The cached list is resized
        /// to StepCount pairs, then one pair is overwritten. Example: cached 3 steps (6 floats) and
        /// a packet with StepCount 2, StepNumber 1, Time 10, Temperature 60 gives 4 floats with
        /// indices 2 and 3 set to 10 and 60. A StepNumber at or beyond StepCount throws, and the
        /// caller logs it.
        /// </summary>
        private void SetRadiatorProgram(RadiatorModePacket packet, Func<float[]> getter, Action<float[]> setter, Action postSetAction)
        {
            if (packet == null) return;
            //Note: ToList() needs to prevent pins from remaining into setter
            var program = AdjustListCounth(getter().ToList(), packet.StepCount * 2);
            // A step count of zero means the device holds no program, so the cache is emptied and
            // the change is announced.
            if (program.Count == 0)
            {
                setter(new float[0]);
                postSetAction();
                return;
            }
            
            program[packet.StepNumber*2] = packet.Time;
            program[packet.StepNumber*2 + 1] = packet.Temperature;
            setter(program.ToArray());
            postSetAction();
        }

        /// <summary>
        /// Same layout as radiator programs, with valve position in place of temperature. Unlike
        /// SetRadiatorProgram, a step count of zero leaves the cached program and its notification
        /// untouched.
        /// </summary>
        private void SetValveProgram(ValveModePacket packet, Func<float[]> getter, Action<float[]> setter, Action postSetAction)
        {
            if (packet == null) return;
            var program = AdjustListCounth(getter().ToList(), packet.StepCount * 2);
            if (program.Count == 0) return;
            program[packet.StepNumber*2] = packet.Time;
            program[packet.StepNumber*2 + 1] = packet.ValvePosition;
            setter(program.ToArray());
            postSetAction();
        }

        /// <summary>
        /// Splits the flat list into steps and sends them one at a time through the single shared
        /// packet object. Example: [5, 40, 10, 60] gives step 0 (5, 40) and step 1 (10, 60), both
        /// with StepCount 2. A trailing odd value is ignored, and an empty list sends nothing.
        /// </summary>
        private void SendRadiatorProgram(RadiatorModePacket packet, IList<float> program)
        {
            var count = program.Count / 2;
            for (byte i = 0; i + 1 < program.Count; i += 2)
            {
                lock (_syncReceive)
                {
                    try
                    {
                        // Detached so these field writes do not queue the packet through
                        // ParameterChanged; the packet is queued explicitly once all four fields
                        // are consistent.
                        _parameters.ParameterChanged -= ParameterChanged;
                        
                        packet.StepNumber = (byte)(i/2);
                        packet.StepCount = (byte)count;
                        packet.Time = program[i];
                        packet.Temperature = program[i + 1];
                        //пакет в очередь на отправку и ждать события вызова из очереди
                    }
                    finally
                    {
                        _parameters.ParameterChanged += ParameterChanged;
                    }
                }
                _packetQueue.Enqueue(packet);
                // Blocks the calling thread, usually a property setter, for up to 3 s per step
                // until PacketReded signals the reply. A timeout does not stop the loop, so the
                // next step overwrites the packet anyway.
                _packetEventManager.WaitPacket(packet).WaitOne(3000);
            }
        }

        /// <summary>
        /// Same stepping as SendRadiatorProgram, but the position is cut to a byte and each step
        /// waits at most 1 s.
        /// </summary>
        private void SendValverProgram(ValveModePacket packet, IList<float> program)
        {
            var count = program.Count / 2;
            for (byte i = 0; i + 1 < program.Count; i += 2)
            {
                lock (_syncReceive)
                {
                    try
                    {
                        _parameters.ParameterChanged -= ParameterChanged;
                        
                        packet.StepNumber = (byte)(i/2);
                        packet.StepCount = (byte)count;
                        packet.Time = program[i];
                        packet.ValvePosition = (byte)program[i + 1];
                        //пакет в очередь на отправку и ждать события вызова из очереди
                    }
                    finally
                    {
                        _parameters.ParameterChanged += ParameterChanged;
                    }
                }
                _packetQueue.Enqueue(packet);
                _packetEventManager.WaitPacket(packet).WaitOne(1000);
            }
        }

        /// <summary>
        /// Trims from the end or pads with default values until the list has exactly count items;
        /// it changes and returns the list it was given.
        /// </summary>
        private IList<T> AdjustListCounth<T>(IList<T> source, int count)
        {
            while (source.Count > count) source.RemoveAt(source.Count - 1);
            while (source.Count < count) source.Add(default(T));
            return source;
        }




        /// <summary>
        /// Sends at most one queued packet per call and does nothing when the queue is empty. The
        /// packet is serialized into a buffer, wrapped by PacketDecoder into a frame, written to
        /// the connection's stream and reported to Tx. Failures are logged and not rethrown.
        /// </summary>
        private void NeedData(Stream stream)
        {
            try
            {
                if (_packetQueue.Count == 0) return;

                using (var memoryStream = new MemoryStream())
                {
                    using (var writer = new BinaryWriter(memoryStream))
                    {
                        _packetQueue.TryDequeue(out var packet);
                        // TryDequeue leaves null if another caller emptied the queue after the
                        // count check.
                        if (packet == null) return;
                        _packetSerializer.Serialize(writer, packet, 0, -1, 0);

                        var ser = PacketDecoder.EncodePacket(memoryStream);
                        stream.Write(ser, 0, ser.Length);
                        RaiseTx(this, new ArraySegment<byte>(ser));
                    }
                }
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex,
                    "Не удалось прочитать пакет данных от термостата Rennodex-Crystal {AD7B2FC4-3211-4BC0-828A-42CB7B1B3032}");
            }
        }

        /// <summary>
        /// These are the single live instances of each packet; values received from and sent to the
        /// device pass through them.
        /// </summary>
        private readonly InitPacket _initPacket = new InitPacket();
        private readonly InformPacket _informPacket = new InformPacket();
        private readonly ConfigPacket _configPacket = new ConfigPacket();
        private readonly RadiatorIModePacket _radiatorIModePacket = new RadiatorIModePacket();
        private readonly RadiatorIIModePacket _radiatorIIModePacket = new RadiatorIIModePacket();
        private readonly ValveIModePacket _valveIModePacket = new ValveIModePacket();
        private readonly ValveIIModePacket _valveIIModePacket = new ValveIIModePacket();
        private readonly StatePacket _statePacket = new StatePacket();
        private readonly StartDiagnosticsPacket _startDiagnosticsPacket = new StartDiagnosticsPacket();
        private readonly DiagnosticsPacket _diagnosticsPacket = new DiagnosticsPacket();
        private readonly CommandPacket _commandPacket = new CommandPacket();
        private readonly TargetTempPacket _targetTempPacket = new TargetTempPacket();

        /// <summary>
        /// Fed from property changes, the timer callback and program sending, and drained by
        /// NeedData.
        /// </summary>
        private readonly ConcurrentQueue<IPacket> _packetQueue = new ConcurrentQueue<IPacket>();

        /// <summary>
        /// Guards writes to the shared packet fields across the receive path, the command methods
        /// and program sending.
        /// </summary>
        private readonly object _syncReceive = new object();
        private readonly PacketEventManager _packetEventManager = new PacketEventManager();

        [IgnoreParameterAttribute]
        public string Id => ID;

        [IgnoreParameterAttribute]
        public string Name => Properties.Resources.DevicePlugin_Oven_Name;

        public const string TemperatureIPropertyName = "TemperatureI";
        private double _temperatureI;

        public const string TargetTemperatureIPropertyName = "TargetTemperatureI";
        private double _targetTemperatureI;

        public const string TemperatureIOutOfNormPropertyName = "TemperatureIOutOfNorm";

        public const string TemperatureIIPropertyName = "TemperatureII";
        private double _temperatureII;

        public const string TargetTemperatureIIPropertyName = "TargetTemperatureII";
        private double _targetTemperatureIi;

        public const string TemperatureIIOutOfNormPropertyName = "TemperatureIIOutOfNorm";

        [IgnoreParameterAttribute]
        public FlatParams Parameters => _parameters;

        /// <summary>
        /// Writes the command into the shared command packet under the receive lock; nothing in
        /// this method queues the packet.
        /// </summary>
        public void StartAnalysis()
        {
            lock (_syncReceive)
            {
                _commandPacket.Command = (byte)CommandPacket.Commands.StartAnalysis;
            }
        }

        public void StopAnalysis()
        {
            lock (_syncReceive)
            {
                _commandPacket.Command = (byte)CommandPacket.Commands.CancelAnalysis;
            }
        }

        public void RunMethod()
        {
            lock (_syncReceive)
            {
                _commandPacket.Command = (byte)CommandPacket.Commands.RunMethod;
            }
        }

        /// <summary>
        /// Ready means connected, not preparing and not in error, with an error code of exactly Ok
        /// or the door-open warning. A door-open flag combined with any other flag does not match
        /// either equality, so the device counts as not ready.
        /// </summary>
        public bool IsReady => _connection != null && _connection.IsConnected &&
                               _statePacket.State != InstrumentState.Preparing &&
                               _statePacket.State != InstrumentState.Error &&
                               (_statePacket.ErrorCode == ErrorCode.Ok | _statePacket.ErrorCode == ErrorCode.WARN_DOOROPEN);

        [IgnoreParameterAttribute]
        public ILcConnection Connection => _connection;

        /// <summary>
        /// The bytes of the serial number as uppercase two-digit hex, in machine byte order.
        /// Example: a 32-bit value 0x01020304 on a little-endian machine yields "04030201".
        /// </summary>
        public string Serial => string.Join("", BitConverter.GetBytes(_informPacket.Serial).Select(b => b.ToString("X2")));

        private float[] _radiatorIProgram = new float[] {};

        /// <summary>
        /// A content comparison keeps an identical array from being resent. A changed value is
        /// stored and sent step by step on channel I, and in single-thermostat mode it is also
        /// offered to RadiatorIIProgram. When the config packet says the thermostats are not
        /// separate, channel II is always set to the same steps. A null value throws from
        /// SequenceEqual.
        /// </summary>
        [ModeParameterAttribute(Alias = "RadiatorIProgram")]
        public float[] RadiatorIProgram
        {
            get => _radiatorIProgram;
            set
            {
                if (!_radiatorIProgram.SequenceEqual(value) && SetProperty(ref _radiatorIProgram, value, "RadiatorIProgram"))
                {
                    SendRadiatorProgram(_radiatorIModePacket, value);
                    if (!DoubleThermostatMode)
                    {
                        RadiatorIIProgram = value;
                    }
                }

                if (!_configPacket.SeparateTherm)
                {
                    SetRadiatorIIProgram(value);
                }
            }
        }

        private float[] _radiatorIIProgram = new float[] { };

        /// <summary>
        /// Ignored unless the config packet marks the thermostats as separate; otherwise channel II
        /// follows RadiatorIProgram.
        /// </summary>
        [ModeParameterAttribute(Alias = "RadiatorIIProgram")]
        public float[] RadiatorIIProgram
        {
            get => _radiatorIIProgram;
            set
            {
                if (_configPacket.SeparateTherm)
                {
                    SetRadiatorIIProgram(value);
                }
            }
        }

        /// <summary>
        /// Stores and sends the program on channel II only when its contents differ from the cached
        /// one.
        /// </summary>
        private void SetRadiatorIIProgram(float[] value)
        {
            if (_radiatorIIProgram.SequenceEqual(value)) return;
            if (SetProperty(ref _radiatorIIProgram, value, "RadiatorIIProgram"))
            {
                SendRadiatorProgram(_radiatorIIModePacket, value);
            }
        }
        private float[] _valveIProgram = new float[] { };

        /// <summary>
        /// The content comparison prevents resending an unchanged program, since sending blocks per
        /// step.
        /// </summary>
        [ModeParameterAttribute(Alias = "ValveIProgram")]
        public float[] ValveIProgram
        {
            get => _valveIProgram;
            set
            {
                if (_valveIProgram.SequenceEqual(value)) return;
                if (SetProperty(ref _valveIProgram, value, "ValveIProgram"))
                {
                    SendValverProgram(_valveIModePacket, value);
                }
            }
        }

        private float[] _valveIIProgram = new float[] { };

        [ModeParameterAttribute(Alias = "ValveIIProgram")]
        public float[] ValveIIProgram
        {
            get => _valveIIProgram;
            set
            {
                if (_valveIIProgram.SequenceEqual(value)) return;
                if (SetProperty(ref _valveIIProgram, value, "ValveIIProgram"))
                {
                    SendValverProgram(_valveIIModePacket, value);
                }
            }
        }

        /// <summary>
        /// Starts in double mode, so the two radiator programs are independent until this is
        /// cleared.
        /// </summary>
        private bool _doubleThermostatMode = true;

        [ConfigParameterAttribute(Alias = "DoubleThermostatMode")]
        public bool DoubleThermostatMode
        {
            get => _doubleThermostatMode;
            set
            {
                SetProperty(ref _doubleThermostatMode, value, "DoubleThermostatMode");
                if (!value)
                {
                    RadiatorIIProgram = RadiatorIProgram;
                }
            }
        }

        /// <summary>
        /// Notifies on every assignment, even an unchanged value, together with the out-of-norm
        /// flag that depends on it.
        /// </summary>
        [MeasuredParameterAttribute(Alias = "TemperatureI")]
        public double TemperatureI
        {
            get { return _temperatureI; }
            set
            {
                _temperatureI = value;
                RaisePropertyChanged(TemperatureIPropertyName, TemperatureIOutOfNormPropertyName);
            }
        }

        [TargetParameterAttribute(Alias = "TemperatureI")]
        public double TargetTemperatureI
        {
            get { return _targetTemperatureI; }
            // Also notifies the out-of-norm flag, since it is derived from this target.
            set { SetProperty(ref _targetTemperatureI, value, TargetTemperatureIPropertyName, TemperatureIOutOfNormPropertyName); }
        }

        /// <summary>
        /// True only when the measured value is more than 1 degree from target. Example: 40 against
        /// 41.5 is true, while 40 against 41 is false.
        /// </summary>
        [WarningParameterAttribute(Alias = "TemperatureI")]
        public bool TemperatureIOutOfNorm => Math.Abs(TemperatureI - TargetTemperatureI) > 1.0;

        [MeasuredParameterAttribute(Alias = "TemperatureII")]
        public double TemperatureII
        {
            get { return _temperatureII; }
            set
            {
                _temperatureII = value;
                RaisePropertyChanged(TemperatureIIPropertyName, TemperatureIIOutOfNormPropertyName);
            }
        }

        [TargetParameterAttribute(Alias = "TemperatureII")]
        public double TargetTemperatureII
        {
            get { return _targetTemperatureIi; }
            set { SetProperty(ref _targetTemperatureIi, value, TargetTemperatureIIPropertyName, TemperatureIIOutOfNormPropertyName); }
        }

        /// <summary>
        /// Same 1-degree threshold for channel II.
        /// </summary>
        [WarningParameterAttribute(Alias = "TemperatureII")]
        public bool TemperatureIIOutOfNorm => Math.Abs(TemperatureII - TargetTemperatureII) > 1;
    }
}
