/*
 * Drives the detector over a byte stream. Incoming chunks are cut into fixed 824-byte frames, and
 * each frame's header decides whether MeasuredData takes spectrum data or the registered packets
 * decode it; user edits on those packets become outgoing command packets. GetParamSources must run
 * first, because it creates MeasuredData, the status packet and the packet array that parsing
 * walks. After a connect frame is counted, a one-second timer sends a fixed start-up sequence, one
 * packet per tick. A one-shot timer keeps IsAnalysis true while spectrum frames keep arriving, and
 * _sync serialises sending, parsing and parameter handling.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.HPLC.Common;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;

namespace Rennodex.Panel.HPLC.Calnoren.PDA
{
    public class Instrument : HPLCInstrumentBase
    {
        /// <summary>
        /// One-shot timer that clears IsAnalysis; KickAnalysis re-arms it on every spectrum frame,
        /// so IsAnalysis turns false one second after the last spectrum frame.
        /// </summary>
        private readonly Timer _stopTimer;
        public Instrument()
        {
            // The callback-only Timer constructor leaves the timer idle until KickAnalysis calls
            // Change.
            _stopTimer = new Timer((_) => { IsAnalysis = false; });
        }

        protected override IEnumerable<INotifyPropertyChanged> GetParamSources()
        {
            // These objects are created here and not in field initialisers: the status packet
            // needs this instance, and _packets must be built after it, or the array would hold
            // null in its slot.
            MeasuredData = new MeasuredData(() => IsLocked);
            _statusInfoPacket = new StatusInfoPacket(this);
            // Removing the handler before adding it keeps a single subscription if this method
            // runs more than once. The callback below does the same to the status packet again,
            // with the same net effect.
            _statusInfoPacket.PropertyChanged -= ParameterChanged;
            _statusInfoPacket.PropertyChanged += ParameterChanged;
            _packets = GetPackets();
            _packets.OfType<INotifyPropertyChanged>().ProcessAll(p =>
            {
                p.PropertyChanged -= ParameterChanged;
                p.PropertyChanged += ParameterChanged;
            });

            // The sources are the packets, this instance and MeasuredData; only the packets are
            // wired to ParameterChanged.
            return new List<INotifyPropertyChanged>(_packets.OfType<INotifyPropertyChanged>()) { this, MeasuredData };
        }

        private void PacketProeprtyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected override string GetDeviceId() => ID;
        protected override void LoadParamInfos(ParamInfos paramInfos)
        {
            ParamInfoEngine.LoadParamInfos(paramInfos, "CALNOREN_PDA_ParamInfos_Rus.xml");
        }
        public override string PluginId => ID;
        public const string ID = "OKFHPLCPhotoDiodeArrayDetector";
        /// <summary>
        /// OnTimer holds off the start-up sequence until this packet's Count is nonzero.
        /// ClientConnected does not reset that Count, so after a reconnect the sequence starts on
        /// the first tick.
        /// </summary>
        private readonly ConnectPacket _connectPacket = new ConnectPacket();

        private StatusInfoPacket _statusInfoPacket;

        private Timer _tmr;

        private readonly ParametersPacket _parametersPacket = new ParametersPacket();

        private readonly CommandPacket _commandPacket = new CommandPacket(CommandPacket.Mode.None);

        private readonly DiagnosticPacket _diagPacket = new DiagnosticPacket();

        private readonly MarkOutPacket _markOutPacket = new MarkOutPacket(MarkOutPacket.Command.Off);
        /// <summary>
        /// Holds exactly one frame. Bytes of an unfinished frame stay at its start between chunks,
        /// and _prevBytesRead says how many there are.
        /// </summary>
        private readonly byte[] _inBuffer = new byte[HeaderPacket.FrameSize];

        private int _prevBytesRead = 0;

        /// <summary>
        /// Drained by ConnectionNeedData; it is locked on itself rather than on _sync.
        /// </summary>
        private readonly Queue<Stream> _packetsQueue = new Queue<Stream>();
        private IPDAPacket[] _packets;
        private readonly object _sync = new object();
        /// <summary>
        /// True while incoming data is parsed, so ParameterChanged ignores property changes caused
        /// by the parse itself instead of sending device-reported values back as commands.
        /// </summary>
        private bool _isUpdatingFromDevice;

        public override void RunConfig()
        { }

        public MeasuredData MeasuredData { get; private set; }

        /// <summary>
        /// Step of the start-up sequence in OnTimer: each of steps 0 to 8 sends one packet, and 9
        /// or higher sends nothing.
        /// </summary>
        private int _isInitPacketsSent;

        /// <summary>
        /// All packets of one SendPacket call must fit in these 10240 bytes; a MemoryStream over a
        /// fixed array cannot grow, so writing past its end throws.
        /// </summary>
        private byte[] _writeBuffer = new byte[10240];

        /// <summary>
        /// The scan range defaults to 190 through 950 and changes only through the StartScan and
        /// EndScan setters.
        /// </summary>
        private float _startScan = 190;
        private float _endScan = 950;
        private List<double> _fixedChannels = new List<double>();

        /// <summary>
        /// Called for every spectrum frame. It sets IsAnalysis, moves the stop timer 1000 ms ahead
        /// with period 0 so that it fires once, and recomputes the stage, which is then Analysis.
        /// </summary>
        private void KickAnalysis()
        {
            IsAnalysis = true;
            _stopTimer.Change(1000, 0);
            InstrumentStage = GetStage();
        }

        public const string IsAnalysisPropertyName = "IsAnalysis";
        private bool _isAnalysis;
        [MeasuredParameter(Alias = "IsAnalysis")]
        public bool IsAnalysis
        {
            get { return _isAnalysis; }
            set { SetProperty(ref _isAnalysis, value, IsAnalysisPropertyName); }
        }

        /// <summary>
        /// _tmr is created only on connect, so a disconnect without an earlier connect makes
        /// Dispose throw; that error is logged instead of being passed on.
        /// </summary>
        protected override void ClientDisconnected(object sender, EventArgs e)
        {
            base.ClientDisconnected(sender, e);

            try
            {
                _tmr.Dispose();
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "Dispose timer");
            }
        }

        /// <summary>
        /// Serialises the packets back to back into _writeBuffer and sends them with one Write of
        /// the used prefix, stream.Position bytes long. If no client is connected, the packets are
        /// dropped silently. Holding _sync stops timer ticks and parameter edits on different
        /// threads from using the buffer at the same time.
        /// </summary>
        private void SendPacket(params IPDAPacket[] packets)
        {
            lock (_sync)
            {
                if (Client == null || !Client.IsConnected)
                    return;
                using (var stream = new MemoryStream(_writeBuffer))
                {
                    foreach (var p in packets)
                    {
                        p.Serialize(new WriterWrapper(new BinaryWriter(stream), 0, -1));
                        RaiseDiagDataTextTx(String.Format("send {0:X2}, size={1}, start={2}, length={3}...", p.Code, p.DataSize, p.DataStart, stream.Length));
                    }

                    Client.Write(new ArraySegment<byte>(_writeBuffer, 0, (int)stream.Position));
                }
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the queue is empty.
        /// </summary>
        private Stream DequeuePacket()
        {
            lock (_packetsQueue)
            {
                return _packetsQueue.Count == 0 ? null : _packetsQueue.Dequeue();
            }
        }

        /// <summary>
        /// Returns null for any item that is not an IComposite.
        /// </summary>
        private string GetItemId(object item)
        {
            if (item is IComposite composite)
                return composite.Id;

            return null;
        }

        /// <summary>
        /// Copies the oldest queued stream, from its start, into the caller's stream and then
        /// disposes it. With nothing queued, the caller's stream is left untouched.
        /// </summary>
        protected virtual void ConnectionNeedData(Stream stream)
        {
            var input = DequeuePacket();
            if (input == null)
                return;

            input.Position = 0;
            input.CopyTo(stream);
            input.Dispose();
        }

        private void _parse()
        {
            // The reader always covers the whole 824-byte _inBuffer, so callers must fill it
            // completely first.
            var inStream = new MemoryStream(_inBuffer);

            var wrapper = new ReaderWrapper(new BinaryReader(inStream), 0, -1);
            // A bare header reads the code, data size and data start, which leaves the reader just
            // past the header when the spectrum fill methods below receive it.
            var hp = new HeaderPacket();
            wrapper.BaseReader.BaseStream.Position = 0;
            hp.Serialize(wrapper);

            RaiseDiagDataTextRx(String.Format("recv {0:X2}, size={1}, start={2}, length={3}...", hp.Code, hp.DataSize, hp.DataStart, inStream.Length));

            // Intensity codes 0x01, 0x03 and 0x05 and absorbance codes 0x02, 0x04 and 0x06 carry a
            // spectrum, and 0x32 carries multi-wave absorbance; each of them also restarts the
            // analysis timer.
            if (hp.Code == HeaderPacket.FrameIntensityDark || hp.Code == HeaderPacket.FrameIntensityBlank || hp.Code == HeaderPacket.FrameIntensitySample)
            {
                KickAnalysis();
                MeasuredData.FillPdaIntensity(wrapper, hp.DataStart, hp.DataSize);
            }

            else if (hp.Code == HeaderPacket.FrameAbsorbanceDark || hp.Code == HeaderPacket.FrameAbsorbanceBlank || hp.Code == HeaderPacket.FrameAbsorbanceSample)
            {
                KickAnalysis();
                MeasuredData.FillPdaAbsorbance(wrapper, hp.DataStart, hp.DataSize);
            }
            else if (hp.Code == HeaderPacket.FrameMwAbsorbanceSample)
            {
                KickAnalysis();
                MeasuredData.FillMwAbsorbance(wrapper);
            }
            else
            {
                // Any other code is offered to every registered packet. Each packet rewinds to the
                // frame start and reads the full header itself, and a packet that checks the code,
                // as ConnectPacket does, ignores frames that are not its own. _packets is null
                // until GetParamSources has run.
                foreach (var p in _packets)
                {
                    wrapper.BaseReader.BaseStream.Position = 0;
                    p.Serialize(wrapper);
                    PacketUpdated(p);
                }
            }
        }

        /// <summary>
        /// Errors from one frame, including an unmapped status value in GetStage, are logged and
        /// swallowed, so the remaining frames of the chunk are still read.
        /// </summary>
        private void ParseFrame()
        {
            try
            {
                _parse();
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "Parse frame");
            }
        }

        /// <summary>
        /// Only the status packet changes the stage; updates to the other packets are ignored here.
        /// </summary>
        private void PacketUpdated(IPDAPacket packet)
        {
            if (packet == _statusInfoPacket)
                InstrumentStage = GetStage();
        }

        /// <summary>
        /// IsAnalysis overrides what the device reports, so a running spectrum stream shows
        /// Analysis even during a fault. Otherwise Ready maps to Ready, the listed faults and
        /// Initialization map to Error, Analysis maps to Analysis, and any other value throws.
        /// </summary>
        private InstrumentStage GetStage()
        {
            if (IsAnalysis)
                return InstrumentStage.Analysis;

            switch ((FaultStatus)_statusInfoPacket.FaultStatus)
            {
                case FaultStatus.Ready:

                    return InstrumentStage.Ready;
                case FaultStatus.Leak:
                case FaultStatus.ExternalDeviceError:
                case FaultStatus.ForcedAlarmSignaling:
                case FaultStatus.D2LampError:
                case FaultStatus.WLampLowIntensity:
                case FaultStatus.ExcessiveDarkCurrent:
                case FaultStatus.ExcessiveIntensity:
                case FaultStatus.WavelengthCalibrationError:
                case FaultStatus.WavelengthError:
                case FaultStatus.LampDControlError:
                case FaultStatus.LampWLowIntensity:
                case FaultStatus.Overheating:
                case FaultStatus.PowerError:
                case FaultStatus.LowEmissionIntensity:
                case FaultStatus.E15:
                case FaultStatus.E16:
                case FaultStatus.Initialization:
                    return InstrumentStage.Error;

                case FaultStatus.Analysis:
                    return InstrumentStage.Analysis;

                default:
                    throw new ArgumentOutOfRangeException();
            }


        }

        protected virtual void ConnectionDataReceived(Stream inStream)
        {
            // The lock makes a chunk's parse atomic with respect to SendPacket and
            // ParameterChanged on other threads. When ParameterChanged is raised from within the
            // parse, it re-enters the lock, since Monitor locks are re-entrant, and sees
            // _isUpdatingFromDevice set.
            lock (_sync)
            {
                try
                {
                    _isUpdatingFromDevice = true;
                    try
                    {
                        // First the frame left unfinished by the previous chunk is completed.
                        // Example: with 300 bytes held, 524 are needed. If this chunk supplies all
                        // 524, the frame is parsed and reading goes on; otherwise the chunk is
                        // used up, and _prevBytesRead grows by what arrived.
                        if (_prevBytesRead > 0)
                        {
                            var needBytes = HeaderPacket.FrameSize - _prevBytesRead;
                            var currBytes = inStream.Read(_inBuffer, _prevBytesRead, needBytes);
                            if (needBytes == currBytes)
                            {
                                ParseFrame();
                            }
                            else
                            {
                                _prevBytesRead += currBytes;
                                return;
                            }
                        }


                        // Whole frames are then taken from offset 0. Example: 2000 remaining bytes
                        // give two parsed frames and a 352-byte tail, which is kept as the next
                        // partial frame; a chunk that ends exactly on a frame boundary leaves
                        // _prevBytesRead at 0.
                        while (true)
                        {
                            int bytesRead = inStream.Read(_inBuffer, 0, HeaderPacket.FrameSize);
                            if (HeaderPacket.FrameSize == bytesRead)
                            {
                                ParseFrame();
                                continue;
                            }
                            _prevBytesRead = bytesRead;
                            break;
                        }




                    }
                    catch (Exception ex)
                    {
                        // Any other error stops the rest of this chunk. The partial-frame count is
                        // reset in that case.
                        _prevBytesRead = 0;
                        EventsLogger.Error(this, ex, "{27CC484E-C44B-48A8-A034-BCFFAC7AB3F9}");
                    }

                }
                finally
                {
                    _isUpdatingFromDevice = false;
                }
            }
        }

        /// <summary>
        /// Runs every second from connect. Nothing is sent until a connect frame has been counted;
        /// after that, each tick sends the next packet of the start-up sequence and advances
        /// _isInitPacketsSent, so the nine packets go out over nine ticks.
        /// </summary>
        private void OnTimer(object stateInfo)
        {
            if (_connectPacket.Count <= 0) return;

            switch (_isInitPacketsSent)
            {
                case 0:
                    SendPacket(new FaultControlPacket(false));
                    _isInitPacketsSent = 1;
                    break;
                case 1:
                    SendPacket(new FaultControlPacket());
                    _isInitPacketsSent = 2;
                    break;

                case 2:
                    SendPacket(new ShutterControlPacket(false));
                    _isInitPacketsSent = 3;
                    break;

                case 3:
                    SendPacket(new FilterControlPacket(false));
                    _isInitPacketsSent = 4;
                    break;

                case 4:
                    SendPacket(new CommandPacket(CommandPacket.Mode.PdaAbsorbanceTransmissionStop));
                    _isInitPacketsSent = 5;
                    break;

                case 5:
                    // Writes eight fixed channel wavelengths through a new packet built from
                    // _parametersPacket; the initializer sets them on that new packet before it is
                    // serialised.
                    SendPacket(new ParametersPacket(ParametersPacket.Mode.WriteMWaves, _parametersPacket)
                    {
                        WaveLength1C = 214,
                        WaveLength2C = 254,
                        WaveLength3C = 280,
                        WaveLength4C = 313,
                        WaveLength5C = 365,
                        WaveLength6C = 436,
                        WaveLength7C = 546,
                        WaveLength8C = 795
                    });
                    _isInitPacketsSent = 6;
                    break;
                case 6:
                    SendPacket(new ParametersPacket(false, true, false, false, false, false));
                    _isInitPacketsSent = 7;
                    break;
                case 7:
                    SendPacket(new StatusInfoPacket(this, _statusInfoPacket.BandWidth));
                    _isInitPacketsSent = 8;
                    break;
                case 8:
                    SendPacket(new RemoteControlPacket(0, 0, 0, 0, 0, 0));
                    _isInitPacketsSent = 9;
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Each connection restarts the start-up sequence and drops any partial frame from the
        /// previous one. The timer's first tick comes immediately (due time 0), and later ticks
        /// come every 1000 ms.
        /// </summary>
        protected override void ClientConnected(object sender, EventArgs e)
        {
            base.ClientConnected(sender, e);
            _isInitPacketsSent = 0;
            _prevBytesRead = 0;
            _tmr = new Timer(OnTimer, this, 0, 1000);
        }

        protected override void ClientDataReceived(ArraySegment<byte> data)
        {
            // The MemoryStream wraps the received segment's array directly and reads only from
            // Offset to Offset plus Count.
            using (var inStream = new MemoryStream(data.Array, data.Offset, data.Count))
            {
                ConnectionDataReceived(inStream);
            }


        }

        /// <summary>
        /// This order is the order in which _parse offers a frame to the packets, and
        /// _statusInfoPacket must already exist when the array is built.
        /// </summary>
        private IPDAPacket[] GetPackets()
        {
            return new IPDAPacket[]
                {
                    _connectPacket, _statusInfoPacket, _parametersPacket, _commandPacket, _diagPacket,
                    _markOutPacket
                };
        }

        /// <summary>
        /// Turns a user edit on a packet into an outgoing command. Edits made during parsing, and
        /// edits from senders that are not packets, are dropped. The values sent come from
        /// _statusInfoPacket, _parametersPacket, _commandPacket and _markOutPacket, not from the
        /// sender. Only the property name picks the case, so a matching name triggers it whichever
        /// packet raised it, and names not listed do nothing.
        /// </summary>
        protected virtual void ParameterChanged(object sender, EventArgs eventArgs)
        {
            lock (_sync)
            {
                if (_isUpdatingFromDevice) return;
                var packet = sender as IPDAPacket;

                if (packet == null) return;

                // The handler is attached only to PropertyChanged, so this cast holds for the
                // events it receives.
                var e = (PropertyChangedEventArgs)(object)eventArgs;
                EventsLogger.Debug(this, $"ParameterChanged {e.PropertyName}");
                switch (e.PropertyName)
                {
                    // Lamp cases send the write plus a second packet built with the parameterless
                    // constructor, both in the same buffer and the same Write.
                    case nameof(StatusInfoPacket.DeuteriumLampUseTimeConfig):
                    case nameof(StatusInfoPacket.DeuteriumLampTimeConfig):
                        SendPacket(new DeuteriumLampControlPacket(_statusInfoPacket.DeuteriumLampUseTimeConfig, _statusInfoPacket.DeuteriumLampTimeConfig),
                            new DeuteriumLampControlPacket());
                        break;
                    case nameof(StatusInfoPacket.IsDeuteriumLampOnConfig):
                        SendPacket(new DeuteriumLampControlPacket(_statusInfoPacket.IsDeuteriumLampOnConfig), new DeuteriumLampControlPacket());
                        break;

                    case nameof(StatusInfoPacket.TungstenLampUseTimeConfig):
                    case nameof(StatusInfoPacket.TungstenLampTimeConfig):
                        SendPacket(new TungstenLampControlPacket(_statusInfoPacket.TungstenLampUseTimeConfig, _statusInfoPacket.TungstenLampTimeConfig),
                            new TungstenLampControlPacket());
                        break;
                    case nameof(StatusInfoPacket.IsTungstenLampOnConfig):
                        SendPacket(new TungstenLampControlPacket(_statusInfoPacket.IsTungstenLampOnConfig), new TungstenLampControlPacket());
                        break;
                    case nameof(StatusInfoPacket.IsFaultOn):
                        SendPacket(new FaultControlPacket(_statusInfoPacket.IsFaultOn), new FaultControlPacket());
                        break;


                    case nameof(StatusInfoPacket.IsShutterOnConfig):
                        SendPacket(new ShutterControlPacket(_statusInfoPacket.IsShutterOnConfig));
                        break;
                    case nameof(StatusInfoPacket.IsFilterOnConfig):
                        SendPacket(new FilterControlPacket(_statusInfoPacket.IsFilterOnConfig));
                        break;
                    case nameof(StatusInfoPacket.StartOutputConfig):
                    case nameof(StatusInfoPacket.ReadyOutputConfig):
                    case nameof(StatusInfoPacket.StartInputConfig):
                    case nameof(StatusInfoPacket.ReadyInputConfig):
                    case nameof(StatusInfoPacket.MarkOutputConfig):
                    case nameof(StatusInfoPacket.MarkInputConfig):
                        // A change to any of the six remote input and output settings resends all
                        // six together, followed by a QuerySystemStatusPacket in the same write.
                        SendPacket(new RemoteControlPacket(_statusInfoPacket.MarkInputConfig, _statusInfoPacket.StartInputConfig, _statusInfoPacket.ReadyInputConfig,
                            _statusInfoPacket.MarkOutputConfig, _statusInfoPacket.StartOutputConfig,
                            _statusInfoPacket.ReadyOutputConfig),
                            new QuerySystemStatusPacket());
                        break;
                    case nameof(StatusInfoPacket.Calibration1C):
                    case nameof(StatusInfoPacket.Calibration2C):
                    case nameof(StatusInfoPacket.Calibration3C):
                    case nameof(StatusInfoPacket.Calibration4C):
                        // All four calibration values are sent together, whichever one changed.
                        SendPacket(new CalibrationControlPacket(new[] { _statusInfoPacket.Calibration1C, _statusInfoPacket.Calibration2C, _statusInfoPacket.Calibration3C, _statusInfoPacket.Calibration4C }));
                        break;
                    case nameof(ParametersPacket.WaveLength1C):
                    case nameof(ParametersPacket.WaveLength2C):
                    case nameof(ParametersPacket.WaveLength3C):
                    case nameof(ParametersPacket.WaveLength4C):
                    case nameof(ParametersPacket.WaveLength5C):
                    case nameof(ParametersPacket.WaveLength6C):
                    case nameof(ParametersPacket.WaveLength7C):
                    case nameof(ParametersPacket.WaveLength8C):
                        // An edit to any of the eight wavelengths sends one WriteMWaves packet
                        // built from _parametersPacket.
                        SendPacket(new ParametersPacket(ParametersPacket.Mode.WriteMWaves, _parametersPacket));
                        break;
                    case nameof(ParametersPacket.OutType1C):
                    case nameof(ParametersPacket.StartDelay1C):
                    case nameof(ParametersPacket.PulseWidth1C):
                    case nameof(ParametersPacket.Threshold1C):
                    case nameof(ParametersPacket.StopDelay1C):
                    case nameof(ParametersPacket.ThresholdPeakWidth1C):
                    case nameof(ParametersPacket.DARefChannel1C):
                        SendPacket(new ParametersPacket(ParametersPacket.Mode.WriteSw1, _parametersPacket));
                        break;
                    case nameof(ParametersPacket.OutType2C):
                    case nameof(ParametersPacket.StartDelay2C):
                    case nameof(ParametersPacket.PulseWidth2C):
                    case nameof(ParametersPacket.Threshold2C):
                    case nameof(ParametersPacket.StopDelay2C):
                    case nameof(ParametersPacket.ThresholdPeakWidth2C):
                    case nameof(ParametersPacket.DARefChannel2C):
                        SendPacket(new ParametersPacket(ParametersPacket.Mode.WriteSw2, _parametersPacket));
                        break;
                    case nameof(ParametersPacket.DAIScaleC):
                    case nameof(ParametersPacket.DAIPlotTypeC):
                    case nameof(ParametersPacket.DAIWaveLengthC):
                    case nameof(ParametersPacket.DAIOffsetC):
                        SendPacket(new ParametersPacket(ParametersPacket.Mode.WriteDa1, _parametersPacket));
                        break;
                    case nameof(ParametersPacket.DAIIWaveLengthC):
                    case nameof(ParametersPacket.DAIIPlotTypeC):
                    case nameof(ParametersPacket.DAIIOffsetC):
                    case nameof(ParametersPacket.DAIIScaleC):
                        SendPacket(new ParametersPacket(ParametersPacket.Mode.WriteDa2, _parametersPacket));
                        break;
                    case nameof(CommandPacket.CommandGatherData):
                        SendPacket(new CommandPacket(_commandPacket.CommandGatherData));
                        break;
                    case nameof(MarkOutPacket.MarkOutC):
                        SendPacket(new MarkOutPacket(_markOutPacket.MarkOutC));
                        break;
                    case nameof(ParametersPacket.StartZero):
                    case nameof(ParametersPacket.ReadyLampOff):
                    case nameof(ParametersPacket.MarkerChart):
                    case nameof(ParametersPacket.MarkerZero):
                    case nameof(ParametersPacket.StartChart):
                    case nameof(ParametersPacket.MarkerLamp):
                        // The six marker and start/ready flags are resent together whenever any
                        // one of them changes.
                        SendPacket(new ParametersPacket(_parametersPacket.MarkerZero, _parametersPacket.StartZero, _parametersPacket.StartChart,
                            _parametersPacket.MarkerChart, _parametersPacket.MarkerLamp,
                            _parametersPacket.ReadyLampOff));
                        break;
                    case nameof(ParametersPacket.SamplingFrequency):
                        SendPacket(new ParametersPacket(_parametersPacket.SamplingFrequency));
                        break;
                    case nameof(ParametersPacket.ResponseTime):
                        SendPacket(new ParametersPacket(_parametersPacket.ResponseTime));
                        break;
                    case nameof(ParametersPacket.Filter):
                        SendPacket(new ParametersPacket(_parametersPacket.Filter));
                        break;
                }
            }
        }

        [IgnoreParameter]
        public string Id { get { return ID; } }
        [IgnoreParameter]
        public string Serial { get { return "NS"; } }
        [IgnoreParameter]
        public string Name { get { return "Диодно-матричный детектор"; } }

        public virtual void StartAnalysis()
        {
            SendPacket(new CommandPacket(CommandPacket.Mode.PdaCotinuousAbsorbanceTransmissionStart));
        }

        public virtual void StopAnalysis()
        {
            SendPacket(new CommandPacket(CommandPacket.Mode.PdaAbsorbanceTransmissionStop));
        }

        /// <summary>
        /// Sends nothing; it only logs entry and exit and returns null instead of a wait handle.
        /// </summary>
        public override ManualResetEvent RunMethod()
        {
            EventsLogger.Debug(this, "RunMethod+");

            EventsLogger.Debug(this, "RunMethod-");

            return null;
        }

        public void Diagnostic()
        {
            SendPacket(new DiagnosticPacket());

        }

        public void StandBy()
        {
            SendPacket(new CommandPacket(CommandPacket.Mode.PdaAbsorbanceTransmissionStop));
        }

        /// <summary>
        /// Start and StartAnalysis send the same continuous-start command, and Stop, StopAnalysis
        /// and StandBy all send the same stop command.
        /// </summary>
        public override void Start()
        {
            SendPacket(new CommandPacket(CommandPacket.Mode.PdaCotinuousAbsorbanceTransmissionStart));
        }

        public override void Stop()
        {
            SendPacket(new CommandPacket(CommandPacket.Mode.PdaAbsorbanceTransmissionStop));
        }

        /// <summary>
        /// Makes three separate writes, each taking _sync on its own: stop transmission, then
        /// deuterium lamp off, then tungsten lamp off.
        /// </summary>
        public void Economy()
        {
            SendPacket(new CommandPacket(CommandPacket.Mode.PdaAbsorbanceTransmissionStop));
            SendPacket(new DeuteriumLampControlPacket(false));
            SendPacket(new TungstenLampControlPacket(false));
        }

        [MeasuredParameter(Alias = "CountPerScan")]
        public int CountPerScan
        {
            // Fixed at 800; the setter discards any value.
            get { return 800; }
            set { }
        }
        [AssignedParameter(Alias = "StartScan")]
        public float StartScan
        {
            get
            {
                return _startScan;
            }
            set
            {
                SetProperty(ref _startScan, value);
            }
        }
        [AssignedParameter(Alias = "EndScan")]
        public float EndScan
        {
            get
            {
                return _endScan;
            }
            set
            {
                SetProperty(ref _endScan, value);
            }
        }
        [AssignedParameter(Alias = "FixChannels")]
        public List<double> FixChannels
        {
            get
            {
                return _fixedChannels;
            }
            set
            {
                SetProperty(ref _fixedChannels, value);
            }
        }

        public override void ResendData() { }
        /// <summary>
        /// The channel is ignored, so every channel reports the same IsAnalysis.
        /// </summary>
        public override bool IsOnAnalysis(int channel) => IsAnalysis;

        public override string Model { get; set; }
        public override string SerialNumber { get; }
    }
}
