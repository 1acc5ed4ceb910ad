/*
 * Drives one remote pump over a TCP connection. All outgoing work goes into a single queue, and
 * incoming bytes are cut into frames and decoded into packet objects. Commands, program packets
 * from the ProgramManager, debounced parameter edits and periodic init packets are all enqueued,
 * and each NeedData call from the connection writes at most one encoded packet. Received data is
 * fed to the FrameProcessor under the receive lock that is shared with FlatParams, and each
 * complete frame reaches PacketReaded, which decodes it and raises leak, overpressure and
 * external-start events. The periodic init timer is created on connect and disposed on disconnect.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.Properties;
using Rennodex.VirtualChromatograph.Common;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using NotifyPropertyChanged = Rennodex.VirtualChromatograph.Common.Helpers.NotifyPropertyChanged;
using Rennodex.VirtualChromatograph.Common.Interfaces;
using Rennodex.Converter.Logger;

namespace Rennodex.VirtualChromatograph.Rennodex.Pump
{
    class Device : NotifyPropertyChanged, ILcDiagnosticsLogSupport, ILcRemoteDevice, ILcPassiveDevice, ILcDevice, INotifyPropertyChanged, 
        ILcPurgeSupport, ILcDiagnosticSupport, ILcStandBySupport, ILcProgrammableDevice, ILcLeakControlDevice, ILcOverPressureControlDevice, ILcExtStartDevice
    {
        private readonly FlatParams _parameters;
        private readonly TcpConnection _connection;
        /// <summary>
        /// Packet instances handed both to the serializer and to FlatParams.
        /// </summary>
        internal readonly IPacket[] _packets;
        private readonly PacketSerializer _packetSerializer;
        /// <summary>
        /// The single outgoing queue, drained one packet per NeedData call; it is concurrent
        /// because timer callbacks enqueue from thread-pool threads.
        /// </summary>
        private readonly ConcurrentQueue<IPacket> _packetQueue = new ConcurrentQueue<IPacket>();
        private readonly ProgramManager _programManager;
        /// <summary>
        /// Held while incoming bytes are fed to the frame processor and also given to FlatParams,
        /// so both use the same lock.
        /// </summary>
        private readonly object _syncReceive = new object();
        private byte[] _bufferTale = new byte[0];
        private Timer _timer;
        internal readonly InfoPacket _infoPacket = new InfoPacket();
        internal readonly ConfigPacket _configPacket = new ConfigPacket();
	    internal readonly ModeIPacket _modeIPacket = new ModeIPacket();
        internal readonly ModeIIPacket _modeIIPacket = new ModeIIPacket();
        internal readonly ModeIIIPacket _modeIIIPacket = new ModeIIIPacket();
	    private readonly InitPacket _initPacket = new InitPacket();
        internal readonly StatePacket _statePacket = new StatePacket();
	    internal readonly DiagnosticConfigPacket _diagnosticConfigPacket = new DiagnosticConfigPacket();
	    public readonly DiagnosticResultPacket _diagnosticResultPacket = new DiagnosticResultPacket();
        private readonly CommandPacket _commandPacket = new CommandPacket();
	    internal readonly CommandCalibrationPacket _commandCalibrationPacket = new CommandCalibrationPacket();
        internal readonly CompressibilityCompensationPacket _compressibilityCompensationPacket = new CompressibilityCompensationPacket();
        /// <summary>
        /// One pending debounce timer per packet that has unsent edits; the entry is removed once
        /// its timer queues the packet.
        /// </summary>
        private ConcurrentDictionary<IPacket, Timer> _sendTimers = new ConcurrentDictionary<IPacket, Timer>();
        private readonly FrameProcessor _frameProcessor = new FrameProcessor();

        /// <summary>
        /// Wires three flows: state updates drive FactoryCalibration, program changes feed the send
        /// queue, and parameter edits are debounced into packet sends.
        /// </summary>
        public Device()
        {
            _packets = new IPacket[] { _infoPacket, _configPacket, _modeIPacket, _modeIIPacket, _modeIIIPacket, _statePacket, 
                _diagnosticConfigPacket, _diagnosticResultPacket, _commandPacket, _commandCalibrationPacket, _compressibilityCompensationPacket };

            _statePacket.Updated += StatePacketUpdated;

            _packetSerializer = new PacketSerializer(_packets);
            _programManager = new ProgramManager(_modeIPacket, _modeIIPacket, _modeIIIPacket);
            _programManager.NeedSendPackets += ProgramManagerSendPackets;
            _programManager.PropertyChanged += ProgramManagerPropertyChanged;

            var parameterHolders = new List<object> {this};
            parameterHolders.AddRange(_packets);
            parameterHolders.Add(_programManager);
            // Sharing _syncReceive lets FlatParams coordinate with the frame processing in
            // DataReceived.
            _parameters = new FlatParams(parameterHolders, Id, syncReceive: _syncReceive);
            _parameters.ParameterChanged += ParameterChanged;

            _connection = new TcpConnection
            {
                Ip = new IPAddress(new byte[] { 10, 10, 10, 110 }),
                Port = 4242,
            };
            _connection.Connected += Connected;
            _connection.Disconnected += Disconnected;
            _connection.DataReceived1 += DataReceived;
            _connection.NeedData += NeedData;

            _frameProcessor.PacketReaded = PacketReaded;
        }

        /// <summary>
        /// Called by the FrameProcessor for each complete frame. The raw bytes go to Rx first, then
        /// the frame is decoded and checked for alarm bits and for an external start command.
        /// </summary>
        private void PacketReaded(ArraySegment<byte> data)
        {
            // ParameterChanged is detached while decoding so that property changes caused by
            // incoming values are not queued and sent back to the pump. The finally block
            // reattaches it even if decoding throws.
            _parameters.ParameterChanged -= ParameterChanged;
            try
            {
                RaiseRx(this, data);
                using (var ms = new MemoryStream(data.Array, data.Offset, data.Count))
                {
                    var packet = _packetSerializer.Deserialize(new BinaryReader(ms));

                    if (packet is StatePacket)
                    {
                        // ErrorCode is a bit set: 0x10 or 0x8 raises the leak event and 0x2 raises
                        // the overpressure event, so an ErrorCode of 0x12 raises both.
                        if ((((StatePacket)packet).ErrorCode & 0x10) == 0x10 || (((StatePacket)packet).ErrorCode & 0x8) == 0x8)
                            OnLeakDetected?.Invoke(this);
                    }
                    
                    if (packet is StatePacket && (((StatePacket)packet).ErrorCode & 0x2) == 0x2)
                        OnOverPressureDetected?.Invoke(this);

                    // A start command that arrives from the pump is reported as an external start.
                    if (packet is CommandPacket && ((CommandPacket) packet).Command == Command.CommandStartAnalysis)
                        OnExternalStart?.Invoke(this, EventArgs.Empty);
                    
                }
            }
            catch (Exception ex)
            {
                // Any exception from decoding or from the event handlers is logged here and does
                // not reach the frame processor.
                EventsLogger.Error(this, ex, "{E9ADA2D8-157E-4CF0-93F3-DE1B845DC9F6}");
            }
            finally
            {
                _parameters.ParameterChanged += ParameterChanged;
            }
        }

        private void StatePacketUpdated(StatePacket statePacket)
        {
            // Writes the field instead of the property, because the setter would queue a
            // FactoryCalibrationOn or FactoryCalibrationOff command back to the pump. The flag is
            // true exactly when State is 0x6.
            _factoryCalibration = statePacket.State == 0x6;
            RaisePropertyChanged(FactoryCalibrationPropertyName);
        }

        private void ProgramManagerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaiseProgramChanged();
        }

        /// <summary>
        /// Program packets from the ProgramManager are queued in the order given.
        /// </summary>
        private void ProgramManagerSendPackets(IEnumerable<IPacket> packets)
        {
            foreach (var packet in packets)
            {
                _packetQueue.Enqueue(packet);
            }
        }

        internal void SendPacket(IPacket packet)
        {
            _packetQueue.Enqueue(packet);
        }

        /// <summary>
        /// Called by the connection when it can send. Each call writes at most one packet: dequeue,
        /// serialize, wrap with PacketDecoder.EncodePacket, write to the stream, then report the
        /// framed bytes to Tx. An empty queue writes nothing.
        /// </summary>
        private void NeedData(Stream stream)
        {
            try
            {
                if (_packetQueue.Count == 0)
                    return;
                using (var ms = new MemoryStream())
                using (var bw = new BinaryWriter(ms))
                {
                    IPacket p;
                    _packetQueue.TryDequeue(out p);
                    // TryDequeue can still fail after the Count check if the queue was drained in
                    // the meantime, which leaves p null.
                    if (p == null)
                    {
                        return;
                    }
                    _packetSerializer.Serialize(bw, p);
                    var fp = PacketDecoder.EncodePacket(ms);
                    stream.Write(fp, 0, fp.Length);
                    RaiseTx(this, new ArraySegment<byte>(fp));
                }
            }
            catch (Exception ex)
            {
                // Serialization and write errors are logged, and the dequeued packet is not put
                // back in the queue.
                EventsLogger.Error(this, ex, "{187F8B70-ABDC-4F39-A21D-181015AEBF06}");
            }
        }

        private void DataReceived(ArraySegment<byte> data)
        {
            // Serialises calls into the frame processor across receive callbacks.
            lock (_syncReceive)
            {
                _frameProcessor.Read(data);
            }
        }
        
        private void Disconnected(object sender, EventArgs e)
        {
            // A disconnect that comes before any connect has no timer to stop.
            if (_timer == null)
                return;
            _timer.Dispose();
        }

        /// <summary>
        /// On each connect the program state is reset, a timer starts queuing InitPacket
        /// immediately and then every SendSupportPacketInterval milliseconds, and InfoPacket is
        /// queued once.
        /// </summary>
        private void Connected(object sender, EventArgs e)
        {
            _programManager.Reset();
            _timer = new Timer(state =>
            {
                _packetQueue.Enqueue(_initPacket);
            });
            _timer.Change(0, SendSupportPacketInterval);
            _packetQueue.Enqueue(_infoPacket);
        }

        /// <summary>
        /// Debounces edits per packet. Each change restarts that packet's one-shot 50 ms timer, and
        /// the packet is queued only when the timer fires, so three edits 20 ms apart produce one
        /// send about 50 ms after the last. Changes whose sender is not a packet are ignored here.
        /// </summary>
        private void ParameterChanged(object sender, PropertyChangedEventArgs e)
        {
            EventsLogger.Info(this,"ParameterChanged");
            var packet = sender as IPacket;
            if (packet == null)
                return;
            // The lock keeps lookup, add and restart together, so two edits of the same packet
            // cannot each create a timer.
            lock (_sendTimers)
            {
                Timer t;
                if (!_sendTimers.TryGetValue(packet, out t))
                {
                    _sendTimers.TryAdd(packet, t = new Timer(state =>
                    {
                        _packetQueue.Enqueue(packet);
                        Timer x;
                        _sendTimers.TryRemove(packet, out x);
                    }));
                }
                // A period of 0 makes the timer fire only once.
                t.Change(50, 0);
            }
        }

        public string Id
        {
            get
            {
                return "RennodexPump";
            }
        }

        public string Name
        {
            get
            {
                return Resources.AnalyticPump_Name;
            }
        }

        public FlatParams Parameters
        {
            get { return _parameters; }
        }

        public void StartAnalysis()
        {
            _packetQueue.Enqueue(new CommandPacket
            {
                Command = Command.CommandStartAnalysis
            });
        }

        public void StopAnalysis()
        {
            _packetQueue.Enqueue(new CommandPacket
            {
                Command = Command.CommandStopAnalysis
            });
        }
        
        public void RunMethod()
        {
            _packetQueue.Enqueue(new CommandPacket
            {
                Command = Command.CommandResetErrors
            });
        }

        /// <summary>
        /// The device counts as ready only while it is connected and the last state code is 1.
        /// </summary>
        public bool IsReady
        {
            get
            {
                return _connection != null && _connection.IsConnected && _statePacket.State == 1;
            }
        }

        public ILcConnection Connection
        {
            get { return _connection; }
        }

        public string Serial
        {
            get
            {
                // Serial is the last byte of the configured IP address, as text, and not the
                // Serial that InfoPacket reports.
                return _connection?.Ip.GetAddressBytes().LastOrDefault().ToString();
            }
        }
        
        public void Purge()
        {
            _packetQueue.Enqueue(new CommandPacket
            {
                Command = Command.CommandStartPrime
            });
        }

        /// <summary>остановить промывку</summary>
        public void StopPurge()
        {
            _packetQueue.Enqueue(new CommandPacket
            {
                Command = Command.CommandStopPrime
            });
        }

        public void Diagnostic()
        {
         
        }

        #region Alias

        [ConfigParameter(Alias = "AName")]
        public string AName
        {
            get
            {
                return _aName;
            }
            set
            {
                SetProperty(ref _aName, value, "AName");
            }
        }
        [ConfigParameter(Alias = "BName")]
        public string BName
        {
            get
            {
                return _bName;
            }
            set
            {
                SetProperty(ref _bName, value, "BName");
            }
        }
        [ConfigParameter(Alias = "CName")]
        public string CName
        {
            get
            {
                return _cName;
            }
            set
            {
                SetProperty(ref _cName, value, "CName");
            }
        }
        [ConfigParameter(Alias = "DName")]
        public string DName
        {
            get
            {
                return _dName;
            }
            set
            {
                SetProperty(ref _dName, value, "DName");
            }
        }

        /// <summary>
        /// Default alias values, used until a setter changes them.
        /// </summary>
        private string _aName = "A";
        private string _bName = "B";
        private string _cName = "C";
        private string _dName = "D";

        #endregion

        public void StandBy()
        {

        }
        
        public void Stop()
        {
            ModeIPacket modeIPacket = new ModeIPacket()
            {
                StepCount = 1,
                StepNumber = 0,
                A = _modeIPacket.A,
                B = _modeIPacket.B,
                C = _modeIPacket.C,
                D = _modeIPacket.D,
                Flow = 0,
                Time = 0
            };

            _packetQueue.Enqueue(modeIPacket);
        }

        public double AnalysisTime
        {
            get { return _programManager.GetAnalysisTime(); }
        }

        public event Action<ILcProgrammableDevice> ProgramChanged;

        protected virtual void RaiseProgramChanged()
        {
            var handler = ProgramChanged;
            if (handler != null) handler(this);
        }

        public event Action<ILcLeakControlDevice> OnLeakDetected;
        public event EventHandler OnExternalStart;
        public event Action<ILcLeakControlDevice> OnOverPressureDetected;

        #region FactoryCalibration

        public const string FactoryCalibrationPropertyName = "FactoryCalibration";
        private bool _factoryCalibration;

        [ConfigParameter(Alias = "FactoryCalibration")]
        public bool FactoryCalibration
        {
            get
            {
                return _factoryCalibration;
            }
            set
            {
                SetProperty(ref _factoryCalibration, value, FactoryCalibrationPropertyName);
                // The command is queued on every assignment, whether or not SetProperty saw a
                // change.
                _packetQueue.Enqueue(new CommandPacket
                {
                    Command = value ? Command.FactoryCalibrationOn : Command.FactoryCalibrationOff
                });
            }
        }

        #endregion

        public event Action<ILcDiagnosticsLogSupport, ArraySegment<byte>, string> Rx;
        public event Action<ILcDiagnosticsLogSupport, ArraySegment<byte>, string> Tx;

        protected virtual void RaiseRx(ILcDiagnosticsLogSupport arg1, ArraySegment<byte> arg2)
        {
            var handler = Rx;
            // The string argument of Rx and Tx is passed as null here.
            if (handler != null) handler(arg1, arg2, null);
        }

        protected virtual void RaiseTx(ILcDiagnosticsLogSupport arg1, ArraySegment<byte> arg2)
        {
            var handler = Tx;
            if (handler != null) handler(arg1, arg2, null);
        }
        
        #region Const

        /// <summary>
        /// Period of the InitPacket timer started in Connected, in milliseconds.
        /// </summary>
        private const int SendSupportPacketInterval = 1000;

        #endregion
    }
}
