/*
 * Drives a UV detector over a serial link and exposes its readings and settings as observable
 * properties for the chromatograph panel. Incoming bytes go from SerialConnection through
 * FrameProcessor and PacketSerializer into shared packet objects. Each packet's Updated event lets
 * PropertyMapper copy its fields into Device properties, whose setters raise change notifications,
 * derive warning flags and feed the two SamplesProcessor instances. Every outgoing command goes
 * through SendPacketWithConfirm, which sends one request at a time under a lock and blocks until
 * the matching response Id is signalled or a timeout passes. After Connected, a background thread
 * sends a short handshake and then polls detector data and status until the link drops, pausing
 * while calibration or auto-checking runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Rennodex.Converter.Logger;
using FrameProcessor = Rennodex.VirtualChromatograph.EasySep.Helpers.FrameProcessor;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.Common.Interfaces;
using Rennodex.VirtualChromatograph.EasySep.Helpers;
using ConfigParameterAttribute = Rennodex.VirtualChromatograph.Common.Attributes.ConfigParameterAttribute;
using IgnoreParameterAttribute = Rennodex.VirtualChromatograph.Common.Attributes.IgnoreParameterAttribute;
using MeasuredParameterAttribute = Rennodex.VirtualChromatograph.Common.Attributes.MeasuredParameterAttribute;
using ModeParameterAttribute = Rennodex.VirtualChromatograph.Common.Attributes.ModeParameterAttribute;
using NotifyPropertyChanged = Rennodex.VirtualChromatograph.Common.Helpers.NotifyPropertyChanged;
using WarningParameterAttribute = Rennodex.VirtualChromatograph.Common.Attributes.WarningParameterAttribute;

namespace Rennodex.VirtualChromatograph.EasySep.UVD
{

    /// <summary>
    /// One instance owns the serial connection, the packet objects and the reply-wait table.
    /// Property setters can be reached from the panel, from the receive path through PacketUpdated,
    /// and from the polling thread, so several threads touch the same state.
    /// </summary>
    internal class Device : NotifyPropertyChanged, ILcRemoteDevice, ILcPassiveDevice, ILcDevice, ILcAnalysisTimeSubscriber, ILcDiagnosticsLogSupport, ILcExtStartDevice, ILcLeakControlDevice, ILcExtStopDevice
    {

        /// <summary>
        /// Property name raised both by the Program setter and by PacketUpdated when a settings
        /// packet arrives, because the default Program is built from WaveLength.
        /// </summary>
        public static string ProgramPropertyName = nameof(Program);
        /// <summary>
        /// Serial link whose Connected, Disconnected, DataReceived and CheckConnected events drive
        /// the whole lifecycle; it is wired up in the constructor.
        /// </summary>
        private readonly SerialConnection _connection;
        private readonly FrameProcessor _frameProcessor;

        private readonly PacketSerializer<byte> _packetSerializer;

        /// <summary>
        /// Incoming packet instances are kept as fields so the mapper and the Updated handlers can
        /// refer to the same objects the serializer fills.
        /// </summary>
        private readonly StatePacket _statePacket;
        private readonly DetectorDataPacket _detectorDataPacket;
        private readonly DetectorSettingsPacket _detectorSettingsPacket;
        private readonly DetectorSpectrumDataPacket _detectorSpectrumDataPacket;

        /// <summary>
        /// Holds, per packet object, pairs of device-property and packet-field accessors. ToOwner
        /// copies packet fields into the device, and ToMember copies device values into the packet.
        /// </summary>
        private readonly PropertyMapper _mapper;
        private readonly SamplesProcessor _samplesProcessor;
        private readonly SamplesProcessor _spectrumSamplesProcessor;
        private const int RefreshFrequency = 1;
        private const int DeviceFrequency = 20;
        private double _analysisTime;
        /// <summary>
        /// Reused on every poll, so ResetInjectionFlag set by the Flag setter persists until the
        /// polling loop overwrites it.
        /// </summary>
        private readonly GetDetectorDataPacket _getDetectorDataPacket = new GetDetectorDataPacket();
        private readonly StartSpectrumScanPacket _startSpectrumScanPacket = new StartSpectrumScanPacket();
        private readonly SetDetectorSettingsPacket _setDetectorSettingsPacket = new SetDetectorSettingsPacket();

        public Device()
        {
            // The main processor takes raw detector samples from the InternalSamples setter and
            // hands its output batches to SamplesReaded. The spectrum processor does the same for
            // SpectrumSamplesInternal and SpectrumSamplesReaded. At construction FrequncyPrepared
            // reads _frequencies[3], which is 20.
            _samplesProcessor = new SamplesProcessor(10, DeviceFrequency, FrequncyPrepared);
            _spectrumSamplesProcessor = new SamplesProcessor(10, 1,1);

            _samplesProcessor.SamplesReaded = SamplesReaded;
            _spectrumSamplesProcessor.SamplesReaded = SpectrumSamplesReaded;

            // Connection events are hooked before any data can arrive, so the frame processor and
            // packets created below must exist before the connection is opened.
            _connection = new SerialConnection()
            {
                BaudRate = SerialBaudRate.Baud9600
            };
            _connection.Connected += Connected;
            _connection.Disconnected += Disconnected;
            _connection.DataReceived += DataReceived;
            _connection.CheckConnected += CheckConnected;

            // The packets the serializer can recognize when decoding. Only those whose Updated
            // event is subscribed below push values into the device: state, detector data,
            // detector settings and spectrum data.
            _packets = new IPacket<byte>[]
            {
                _statePacket = new StatePacket(),
                _detectorDataPacket = new DetectorDataPacket(),
                new ResponseOkPacket(),
                new ResponseErrorPacket(),
                _detectorSettingsPacket = new DetectorSettingsPacket(),
                _detectorSpectrumDataPacket=new DetectorSpectrumDataPacket(),
                new SerialNumberPacket(),
                _startSpectrumScanPacket
            };
            // Exposes this device's attributed properties to the panel under the Id string.
            Parameters = new FlatParams(new[] { this }, Id);

            // Splits the incoming byte stream into complete frames and calls PacketReaded once per
            // frame. It also wraps outgoing payloads in WritePacket.
            _frameProcessor = new FrameProcessor()
            {
                PacketReaded = PacketReaded
            };
            // Each frame is decoded as a header followed by whichever packet in _packets matches.
            // The factory gives a fresh HeaderPacket on each call.
            _packetSerializer = new PacketSerializer<byte>(() => new HeaderPacket(), _packets)
            {
                Reverse = ReverseFlag.Id
            };


            _mapper = new PropertyMapper();
            // Both settings packets map to the same four device properties. Incoming settings
            // overwrite WaveLength, Capacity, OutputDiapason and RiseTime, while RunMethod reads
            // them back into the outgoing settings packet.
            _mapper[_detectorSettingsPacket].AddMap(u => WaveLength = u, () => WaveLength, u => _detectorSettingsPacket.WaveLength = u, () => _detectorSettingsPacket.WaveLength);
            _mapper[_detectorSettingsPacket].AddMap(u => Capacity = u, () => Capacity, u => _detectorSettingsPacket.Capacity = u, () => _detectorSettingsPacket.Capacity);
            _mapper[_detectorSettingsPacket].AddMap(u => OutputDiapason = u, () => OutputDiapason, u => _detectorSettingsPacket.OutputDiapason = u, () => _detectorSettingsPacket.OutputDiapason);
            _mapper[_detectorSettingsPacket].AddMap(u => RiseTime = u, () => RiseTime, u => _detectorSettingsPacket.RiseTime = u, () => _detectorSettingsPacket.RiseTime);

            _mapper[_setDetectorSettingsPacket].AddMap(u => WaveLength = u, () => WaveLength, u => _setDetectorSettingsPacket.WaveLength = u, () => _setDetectorSettingsPacket.WaveLength);
            _mapper[_setDetectorSettingsPacket].AddMap(u => Capacity = u, () => Capacity, u => _setDetectorSettingsPacket.Capacity = u, () => _setDetectorSettingsPacket.Capacity);
            _mapper[_setDetectorSettingsPacket].AddMap(u => OutputDiapason = u, () => OutputDiapason, u => _setDetectorSettingsPacket.OutputDiapason = u, () => _setDetectorSettingsPacket.OutputDiapason);
            _mapper[_setDetectorSettingsPacket].AddMap(u => RiseTime = u, () => RiseTime, u => _setDetectorSettingsPacket.RiseTime = u, () => _setDetectorSettingsPacket.RiseTime);
            // Without this subscription, settings replies would signal their waiter but leave the
            // device properties unchanged.
            _detectorSettingsPacket.Updated += PacketUpdated;

            // Mapping into InternalSamples rather than Samples sends every received batch through
            // _samplesProcessor first. Flag maps to the packet's FlagX3 field.
            _mapper[_detectorDataPacket].AddMap(u => InternalSamples = u, () => InternalSamples, u => _detectorDataPacket.Samples = u, () => _detectorDataPacket.Samples);
            _mapper[_detectorDataPacket].AddMap(u => ErrorCode = u, () => ErrorCode, u => _detectorDataPacket.ErrorCode = u, () => _detectorDataPacket.ErrorCode);
            _mapper[_detectorDataPacket].AddMap(u => WaveLengthProgramFlag = u, () => WaveLengthProgramFlag, u => _detectorDataPacket.WaveLengthProgramFlag = u, () => _detectorDataPacket.WaveLengthProgramFlag);
            _mapper[_detectorDataPacket].AddMap(u => Flag = u, () => Flag, u => _detectorDataPacket.FlagX3 = u, () => _detectorDataPacket.FlagX3);
            _mapper[_detectorDataPacket].AddMap(u => RefreshCode = u, () => RefreshCode, u => _detectorDataPacket.RefreshCode = u, () => _detectorDataPacket.RefreshCode);
            _mapper[_detectorDataPacket].AddMap(u => CurrentWaveLength = u, () => CurrentWaveLength, u => _detectorDataPacket.WaveLength = u, () => _detectorDataPacket.WaveLength);

            _detectorDataPacket.Updated += PacketUpdated;

            _mapper[_statePacket].AddMap(u => LightEnergy = u, () => LightEnergy, u => _statePacket.LightEnergy = u, () => _statePacket.LightEnergy);
            _mapper[_statePacket].AddMap(u => DeuteriumLamp = u, () => DeuteriumLamp, u => _statePacket.DeuteriumLamp = u, () => _statePacket.DeuteriumLamp);
            _mapper[_statePacket].AddMap(u => DeuteriumLampTurnOnTime = u, () => DeuteriumLampTurnOnTime, u => _statePacket.DeuteriumLampTurnOnTime = u, () => _statePacket.DeuteriumLampTurnOnTime);
            _mapper[_statePacket].AddMap(u => DeuteriumLampUsageTime = u, () => DeuteriumLampUsageTime, u => _statePacket.DeuteriumLampUsageTime = u, () => _statePacket.DeuteriumLampUsageTime);
            _statePacket.Updated += PacketUpdated;

            // Spectrum samples likewise go to SpectrumSamplesInternal, which forwards them to the
            // spectrum processor.
            _mapper[_detectorSpectrumDataPacket].AddMap(u => SpectrumSamplesInternal = u, () => SpectrumSamplesInternal, u => _detectorSpectrumDataPacket.Samples = u, () => _detectorSpectrumDataPacket.Samples);
            _mapper[_detectorSpectrumDataPacket].AddMap(u => SampleStopWaveLength = u, () => SampleStopWaveLength, u => _detectorSpectrumDataPacket.StopWaveLength = u, () => _detectorSpectrumDataPacket.StopWaveLength);
            _mapper[_detectorSpectrumDataPacket].AddMap(u => SampleStartWaveLength = u, () => SampleStartWaveLength, u => _detectorSpectrumDataPacket.StartWaveLength = u, () => _detectorSpectrumDataPacket.StartWaveLength);
            _mapper[_detectorSpectrumDataPacket].AddMap(u => SpectrumErrorCode = u, () => SpectrumErrorCode, u => _detectorSpectrumDataPacket.ErrorCode = u, () => _detectorSpectrumDataPacket.ErrorCode);
            _mapper[_detectorSpectrumDataPacket].AddMap(u => SpectrumRefreshCode = u, () => SpectrumRefreshCode, u => _detectorSpectrumDataPacket.RefreshCode = u, () => _detectorSpectrumDataPacket.RefreshCode);
            _detectorSpectrumDataPacket.Updated += PacketUpdated;


            // The scan-request packet is only written outward. RunMethod copies StartWaveLength,
            // StopWaveLength and ScanResolution into it before StartAnalysis sends it in spectrum
            // mode.
            _mapper[_startSpectrumScanPacket].AddMap(u => StartWaveLength = u, () => StartWaveLength, u => _startSpectrumScanPacket.StartWaveLength = u,
                () => _startSpectrumScanPacket.StartWaveLength);
            _mapper[_startSpectrumScanPacket].AddMap(u => StopWaveLength = u, () => StopWaveLength, u => _startSpectrumScanPacket.StopWaveLength = u,
                () => _startSpectrumScanPacket.StopWaveLength);
            _mapper[_startSpectrumScanPacket].AddMap(u => ScanResolution = u, () => ScanResolution, u => _startSpectrumScanPacket.ScanResolution = u, () => _startSpectrumScanPacket.ScanResolution);

        }

        /// <summary>
        /// Connection probe given to SerialConnection. The link counts as alive only if a
        /// system-time packet is answered with an OK within one second. Any exception, such as a
        /// write on a closed port, is turned into false.
        /// </summary>
        private bool CheckConnected(SerialPort port)
        {
            try
            {
                return SendPacketWithConfirm(new SystemTimePacket(), ResponseOkPacket.ID, 1000);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Read live from the connection rather than stored, so it is never stale. A null
        /// connection reads as not connected.
        /// </summary>
        [MeasuredParameter(Alias = IsConnectedPropertyName)]
        public bool IsConnected => _connection?.IsConnected ?? false;

        public const string IsConnectedPropertyName = "IsConnected";

        private bool _isConnected;

        /// <summary>
        /// Starts true and is set by Connected and Disconnected, so warning displays show the link
        /// as down until the first successful connect.
        /// </summary>
        [WarningParameter(Alias = IsConnectedPropertyName)]
        public bool IsNotConnected
        {
            get { return _isNotConnected; }
            set
            {
                _isNotConnected = value;
                RaisePropertyChanged(IsNotConnectedPropertyName);
            }
        }

        public const string IsNotConnectedPropertyName = "IsNotConnected";

        private bool _isNotConnected = true;
        /// <summary>
        /// Watchdog created on connect with no due time. DataReceived arms it for ten seconds, so
        /// it fires only after ten seconds without any received bytes.
        /// </summary>
        private Timer _isConnectedTimer;

        /// <summary>
        /// Runs on a timer thread. Closing and reopening the link raises Disconnected and then
        /// Connected, which restarts the handshake and polling thread. The one-second pause gives
        /// the port time to release.
        /// </summary>
        private void IsConnectedTimerWork(object state)
        {
            Connection.Close();
            Thread.Sleep(1000);
            Connection.Open();
        }


        /// <summary>
        /// Raised by a packet after the serializer fills it. The mapper entry for that packet
        /// copies its fields into the device properties, so their setters run on the receive
        /// thread.
        /// </summary>
        private void PacketUpdated(object sender, EventArgs e)
        {
            _mapper[sender].ToOwner();

            if (sender == _detectorSettingsPacket)
            {
                // The Program getter falls back to WaveLength when no program is stored, so a new
                // WaveLength from the device changes the effective Program too.
                RaisePropertyChanged(ProgramPropertyName);
            }
        }


        /// <summary>
        /// Handles one complete frame from FrameProcessor. The raw frame is logged through Rx
        /// before decoding, so it is logged even if decoding fails.
        /// </summary>
        private void PacketReaded(ArraySegment<byte> data)
        {
            Rx?.Invoke(this, data, "");
            using (var stream = new MemoryStream(data.Array, data.Offset, data.Count))
            {
                var p = _packetSerializer.Deserialize(stream);
                // Wakes a SendPacketWithConfirm waiting for this reply Id. An Id that was never
                // waited on has no entry and is ignored. An entry nobody is waiting on stays set
                // until ChargePacketWaiting resets it before the next request.
                if (p != null && _responces.TryGetValue(p.Id, out var t))
                {
                    t.Set();
                }
            }
        }

        /// <summary>
        /// Every chunk of bytes, even a partial frame, pushes the watchdog back by ten seconds. A
        /// period of zero makes the timer fire only once.
        /// </summary>
        private void DataReceived(ArraySegment<byte> data)
        {
            _isConnectedTimer?.Change(10000, 0);
            _frameProcessor.Read(data);
            // Recomputed after the chunk is parsed, because decoded packets may have changed
            // DeuteriumLamp or CurrentWaveLength through the mapper.
            DeuteriumLampOutOfNorm = DeuteriumLamp == 0;
            CurrentWaveLengthOutOfNorm = CurrentWaveLength == 0;
        }

        /// <summary>
        /// Disposing the watchdog stops any pending reconnect attempt. Connected creates a fresh
        /// one the next time the link comes up.
        /// </summary>
        private void Disconnected(object sender, EventArgs e)
        {
            IsNotConnected = true;
            RaisePropertyChanged(nameof(IsReady), IsNotConnectedPropertyName);
            _isConnectedTimer?.Dispose();
            _isConnectedTimer = null;
            // Drops any partly assembled frame so leftover bytes are not joined with bytes from
            // the next connection.
            _frameProcessor.Reset();
            RaisePropertyChanged(IsConnectedPropertyName);
        }

        /// <summary>
        /// Keeps an existing watchdog if there is one. A new timer stays idle until the first
        /// DataReceived arms it.
        /// </summary>
        private void Connected(object sender, EventArgs e)
        {
            if (_isConnectedTimer == null)
            {
                _isConnectedTimer = new Timer(IsConnectedTimerWork);
            }
            _frameProcessor.Reset();
            IsNotConnected = false;
            RaisePropertyChanged(IsConnectedPropertyName);
            RaisePropertyChanged(nameof(IsReady));

            // Runs on its own named thread so the blocking request-reply exchanges do not hold up
            // the connection's event thread. It exits when IsConnected turns false.
            PanelThreadHelper.StartThread(() =>
            {
                // Handshake order is serial number, system time, then current settings. The
                // settings reply fills WaveLength and the other mode properties through
                // PacketUpdated. Each step waits up to one second, and a failed step does not stop
                // the ones after it.
                SendPacketWithConfirm(new SerialNumberRequestPacket(), SerialNumberPacket.ID, 1000);
                SendPacketWithConfirm(new SystemTimePacket(), ResponseOkPacket.ID, 1000);
                SendPacketWithConfirm(new RequestDetectorSettings(), DetectorSettingsPacket.ID, 1000);
                // Counts polls so status is requested less often than detector data. Trace: c=0
                // sends status and resets to 0, then increments to 1; polls at c=1..4 skip; at c=5
                // status is sent again. So status goes out on polls 1, 6, 11 and so on.
                var c = 0;
                while (_connection?.IsConnected ?? false)
                {
                    Thread.Sleep(500);
                    // Polling is suspended while a calibration or auto-check setter is blocked
                    // waiting for its long confirmation.
                    if (!(IsDarkCalibrationStarted || IsCalibrationStarted || IsAutoCheckingStarted))
                    {
                        _getDetectorDataPacket.PayLoad = new byte[1];
                        // Keeps asking the device to clear the injection flag for as long as it
                        // still reports Flag above zero.
                        _getDetectorDataPacket.ResetInjectionFlag = Flag > 0;
                        SendPacketWithConfirm(_getDetectorDataPacket, DetectorDataPacket.ID, 1000);



                        if ((c % 5) == 0)
                        {
                            SendPacketWithConfirm(new GetStatusPacket(), StatePacket.ID, 1000);
                            c = 0;
                        }

                        c++;
                    }
                }
            }, "UVD_Processing", true);


        }


        /// <summary>
        /// The lock means only one request is in flight, so each reply Id maps to one waiter and
        /// the shared _writeBuffer is never written by two threads at once. It returns false on
        /// timeout, and a timeout is logged only at debug level. Callers holding the lock block
        /// every other sender for up to timeOut milliseconds.
        /// </summary>
        private bool SendPacketWithConfirm(IPacket<byte> packet, byte responsePacketId, int timeOut = 1000)
        {
            lock (_syncWrite)
            {
                // The wait handle is reset before the request is written. A reply that arrives
                // between the write and WaitOne is therefore not lost, and an earlier reply with
                // the same Id cannot count as this one's confirmation.
                var r = ChargePacketWaiting(responsePacketId);

                WritePacket(packet);
                var confirmResult = r.WaitOne(timeOut);

                if (!confirmResult)
                {
                    EventsLogger.Debug(this, $"Confirm {packet} = {confirmResult}");
                }

                return confirmResult;
            }
        }


        /// <summary>
        /// One ManualResetEvent is kept per reply Id and reused across requests. GetOrAdd creates
        /// it, initially unsignalled, the first time that Id is awaited.
        /// </summary>
        private ManualResetEvent ChargePacketWaiting(byte id)
        {
            var result = _responces.GetOrAdd(id, b => new ManualResetEvent(false));
            result.Reset();
            return result;
        }

        private readonly object _syncWrite = new object();

        /// <summary>
        /// Fixed scratch buffer for serialization. A MemoryStream over a supplied array cannot
        /// grow, so a packet larger than 10240 bytes makes Serialize throw.
        /// </summary>
        private readonly byte[] _writeBuffer = new byte[10240];
        private readonly IPacket<byte>[] _packets;
        /// <summary>
        /// Sample rates selected by Frequency, which is an index from 0 to 5 into this array.
        /// </summary>
        private readonly ushort[] _frequencies = new ushort[] { 1, 5, 10, 20, 40, 60 };
        private readonly System.Collections.Concurrent.ConcurrentDictionary<byte, ManualResetEvent> _responces = new System.Collections.Concurrent.ConcurrentDictionary<byte, ManualResetEvent>();

        /// <summary>
        /// Serializes the packet into the scratch buffer, wraps only the bytes written in a frame,
        /// sends it and logs the framed bytes through Tx. It is called only from
        /// SendPacketWithConfirm, under its lock.
        /// </summary>
        private void WritePacket(IPacket<byte> packet)
        {
            using (var stream = new MemoryStream(_writeBuffer))
            {
                _packetSerializer.Serialize(stream, packet);
                var packetData = _frameProcessor.CreatePacket(_writeBuffer.Take((int)stream.Position));
                _connection.Write(packetData);
                Tx?.Invoke(this, packetData, "");
            }
        }

        [IgnoreParameter]
        public string Id => "Rennodex.VirtualChromatograph.EasySep.UVD";

        [IgnoreParameter]
        public string Name => Plugin.NAME;

        public FlatParams Parameters { get; set; }

        /// <summary>
        /// Clears the stop latch and both sample processors, then acts on DataType. 0 means a
        /// single-wavelength run with an optional time program, and 1 means a spectrum scan. Any
        /// other value sends nothing but still sets M.
        /// </summary>
        public void StartAnalysis()
        {
            _isStopping = false;
            _samplesProcessor.Reset();
            _spectrumSamplesProcessor.Reset();
            switch (DataType)
            {
                case 0:
                    _waveProgram = GetProgram(Program);
                    // A program of two or more steps is uploaded. A single step with its zero flag
                    // set only requests a detector zero. A single step without the flag sends
                    // nothing, because RunMethod has already moved to its wavelength.
                    if (_waveProgram.Length > 1)
                    {
                        SendProgram();
                    }
                    else if (_waveProgram.FirstOrDefault()?.Zero ?? false)
                    {
                        SendPacketWithConfirm(new ZeroDetectorPacket(), 16);
                    }

                    break;
                // Blank arrays sized to the expected scan length are published before the scan
                // request is sent.
                case 1:
                    for (var i = 0; i < (SpectrumSignalCountPerScan / 10); i++)
                    {
                        SpectrumSamples = new float[SpectrumSignalCountPerScan];
                    }

                    SendPacketWithConfirm(_startSpectrumScanPacket, ResponseOkPacket.ID);
                    break;
            }

            // M turns true one second after the start, on a pool thread, so it lags the commands
            // above.
            PanelThreadHelper.QueueUserWorkItem(() =>
            {
                Thread.Sleep(1000);
                M = true;
            });
        }

        /// <summary>
        /// Converts Program into the device's wavelength-program packet. An empty program sends
        /// nothing. A single step is padded with a copy timed at _analysisTime, so the device
        /// always receives at least two entries.
        /// </summary>
        private void SendProgram()
        {

            _waveProgram = GetProgram(Program);

            var packet = new WaveLengthProgramPacket();

            foreach (var programItem in _waveProgram)
            {
                packet.Program.Add(new WaveLengthProgramPacket.WaveLengthProgram()
                {
                    Time = programItem.Time,
                    WaveLength = programItem.WaveLength,
                    ZeroAfter = (byte)(programItem.Zero ? 0 : 1)
                });
            }

            if (packet.Program.Count == 0)
            {
                return;
            }

            if (packet.Program.Count < 2)
            {
                var currentProgram = packet.Program[0];
                packet.Program.Add(new WaveLengthProgramPacket.WaveLengthProgram()
                {
                    Time = _analysisTime,
                    WaveLength = currentProgram.WaveLength,
                    ZeroAfter = currentProgram.ZeroAfter,
                });
            }

            // Waits for OK with the default one-second timeout. A timeout is only logged at debug
            // level.
            SendPacketWithConfirm(packet, ResponseOkPacket.ID);
        }

        /// <summary>
        /// M is cleared before the stop command, so the flag drops even if the stop packet is never
        /// confirmed.
        /// </summary>
        public void StopAnalysis()
        {
            M = false;
            SendPacketWithConfirm(new StopPacket(), ResponseOkPacket.ID);
        }

        /// <summary>
        /// Moves the detector to the wavelength of the first program step before a run.
        /// _methodTransferring keeps IsReady false for the whole call, and the finally block clears
        /// it on every exit path.
        /// </summary>
        public void RunMethod()
        {
            _methodTransferring = true;
            try
            {
                // The one-second pause happens before Program is read, so a Program set just
                // before the call is picked up.
                Thread.Sleep(1000);
                _waveProgram = GetProgram(Program);
                if (_waveProgram.Length < 1)
                {
                    return;
                }

                var program = _waveProgram[0];

                // Loads the current device settings and scan range into the outgoing packets, then
                // overrides only the wavelength with the program's first step.
                _mapper[_setDetectorSettingsPacket].ToMember();
                _mapper[_startSpectrumScanPacket].ToMember();
                _setDetectorSettingsPacket.WaveLength = program.WaveLength;

                // Nothing is sent when the detector already reports the target wavelength.
                if (CurrentWaveLength == program.WaveLength)
                {
                    return;
                }

                SendPacketWithConfirm(_setDetectorSettingsPacket, ResponseOkPacket.ID, 3000);
                // Polls the reported wavelength once a second. q runs from 0 to 14, so the wait
                // ends after at most 15 seconds even if the target is never reached.
                var q = 0;
                while (CurrentWaveLength != program.WaveLength && q++ < 15)
                {
                    Thread.Sleep(1000);
                }
            }
            finally
            {
                _methodTransferring = false;
            }
        }

        private bool _methodTransferring;
        private bool _isStopping;
        private ProgramItem[] _waveProgram;

        /// <summary>
        /// Every condition here has a setter or event that raises IsReady, so panel bindings
        /// refresh when any of them changes. A lamp reading of 0 or a wavelength of 0 keeps the
        /// device not ready.
        /// </summary>
        public bool IsReady => IsConnected && !_methodTransferring && !IsCalibrationStarted && !IsDarkCalibrationStarted && !IsAutoCheckingStarted && DeuteriumLamp > 0 && CurrentWaveLength > 0;

        [Rennodex.Panel.Common.ParamsModelPresenter.IgnoreParameter]
        public ILcConnection Connection => _connection;

        public string Serial { get; set; }

        /// <summary>
        /// Reads the flat array as triplets of time, wavelength and zero flag. For example, [0,
        /// 254, 0, 5.5, 280, 1] gives (0, 254, false) and (5.5, 280, true). A trailing partial
        /// triplet still yields a step, with the missing fields left at their defaults.
        /// </summary>
        private ProgramItem[] GetProgram(double[] values)
        {
            var programs = new List<ProgramItem>();

            ProgramItem p = null;

            for (var i = 0; i < values.Length; i++)
            {
                switch (i % 3)
                {
                    case 0:
                        p = new ProgramItem();
                        p.Time = values[i];
                        programs.Add(p);
                        break;
                    case 1:
                        // The cast truncates fractional wavelengths; for example, 254.7 becomes
                        // 254.
                        p.WaveLength = (ushort)values[i];
                        break;
                    case 2:
                        // Any positive value counts as true, and zero or a negative value as
                        // false.
                        p.Zero = values[i] > 0;
                        break;
                }
            }

            return programs.ToArray();
        }

        /// <summary>
        /// Stored only for SendProgram, which uses it as the time of the padded second step.
        /// </summary>
        public void SetAnalysisTime(double value)
        {
            _analysisTime = value;
        }

        public event Action<ILcDiagnosticsLogSupport, ArraySegment<byte>, string> Rx;
        public event Action<ILcDiagnosticsLogSupport, ArraySegment<byte>, string> Tx;


        /// <summary>
        /// Processed batches from _samplesProcessor become the published Signal.
        /// </summary>
        private void SamplesReaded(float[] samples)
        {
            Samples = samples;
        }

        /// <summary>
        /// Publishes spectrum batches until the spectrum processor's Count reaches the expected
        /// scan length. Then it latches _isStopping, publishes blank arrays, and raises
        /// OnExternalStop five seconds later. Later batches are ignored until StartAnalysis clears
        /// the latch.
        /// </summary>
        private void SpectrumSamplesReaded(float[] samples)
        {
            if (_isStopping)
            {
                return;
            }
            // For example, a scan from 200 to 400 with resolution 2 expects 100 samples, so the
            // stop path starts once Count reaches 100.
            if (_spectrumSamplesProcessor.Count >= SpectrumSignalCountPerScan)
            {
                _isStopping = true;

                for (var i = 0; i < SpectrumSignalCountPerScan / 10; i++)
                {
                    SpectrumSamples = new float[SpectrumSignalCountPerScan];
                }

                // The stop notice is raised on a pool thread, so the receive thread is not held up
                // by the five-second delay.
                PanelThreadHelper.QueueUserWorkItem(() =>
                {
                    Thread.Sleep(5000);
                    OnExternalStop?.Invoke(this, EventArgs.Empty);
                });
                return;
            }

            SpectrumSamples = samples;
        }

        public event EventHandler OnExternalStart;
        public event Action<ILcLeakControlDevice> OnLeakDetected;
        public event EventHandler OnExternalStop;

        /// <summary>
        /// Set from incoming settings packets and read into outgoing ones. With no stored Program,
        /// it also supplies the default program's wavelength.
        /// </summary>
        [ModeParameter(Alias = "WaveLength")]
        public ushort WaveLength
        {
            get { return _waveLength; }
            set { SetProperty(ref _waveLength, value, WaveLengthPropertyName); }
        }

        public const string WaveLengthPropertyName = "WaveLength";

        private ushort _waveLength;

        [ModeParameter(Alias = "RiseTime")]
        public double RiseTime
        {
            get { return _riseTime; }
            set { SetProperty(ref _riseTime, value, RiseTimePropertyName); }
        }

        public const string RiseTimePropertyName = "RiseTime";

        private double _riseTime;

        [ModeParameter(Alias = "Capacity")]
        public byte Capacity
        {
            get { return _capacity; }
            set { SetProperty(ref _capacity, value, CapacityPropertyName); }
        }

        public const string CapacityPropertyName = "Capacity";

        private byte _capacity;

        [ModeParameter(Alias = "OutputDiapason")]
        public ushort OutputDiapason
        {
            get { return _outputDiapason; }
            set { SetProperty(ref _outputDiapason, value, OutputDiapasonPropertyName); }
        }

        public const string OutputDiapasonPropertyName = "OutputDiapason";

        private ushort _outputDiapason;

        /// <summary>
        /// Each device error code sets exactly one of the five warning flags and clears the others.
        /// Codes 1 through 5 map to wavelength engine, filter engine, circuit, optical and leak.
        /// Any other code, including 0, clears all five.
        /// </summary>
        [MeasuredParameter(Alias = "ErrorCode")]
        public byte ErrorCode
        {
            get { return _errorCode; }
            set
            {
                SetProperty(ref _errorCode, value, ErrorCodePropertyName);
                WaveLengthEngineError = value == 1;
                FilterEngineError = value == 2;
                CircuitSystemFailure = value == 3;
                OpticalSystemFailure = value == 4;
                LeakDetected = value == 5;
            }
        }

        public const string ErrorCodePropertyName = "ErrorCode";

        private byte _errorCode;

        [WarningParameter(Alias = "WaveLengthEngineError")]
        public bool WaveLengthEngineError
        {
            get { return _waveLengthEngineError; }
            set { SetProperty(ref _waveLengthEngineError, value, WaveLengthEngineErrorPropertyName); }
        }

        public const string WaveLengthEngineErrorPropertyName = "WaveLengthEngineError";

        private bool _waveLengthEngineError;

        [WarningParameter(Alias = "FilterEngineError")]
        public bool FilterEngineError
        {
            get { return _filterEngineError; }
            set { SetProperty(ref _filterEngineError, value, FilterEngineErrorPropertyName); }
        }

        public const string FilterEngineErrorPropertyName = "FilterEngineError";

        private bool _filterEngineError;

        [WarningParameter(Alias = "CircuitSystemFailure")]
        public bool CircuitSystemFailure
        {
            get { return _circuitSystemFailure; }
            set { SetProperty(ref _circuitSystemFailure, value, CircuitSystemFailurePropertyName); }
        }

        public const string CircuitSystemFailurePropertyName = "CircuitSystemFailure";

        private bool _circuitSystemFailure;

        [WarningParameter(Alias = "OpticalSystemFailure")]
        public bool OpticalSystemFailure
        {
            get { return _opticalSystemFailure; }
            set { SetProperty(ref _opticalSystemFailure, value, OpticalSystemFailurePropertyName); }
        }

        public const string OpticalSystemFailurePropertyName = "OpticalSystemFailure";

        private bool _opticalSystemFailure;

        /// <summary>
        /// OnLeakDetected fires only when SetProperty reports a change and the new value is true.
        /// Repeated code-5 reports therefore raise it once, until the flag has been cleared again.
        /// </summary>
        [WarningParameter(Alias = "LeakDetected")]
        public bool LeakDetected
        {
            get { return _leakDetected; }
            set
            {
                if (SetProperty(ref _leakDetected, value, LeakDetectedPropertyName) && LeakDetected)
                {
                    OnLeakDetected?.Invoke(this);
                }
            }
        }

        public const string LeakDetectedPropertyName = "LeakDetected";

        private bool _leakDetected;

        [MeasuredParameter(Alias = "WaveLengthProgramFlag")]
        public byte WaveLengthProgramFlag
        {
            get { return _waveLengthProgramFlag; }
            set { SetProperty(ref _waveLengthProgramFlag, value, WaveLengthProgramFlagPropertyName); }
        }

        public const string WaveLengthProgramFlagPropertyName = "WaveLengthProgramFlag";

        private byte _waveLengthProgramFlag;

        /// <summary>
        /// A change to a non-zero value is treated as an external start. OnExternalStart is raised
        /// and the next data poll asks the device to clear the flag. Reporting the same non-zero
        /// value again does not raise the event a second time.
        /// </summary>
        [MeasuredParameter(Alias = "Flag")]
        public byte Flag
        {
            get { return _flag; }
            set
            {
                if (SetProperty(ref _flag, value, FlagPropertyName) && value > 0)
                {
                    OnExternalStart?.Invoke(this, EventArgs.Empty);
                    _getDetectorDataPacket.ResetInjectionFlag = true;
                }
            }
        }

        public const string FlagPropertyName = "Flag";

        private byte _flag;

        [MeasuredParameter(Alias = "RefreshCode")]
        public byte RefreshCode
        {
            get { return _refreshCode; }
            set { SetProperty(ref _refreshCode, value, RefreshCodePropertyName); }
        }

        public const string RefreshCodePropertyName = "RefreshCode";

        private byte _refreshCode;

        /// <summary>
        /// The processed signal that the panel displays. It is assigned from SamplesReaded and
        /// always raises a change notification, even for the same array.
        /// </summary>
        [MeasuredParameter(Alias = "Signal")]
        public float[] Samples
        {
            get { return _samples; }
            set
            {
                _samples = value;
                RaisePropertyChanged(SamplesPropertyName);
            }
        }

        public const string SamplesPropertyName = "Samples";

        private float[] _samples = new float[1];

        /// <summary>
        /// Receives raw samples from detector-data packets through the mapper and passes each batch
        /// to _samplesProcessor, which later calls SamplesReaded.
        /// </summary>
        public float[] InternalSamples
        {
            get { return _internalSamples; }
            set
            {
                _internalSamples = value;
                RaisePropertyChanged(InternalSamplesPropertyName);
                _samplesProcessor.WriteSamples(value);
            }
        }

        public const string InternalSamplesPropertyName = "InternalSamples";

        private float[] _internalSamples = new float[1];

        /// <summary>
        /// Raises IsReady as well, because readiness needs a non-zero wavelength. RunMethod also
        /// polls this value while waiting for the detector to reach its target.
        /// </summary>
        [MeasuredParameter(Alias = "CurrentWaveLength")]
        public ushort CurrentWaveLength
        {
            get { return _currentWaveLength; }
            set
            {
                _currentWaveLength = value;
                RaisePropertyChanged(CurrentWaveLengthPropertyName, nameof(IsReady));
                CurrentWaveLengthOutOfNorm = value == 0;
            }
        }

        public const string CurrentWaveLengthPropertyName = "CurrentWaveLength";

        private ushort _currentWaveLength;

        [WarningParameter(Alias = "CurrentWaveLength")]
        public bool CurrentWaveLengthOutOfNorm
        {
            get { return _currentWaveLengthOutOfNorm; }
            set
            {
                _currentWaveLengthOutOfNorm = value;
                RaisePropertyChanged(CurrentWaveLengthOutOfNormPropertyName);
            }
        }

        public const string CurrentWaveLengthOutOfNormPropertyName = "CurrentWaveLengthOutOfNorm";

        private bool _currentWaveLengthOutOfNorm;

        [MeasuredParameter(Alias = "LightEnergy")]
        public double LightEnergy
        {
            get { return _lightEnergy; }
            set { SetProperty(ref _lightEnergy, value, LightEnergyPropertyName); }
        }

        public const string LightEnergyPropertyName = "LightEnergy";

        private double _lightEnergy;

        [MeasuredParameter(Alias = "LightEnergyEthalone")]
        public double LightEnergyEthalone
        {
            get { return _lightEnergyEthalone; }
            set { SetProperty(ref _lightEnergyEthalone, value, LightEnergyEthalonePropertyName); }
        }

        public const string LightEnergyEthalonePropertyName = "LightEnergyEthalone";

        private double _lightEnergyEthalone;

        /// <summary>
        /// A reported lamp value above zero marks the lamp as on. The backing field of
        /// DeuteriumLampAssigned is written directly, so this refresh does not run that setter and
        /// send a lamp command back.
        /// </summary>
        [MeasuredParameter(Alias = "DeuteriumLamp")]
        public byte DeuteriumLamp
        {
            get { return _deuteriumLamp; }
            set
            {
                _deuteriumLampAssigned = value > 0;
                SetProperty(ref _deuteriumLamp, value, DeuteriumLampPropertyName, DeuteriumLampAssignedPropertyName, nameof(IsReady));
                DeuteriumLampOutOfNorm = value == 0;
            }
        }

        public const string DeuteriumLampPropertyName = "DeuteriumLamp";

        private byte _deuteriumLamp;

        [WarningParameter(Alias = "DeuteriumLamp")]
        public bool DeuteriumLampOutOfNorm
        {
            get { return _deuteriumLampOutOfNorm; }
            set
            {
                _deuteriumLampOutOfNorm = value;
                RaisePropertyChanged(DeuteriumLampOutOfNormPropertyName);
            }
        }

        public const string DeuteriumLampOutOfNormPropertyName = "DeuteriumLampOutOfNorm";


        private bool _deuteriumLampOutOfNorm;

        [MeasuredParameter(Alias = "DeuteriumLampUsageTime")]
        public ushort DeuteriumLampUsageTime
        {
            get { return _deuteriumLampUsageTime; }
            set { SetProperty(ref _deuteriumLampUsageTime, value, DeuteriumLampUsageTimePropertyName); }
        }

        public const string DeuteriumLampUsageTimePropertyName = "DeuteriumLampUsageTime";

        private ushort _deuteriumLampUsageTime;

        [MeasuredParameter(Alias = "DeuteriumLampTurnOnTime")]
        public ushort DeuteriumLampTurnOnTime
        {
            get { return _deuteriumLampTurnOnTime; }
            set { SetProperty(ref _deuteriumLampTurnOnTime, value, DeuteriumLampTurnOnTimePropertyName); }
        }

        public const string DeuteriumLampTurnOnTimePropertyName = "DeuteriumLampTurnOnTime";

        private ushort _deuteriumLampTurnOnTime;

        /// <summary>
        /// Panel switch for the lamp. A command is sent only when the requested state differs from
        /// the reported lamp state, and the call blocks for up to one second waiting for OK.
        /// </summary>
        [ConfigParameter(Alias = "DeuteriumLampAssigned")]
        public bool DeuteriumLampAssigned
        {
            get { return _deuteriumLampAssigned; }
            set
            {
                SetProperty(ref _deuteriumLampAssigned, value, DeuteriumLampAssignedPropertyName);

                if ((DeuteriumLamp > 0) != value)
                {
                    SendPacketWithConfirm(new DeuteriumLampPacket() { IsOn = value }, ResponseOkPacket.ID);
                }
            }
        }

        public const string DeuteriumLampAssignedPropertyName = "DeuteriumLampAssigned";

        private bool _deuteriumLampAssigned;

        /// <summary>
        /// Setting any value starts a calibration and blocks the calling thread for up to five
        /// minutes. During that time IsCalibrationStarted is true, polling pauses and IsReady is
        /// false. The flag is cleared whether or not OK arrives.
        /// </summary>
        [ConfigParameter(Alias = "StartCalibration")]
        public bool StartCalibration
        {
            get { return _startCalibration; }
            set
            {
                IsCalibrationStarted = true;
                SendPacketWithConfirm(new StartCalibrationPacket(), ResponseOkPacket.ID,
                    (int)TimeSpan.FromMinutes(5).TotalMilliseconds);
                SetProperty(ref _startCalibration, value, StartCalibrationPropertyName);
                IsCalibrationStarted = false;
            }
        }

        public const string StartCalibrationPropertyName = "StartCalibration";

        private bool _startCalibration;

        /// <summary>
        /// Works like StartCalibration but sends the dark-current calibration command and uses
        /// IsDarkCalibrationStarted.
        /// </summary>
        [ConfigParameter(Alias = "StartDarkCalibration")]
        public bool StartDarkCalibration
        {
            get { return _startDarkCalibration; }
            set
            {
                IsDarkCalibrationStarted = true;
                SendPacketWithConfirm(new StartDarkCurrentCalibrationPacket(), ResponseOkPacket.ID,
                    (int)TimeSpan.FromMinutes(5).TotalMilliseconds);
                SetProperty(ref _startDarkCalibration, value, StartDarkCalibrationPropertyName);
                IsDarkCalibrationStarted = false;
            }
        }

        public const string StartDarkCalibrationPropertyName = "StartDarkCalibration";


        private bool _startDarkCalibration;

        /// <summary>
        /// Any assignment sends the lamp-usage reset command, waiting up to one second for OK,
        /// before storing the value.
        /// </summary>
        [ConfigParameter(Alias = "ResetLamp")]
        public bool ResetLamp
        {
            get { return _resetLamp; }
            set
            {
                SendPacketWithConfirm(new ResetLampUsagePacket(), ResponseOkPacket.ID);
                SetProperty(ref _resetLamp, value, ResetLampPropertyName);
            }
        }

        public const string ResetLampPropertyName = "ResetLamp";

        private bool _resetLamp;

        /// <summary>
        /// Works like StartCalibration, with the same five-minute blocking wait, but for the
        /// auto-check command. Here the started flag is cleared before the value is stored.
        /// </summary>
        [ConfigParameter(Alias = "StartAutoChecking")]
        public bool StartAutoChecking
        {
            get { return _startAutoChecking; }
            set
            {
                IsAutoCheckingStarted = true;
                SendPacketWithConfirm(new StartAutoCheckingPacket(), ResponseOkPacket.ID,
                    (int)TimeSpan.FromMinutes(5).TotalMilliseconds);
                IsAutoCheckingStarted = false;
                SetProperty(ref _startAutoChecking, value, StartAutoCheckingPropertyName);
            }
        }

        public const string StartAutoCheckingPropertyName = "StartAutoChecking";

        private bool _startAutoChecking;


        /// <summary>
        /// Also raises the two derived spectrum properties, because SpectrumSignalStartScan and
        /// SpectrumSignalCountPerScan are computed from this value.
        /// </summary>
        [ModeParameter(Alias = "StartWaveLength")]
        public ushort StartWaveLength
        {
            get { return _startWaveLength; }
            set { SetProperty(ref _startWaveLength, value, StartWaveLengthPropertyName, "SpectrumSignalStartScan","SpectrumSignalCountPerScan"); }
        }

        public const string StartWaveLengthPropertyName = "StartWaveLength";

        private ushort _startWaveLength;

        [ModeParameter(Alias = "StopWaveLength")]
        public ushort StopWaveLength
        {
            get { return _stopWaveLength; }
            set { SetProperty(ref _stopWaveLength, value, StopWaveLengthPropertyName, "SpectrumSignalEndScan", "SpectrumSignalCountPerScan"); }
        }

        public const string StopWaveLengthPropertyName = "StopWaveLength";

        private ushort _stopWaveLength;

        /// <summary>
        /// Values below 1 are stored as 1, so SpectrumSignalCountPerScan never divides by zero.
        /// </summary>
        [ModeParameter(Alias = "ScanResolution")]
        public byte ScanResolution
        {
            get { return _scanResolution; }
            set { SetProperty(ref _scanResolution, Math.Max(value, (byte)1), ScanResolutionPropertyName, "SpectrumSignalCountPerScan"); }
        }

        public const string ScanResolutionPropertyName = "ScanResolution";

        private byte _scanResolution = 1;

        [MeasuredParameter(Alias = "SpectrumSignal")]
        public float[] SpectrumSamples
        {
            get { return _spectrumSamples; }
            set { SetProperty(ref _spectrumSamples, value, SpectrumSamplesPropertyName); }
        }

        public const string SpectrumSamplesPropertyName = "SpectrumSamples";

        private float[] _spectrumSamples = new float[1];

        /// <summary>
        /// Receives raw spectrum samples from the mapper and forwards each batch to
        /// _spectrumSamplesProcessor, which calls SpectrumSamplesReaded.
        /// </summary>
        public float[] SpectrumSamplesInternal
        {
            get { return _spectrumSamplesInternal; }
            set
            {
                SetProperty(ref _spectrumSamplesInternal, value, SpectrumSamplesInternalPropertyName);
                _spectrumSamplesProcessor.WriteSamples(value);
            }
        }

        public const string SpectrumSamplesInternalPropertyName = "SpectrumSamplesInternal";

        private float[] _spectrumSamplesInternal;

        [MeasuredParameter(Alias = "SampleStartWaveLength")]
        public ushort SampleStartWaveLength
        {
            get { return _sampleStartWaveLength; }
            set { SetProperty(ref _sampleStartWaveLength, value, SampleStartWaveLengthPropertyName); }
        }

        public const string SampleStartWaveLengthPropertyName = "SampleStartWaveLength";

        private ushort _sampleStartWaveLength;

        [MeasuredParameter(Alias = "SampleStopWaveLength")]
        public ushort SampleStopWaveLength
        {
            get { return _sampleStopWaveLength; }
            set { SetProperty(ref _sampleStopWaveLength, value, SampleStopWaveLengthPropertyName); }
        }

        public const string SampleStopWaveLengthPropertyName = "SampleStopWaveLength";

        private ushort _sampleStopWaveLength;


        [MeasuredParameter(Alias = "SpectrumErrorCode")]
        public byte SpectrumErrorCode
        {
            get { return _spectrumErrorCode; }
            set { SetProperty(ref _spectrumErrorCode, value, SpectrumErrorCodePropertyName); }
        }

        public const string SpectrumErrorCodePropertyName = "SpectrumErrorCode";

        private byte _spectrumErrorCode;

        [MeasuredParameter(Alias = "SpectrumRefreshCode")]
        public byte SpectrumRefreshCode
        {
            get { return _spectrumRefreshCode; }
            set { SetProperty(ref _spectrumRefreshCode, value, SpectrumRefreshCodePropertyName); }
        }

        public const string SpectrumRefreshCodePropertyName = "SpectrumRefreshCode";

        private byte _spectrumRefreshCode;

        /// <summary>
        /// Also raises IsReady and the name IsCalibrationStartedWrong, so anything bound to those
        /// names refreshes when calibration starts or ends.
        /// </summary>
        [WarningParameter(Alias = "IsCalibrationStarted")]
        public bool IsCalibrationStarted
        {
            get { return _isCalibrationStarted; }
            set { SetProperty(ref _isCalibrationStarted, value, IsCalibrationStartedPropertyName, "IsCalibrationStartedWrong", nameof(IsReady)); }
        }

        public const string IsCalibrationStartedPropertyName = "IsCalibrationStarted";

        private bool _isCalibrationStarted;

        [WarningParameter(Alias = "IsDarkCalibrationStarted")]
        public bool IsDarkCalibrationStarted
        {
            get { return _isDarkCalibrationStarted; }
            set { SetProperty(ref _isDarkCalibrationStarted, value, IsDarkCalibrationStartedPropertyName, nameof(IsReady)); }
        }

        public const string IsDarkCalibrationStartedPropertyName = "IsDarkCalibrationStarted";

        private bool _isDarkCalibrationStarted;

        [WarningParameter(Alias = "IsAutoCheckingStarted")]
        public bool IsAutoCheckingStarted
        {
            get { return _isAutoCheckingStarted; }
            set { SetProperty(ref _isAutoCheckingStarted, value, IsAutoCheckingStartedPropertyName, nameof(IsReady)); }
        }

        public const string IsAutoCheckingStartedPropertyName = "IsAutoCheckingStarted";

        private bool _isAutoCheckingStarted;

        /// <summary>
        /// The actual sample rate selected by Frequency. For example, index 3 gives 20 and index 5
        /// gives 60. An index outside 0 to 5 throws IndexOutOfRangeException.
        /// </summary>
        [ConfigParameter(Alias = "Freq")]
        public int FrequncyPrepared
        {
            get { return _frequencies[Frequency]; }
        }

        /// <summary>
        /// Wavelength program as flat triplets, as read by GetProgram. With nothing stored, it
        /// returns a single step at time 0 using the current WaveLength with no zeroing.
        /// </summary>
        [ModeParameter(Alias = "Program")]
        public double[] Program
        {
            get
            {
                return _program ?? new[] { 0, (double)WaveLength, 0 };
            }
            set
            {
                // Forces the first step to start at time 0. This writes into the caller's own
                // array before storing it.
                if (value?.Length > 0)
                {
                    value[0] = 0;
                }

                SetProperty(ref _program, value, ProgramPropertyName);
            }
        }

        private double[] _program;

        /// <summary>
        /// Index into _frequencies. The new rate is pushed to _samplesProcessor only after the
        /// value is stored, and an index outside 0 to 5 makes that lookup throw after storing.
        /// FrequncyPrepared is raised so its displayed rate refreshes.
        /// </summary>
        [ConfigParameter(Alias = "Frequency")]
        public int Frequency
        {
            get { return _frequency; }
            set
            {
                SetProperty(ref _frequency, value, FrequencyPropertyName, "FrequncyPrepared");
                _samplesProcessor.SetFrequency(_frequencies[value]);
            }
        }

        public const string FrequencyPropertyName = "Frequency";

        private int _frequency = 3;

        /// <summary>
        /// 0 selects a single-wavelength run and 1 a spectrum scan in StartAnalysis.
        /// </summary>
        [ConfigParameter(Alias = "DataType")]
        public int DataType
        {
            get { return _dataType; }
            set { SetProperty(ref _dataType, value, DataTypePropertyName); }
        }

        public const string DataTypePropertyName = "DataType";

        private int _dataType;

        /// <summary>
        /// Integer division of the wavelength span by the resolution; for example, (400 - 200) / 3
        /// = 66. If StopWaveLength is below StartWaveLength, the result is negative.
        /// </summary>
        [ConfigParameter(Alias = "SpectrumSignalCountPerScan")]
        public int SpectrumSignalCountPerScan => (SpectrumSignalEndScan - SpectrumSignalStartScan)/ScanResolution;

        [ConfigParameter(Alias = "SpectrumSignalStartScan")] public ushort SpectrumSignalStartScan => StartWaveLength;

        [ConfigParameter(Alias = "SpectrumSignalEndScan")] public ushort SpectrumSignalEndScan => StopWaveLength;

        /// <summary>
        /// True from one second after StartAnalysis until StopAnalysis.
        /// </summary>
        [MeasuredParameter(Alias = "M")]
        public bool M
        {
            get { return _m; }
            set { SetProperty(ref _m, value, MPropertyName); }
        }

        public const string MPropertyName = "M";

        private bool _m;
    }
}
