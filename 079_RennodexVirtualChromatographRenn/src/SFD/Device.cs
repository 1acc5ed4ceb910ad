/*
 * Drives an SFD detector over a TCP connection and exposes its settings and readings to the panel.
 * Incoming bytes go through the frame processor to PacketReaded, where the serializer fills one of
 * the device's own packet instances and then signal or scan processing runs. Outgoing packets are
 * serialized into one shared buffer, framed and written. SendPacketWithConfirm pairs each write
 * with a per-id wait event that PacketReaded sets when a packet with that id arrives. During a
 * run, two program processors, polled from StageTmeChanged, rewrite the two configured wavelengths
 * and resend the configuration.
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
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Plugin.Common;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.UVD;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using NotifyPropertyChanged = Rennodex.VirtualChromatograph.Common.Helpers.NotifyPropertyChanged;
using Rennodex.VirtualChromatograph.Common.Interfaces;

namespace Rennodex.VirtualChromatograph.Rennodex.SFD
{
    /// <summary>
    /// MEF export that lets the host find this detector; GetDevice builds a new Device on every
    /// call, and AvailableConnections offers an empty list.
    /// </summary>
    [Export(typeof(ILcDevicePlugin))]
    internal class DevicePlugin : ILcDevicePlugin, IPluginMetadata
    {
        public const string ID = "RennodexSfd";

        public string Id
        {
            get { return ID; }
        }

        public LcDeviceClass DeviceClass
        {
            get { return LcDeviceClass.Detector; }
        }

        public string Name
        {
            get { return "SFD"; }
        }

        public ILcRemoteDevice GetDevice()
        {
            return new Device();
        }

        public IEnumerable<ILcConnection> AvailableConnections
        {
            get { return new ILcConnection[] { }; }
        }
    }

    /// <summary>
    /// One instance holds the connection, every packet object and all run state, so one instance
    /// maps to one detector.
    /// </summary>
    internal class Device : NotifyPropertyChanged, ILcRunConfigDevice, ILcAnalysisTimeSubscriber, ILcDiagnosticsLogSupport, ILcRemoteDevice, ILcPassiveDevice, ILcDevice, INotifyPropertyChanged, ILcExtStartDevice, ILcLeakControlDevice, ILcExtStopDevice, IStageTimeSubscriber, ILcDiagnosticSupport
    {
        private readonly TcpConnection _connection;


        /// <summary>
        /// Each packet field is both the wire buffer for that packet type and the parameter source
        /// shown in the panel, so deserialized values land directly in these objects.
        /// </summary>
        private readonly InfoPacket _infoPacket = new InfoPacket();
        private readonly ConfigPacket _configPacket = new ConfigPacket();
        private readonly SignalPacket _signalPacket = new SignalPacket();
        private readonly LampPacket _lampPacket = new LampPacket();
        private readonly SvetofiltrPacket _svetofiltrPacket = new SvetofiltrPacket();
        private readonly StatusSvetofiltrPacket _statusSvetofiltrPacket = new StatusSvetofiltrPacket();
        private readonly CalibPacket _calibPacket = new CalibPacket();
        private readonly ScanPacket _scanPacket = new ScanPacket();
        private readonly ScanDataPacket _scanDataPacket = new ScanDataPacket();
        private readonly StartDiagnosticPacket _startDiagnosticPacket = new StartDiagnosticPacket();
        private readonly DiagnosticPacket _diagnosticPacket = new DiagnosticPacket();
        private readonly CommandPacket _commandPacket = new CommandPacket();
        private readonly ElapseTimePacket _elapseTimePacket = new ElapseTimePacket();

        private readonly FrameProcessor _frameProcessor = new FrameProcessor();
        /// <summary>
        /// Built from the device's own IPacket fields; the serializer and the parameter set share
        /// this same array.
        /// </summary>
        private readonly IPacket[] _packets;
        private readonly PacketSerializer _packetSerializer;
        private readonly ProgramProcessor _programProcessorI;
        private readonly ProgramProcessor _programProcessorII;
        private double _analysisTime;
        private List<float> _scanData = new List<float>();
        /// <summary>
        /// Held for a whole request/response pair, so only one confirmed exchange is in flight at a
        /// time.
        /// </summary>
        private readonly object _syncWrite = new object();
        /// <summary>
        /// Guards _writeBuffer, which every WritePacket call reuses.
        /// </summary>
        private readonly object _syncBuffer = new object();
        private readonly byte[] _writeBuffer = new byte[10 * 1024];
        /// <summary>
        /// One wait event per expected response id, reused across requests rather than created each
        /// time.
        /// </summary>
        private readonly ConcurrentDictionary<byte, ManualResetEvent> _responses = new ConcurrentDictionary<byte, ManualResetEvent>();

        public Device()
        {
            // Collects the IPacket fields above, so a new packet type takes part in serialization
            // and parameters once it is added as a field.
            _packets = ObjectHelper.GetFields<IPacket>(this);
            _connection = new TcpConnection
            {
                Ip = IPAddress.Parse("10.10.10.120"),
                Port = 4242
            };
            (_connection as Client).DataReceived2 += DataReceived;
            (_connection as Client).Connected += Connected;
            (_connection as Client).Disconnected += Disconnected;
            // The frame processor calls PacketReaded once for each complete frame it assembles
            // from the byte stream.
            _frameProcessor.PacketReaded = PacketReaded;
            _packetSerializer = new PacketSerializer(_packets);
            // Parameters cover every packet plus the device itself, under the device Id.
            Parameters = new FlatParams(_packets.OfType<object>().Concat(new object[] { this }).ToArray(), Id);
            _programProcessorI = new ProgramProcessor();
            _programProcessorI.OnProgramItem += OnProgramItemI;
            _programProcessorII = new ProgramProcessor();
            _programProcessorII.OnProgramItem += OnProgramItemII;
        }

        /// <summary>
        /// Called by the second program processor when its next step is due; only WaveLengthII
        /// changes, and the whole config packet is resent and confirmed.
        /// </summary>
        private void OnProgramItemII(ProgramItem programItem)
        {
            _configPacket.WaveLengthII = programItem.WaveLength;
            SendPacketWithConfirm(_configPacket, ((IPacket)_configPacket).Id);
        }

        private void OnProgramItemI(ProgramItem programItem)
        {
            _configPacket.WaveLengthI = programItem.WaveLength;
            SendPacketWithConfirm(_configPacket, ((IPacket)_configPacket).Id);
        }

        /// <summary>
        /// Runs for each framed packet: logs it through Rx, deserializes it, releases any sender
        /// waiting on its id, then routes signal and scan data.
        /// </summary>
        private void PacketReaded(ArraySegment<byte> data)
        {
            if (data.Array == null) return;
            if (Rx != null) Rx(this, data, "");
            using (var ms = new MemoryStream(data.Array))
            using (var br = new BinaryReader(ms))
            {
                var packet = _packetSerializer.Deserialize(br);
                if (packet != null)
                {
                    ManualResetEvent resetEvent;
                    // Setting the event lets a SendPacketWithConfirm that is blocked on this id
                    // return true.
                    if (_responses.TryGetValue(packet.Id, out resetEvent))
                        resetEvent.Set();
                }
                // Reference comparison, so these branches run only when the serializer returned
                // the device's own field instance.
                if (packet == _signalPacket) ProcessSignalPacket(_signalPacket);
                if (packet == _scanDataPacket) ProcessScanPacket(_scanDataPacket);
            }
        }

        /// <summary>
        /// Collects one absorbance value per scan packet. A packet at the start wavelength clears
        /// the buffer, and the packet at the end wavelength publishes the spectrum.
        /// </summary>
        private void ProcessScanPacket(ScanDataPacket scanDataPacket)
        {
            if (scanDataPacket.WaveLength == _scanPacket.WaveLengthStart)
                _scanData.Clear();
            _scanData.Add(scanDataPacket.Abs);
            if (scanDataPacket.WaveLength == _scanPacket.WaveLengthEnd)
            {
                var fixedData = new List<float>();
                var defultVal = new float[_scanData.Count];
                // Pads the spectrum with ten zero blocks on each side, each block as long as the
                // scan; for 5 scanned values that gives 50 + 5 + 50 = 105 samples.
                for (var i = 0; i < 10; i++) fixedData.AddRange(defultVal);
                fixedData.AddRange(_scanData);
                for (var i = 0; i < 10; i++) fixedData.AddRange(defultVal);
                SpectrumSamples = fixedData.ToArray();
                // After a 3 second wait on a worker thread, OnExternalStop is raised so the host
                // ends the scan run.
                PanelThreadHelper.QueueUserWorkItem(() =>
                {
                    Thread.Sleep(3000);
                    var handler = OnExternalStop;
                    if (handler != null) handler(this, EventArgs.Empty);
                });
            }
        }

        /// <summary>
        /// The three warning properties are computed from ErrorCode, so their change notices are
        /// raised on every signal packet.
        /// </summary>
        private void ProcessSignalPacket(SignalPacket signalPacket)
        {
            RaisePropertyChanged(new[] { "DiagnosticError", "LeakSensorIError", "LeakSensorIIError" });
            // OnLeakDetected fires again for every signal packet while either leak bit stays set,
            // not only on the first one.
            if (LeakSensorIError || LeakSensorIIError)
            {
                var handler = OnLeakDetected;
                if (handler != null) handler(this);
            }
        }

        private void Disconnected(object sender, EventArgs e)
        {
        }

        private void Connected(object sender, EventArgs e)
        {
            // Framing state is reset before the new connection is read; the info packet is then
            // sent without waiting for a reply.
            _frameProcessor.Reset();
            WritePacket(_infoPacket);
        }

        private void DataReceived(Client client, ArraySegment<byte> data)
        {
            _frameProcessor.Read(data);
        }

        /// <summary>
        /// Serializes into the fixed 10 KiB buffer, so a payload bigger than that makes the
        /// non-expandable MemoryStream throw. Only the bytes written, up to ms.Position, are
        /// framed.
        /// </summary>
        private void WritePacket(IPacket packet)
        {
            lock (_syncBuffer)
            {
                using (var ms = new MemoryStream(_writeBuffer))
                {
                    _packetSerializer.Serialize(new BinaryWriter(ms), packet);
                    var data = _frameProcessor.CreatePacket(_writeBuffer.Take((int)ms.Position));
                    _connection.Write(data);
                    if (Tx != null) Tx(this, data, "");
                }
            }
        }

        /// <summary>
        /// Returns true if a packet with responsePacketId arrives within timeOut milliseconds (500
        /// by default) and false otherwise.
        /// </summary>
        private bool SendPacketWithConfirm(IPacket packet, byte responsePacketId, int timeOut = 500)
        {
            lock (_syncWrite)
            {
                // The event is reset before the write, so a reply that arrives quickly is still
                // caught and a signal left over from an earlier reply is not.
                var resetEvent = ChargePacketWaiting(responsePacketId);
                WritePacket(packet);
                return resetEvent.WaitOne(timeOut);
            }
        }

        private ManualResetEvent ChargePacketWaiting(byte id)
        {
            // GetOrAdd creates the event only the first time an id is used; later calls reuse it.
            var p = _responses.GetOrAdd(id, b => new ManualResetEvent(false));
            p.Reset();
            return p;
        }

        /// <summary>
        /// Sends the config, lamp and svetofiltr packets in that order, each waiting up to 500 ms
        /// for a packet with the same id.
        /// </summary>
        public void RunConfig()
        {
            SendPacketWithConfirm(_configPacket, ((IPacket)_configPacket).Id);
            SendPacketWithConfirm(_lampPacket, _lampPacket.Id);
            SendPacketWithConfirm(_svetofiltrPacket, _svetofiltrPacket.Id);
        }

        /// <summary>
        /// Value is in minutes; StartAnalysis converts it to whole seconds for the command packet.
        /// </summary>
        public void SetAnalysisTime(double value)
        {
            _analysisTime = value;
        }

        public string Id
        {
            get { return "RennodexSfd"; }
        }

        public string Name
        {
            get { return "SFD"; }
        }
        public FlatParams Parameters { get; private set; }
        /// <summary>
        /// DataType 0 runs the two wavelength programs with a timed start command, 1 starts a
        /// spectrum scan, and any other value sends nothing.
        /// </summary>
        public void StartAnalysis()
        {
            switch (DataType)
            {
                case 0:
                    // The flat parameter arrays are turned into program steps here, so edits made
                    // before the start take effect.
                    _waveProgramI = GetProgram(ProgramI);
                    _waveProgramII = GetProgram(ProgramII);
                    _programProcessorI.Start(_waveProgramI);
                    _programProcessorII.Start(_waveProgramII);
                    WritePacket(new CommandPacket
                    {
                        Command = 0,
                        AnalysisTime = (ushort)(_analysisTime * 60)
                    });
                    break;
                case 1:
                    // Clears leftovers from an earlier scan, and the notices refresh the scan
                    // range shown in the panel before the scan packet goes out.
                    _scanData.Clear();
                    RaisePropertyChanged(new[] { "SpectrumSignalEndScan",
                        "SpectrumSignalStartScan",
                        "SpectrumSignalCountPerScan" });
                    WritePacket(_scanPacket);
                    break;
            }
        }
        /// <summary>
        /// Создание программы для длины волны
        /// </summary>
        private ProgramItem[] GetProgram(double[] values)
        {
            // Reads values as triples of time, wavelength and zero flag: {0, 254, 0, 1.5, 280, 1}
            // gives steps (0, 254, false) and (1.5, 280, true). An empty array gives no steps, and
            // a trailing partial triple leaves a step with default fields.
            var list = new List<ProgramItem>();
            ProgramItem item = null;
            for (var i = 0; i < values.Length; i++)
            {
                switch (i % 3)
                {
                    case 0:
                        item = new ProgramItem();
                        item.Time = values[i];
                        list.Add(item);
                        break;
                    case 1:
                        item.WaveLength = (ushort)values[i];
                        break;
                    case 2:
                        // Any positive value sets the flag; zero and negatives clear it.
                        item.Zero = values[i] > 0;
                        break;
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Sends the stop command without waiting for confirmation, then halts both program
        /// processors.
        /// </summary>
        public void StopAnalysis()
        {
            WritePacket(new CommandPacket { Command = 1 });
            _programProcessorI.Stop();
            _programProcessorII.Stop();
        }

        public void RunMethod()
        {
            // Index 1 is the wavelength of the first program step; the arrays need at least two
            // elements, which the getter's default triple provides.
            _configPacket.WaveLengthI = (ushort)ProgramI[1];
            _configPacket.WaveLengthII = (ushort)ProgramII[1];
            SendPacketWithConfirm(_configPacket, ((IPacket)_configPacket).Id);
            // RunConfig sends the config packet again together with the lamp and svetofiltr
            // packets.
            RunConfig();
        }
        public bool IsReady
        {
            // Reflects the last received signal packet; ready only when its State is 4.
            get { return _signalPacket.State == 4; }
        }
        public ILcConnection Connection
        {
            get { return _connection; }
        }
        public string Serial { get; set; }

        #region Events

        public event Action<ILcDiagnosticsLogSupport, ArraySegment<byte>, string> Rx;
        public event Action<ILcDiagnosticsLogSupport, ArraySegment<byte>, string> Tx;
        public event EventHandler OnExternalStart;
        public event Action<ILcLeakControlDevice> OnLeakDetected;
        public event EventHandler OnExternalStop;

        #endregion
        /// <summary>
        /// The minutes argument is not passed on; each processor is polled through Check on every
        /// stage time change.
        /// </summary>
        public void StageTmeChanged(double minutes)
        {
            _programProcessorI.Check();
            _programProcessorII.Check();
        }
        [WarningParameter]
        public bool DiagnosticError
        {
            get { return (_signalPacket.ErrorCode & 0x01) == 0x01; }
        }
        [WarningParameter]
        public bool LeakSensorIError
        {
            get { return (_signalPacket.ErrorCode & 0x02) == 0x02; }
        }
        [WarningParameter]
        public bool LeakSensorIIError
        {
            get { return (_signalPacket.ErrorCode & 0x04) == 0x04; }
        }
        private double[] _programI;
        private ProgramItem[] _waveProgramI;
        [ModeParameterAttribute(Alias = "ProgramI")]
        public double[] ProgramI
        {
            // With no program set, a one-step program is returned: time 0, the current
            // WaveLengthI, flag 0.
            get { return _programI ?? new double[3] { 0, _configPacket.WaveLengthI, 0 }; }
            set
            {
                // The first step time is forced to 0 in the caller's own array, so the program
                // always begins at the start of the analysis.
                if (value != null && value.Length > 0)
                    value[0] = 0;
                SetProperty(ref _programI, value, ProgramIPropertyName);
            }
        }
        public static string ProgramIPropertyName = "ProgramI";
        private double[] _programII;
        private ProgramItem[] _waveProgramII;
        [ModeParameterAttribute(Alias = "ProgramII")]
        public double[] ProgramII
        {
            // Same default as ProgramI, but built from WaveLengthII.
            get { return _programII ?? new double[3] { 0, _configPacket.WaveLengthII, 0 }; }
            set
            {
                // Forces the first step time to 0, as ProgramI does.
                if (value != null && value.Length > 0)
                    value[0] = 0;
                SetProperty(ref _programII, value, ProgramIIPropertyName);
            }
        }
        public static string ProgramIIPropertyName = "ProgramII";

        public const string DataTypePropertyName = "DataType";

        /// <summary>
        /// Chooses the StartAnalysis branch: 0 runs the wavelength programs, 1 runs a spectrum
        /// scan.
        /// </summary>
        private int _dataType = 0;
        [ConfigParameterAttribute(Alias = "DataType")]
        public int DataType
        {
            get { return _dataType; }
            set
            {
                SetProperty(ref _dataType, value, DataTypePropertyName);
            }
        }
        public const string SpectrumSamplesPropertyName = "SpectrumSamples";

        /// <summary>
        /// Replaced as a whole by ProcessScanPacket when a scan ends, so readers never see a partly
        /// filled array.
        /// </summary>
        private float[] _spectrumSamples = new float[1];
        [MeasuredParameterAttribute(Alias = "SpectrumSignal")]
        public float[] SpectrumSamples
        {
            get { return _spectrumSamples; }
            set
            {
                SetProperty(ref _spectrumSamples, value, SpectrumSamplesPropertyName);
            }
        }
        [ConfigParameterAttribute(Alias = "SpectrumSignalCountPerScan")]
        public int SpectrumSignalCountPerScan
        {
            // Plain difference of the scan limits: a scan from 200 to 400 reports 200.
            get { return SpectrumSignalEndScan - SpectrumSignalStartScan; }
        }
        [ConfigParameterAttribute(Alias = "SpectrumSignalStartScan")]
        public ushort SpectrumSignalStartScan
        {
            get { return (ushort)_scanPacket.WaveLengthStart; }
        }
        [ConfigParameterAttribute(Alias = "SpectrumSignalEndScan")]
        public ushort SpectrumSignalEndScan
        {
            get { return (ushort)_scanPacket.WaveLengthEnd; }
        }

        /// <summary>
        /// Sends a fresh StartDiagnosticPacket and waits up to 500 ms for a packet with the same
        /// id.
        /// </summary>
        public void Diagnostic()
        {
            SendPacketWithConfirm(new StartDiagnosticPacket(), new StartDiagnosticPacket().Id);
        }
    }

    /// <summary>
    /// Device identity packet with id 0x01; the device sends it on connect.
    /// </summary>
    internal class InfoPacket : NotifyPropertyChanged, IPacket, IBinarySerializable
    {
        [IgnoreParameter]
        byte IPacket.Id
        {
            get { return Id; }
        }

        /// <summary>
        /// Private constant behind the explicit IPacket.Id; it is not a public member.
        /// </summary>
        private const byte Id = 0x01;
        /// <summary>
        /// The order of calls sets the payload layout: the DeviceId byte, then the Serial as
        /// UInt16.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => DeviceId, d => DeviceId = d);
            wrapper.AsUInt16(() => Serial, d => Serial = d);
        }
        private byte _deviceId = 0x71;
        [MeasuredParameter]
        public byte DeviceId
        {
            get { return _deviceId; }
            set { SetProperty(ref _deviceId, value, "DeviceId"); }
        }
        private ushort _serial;
        [MeasuredParameter]
        public ushort Serial
        {
            get { return _serial; }
            set { SetProperty(ref _serial, value, "Serial"); }
        }
    }

    /// <summary>
    /// Configuration packet with id 2, sent with confirmation by RunConfig, RunMethod and both
    /// program callbacks.
    /// </summary>
    internal class ConfigPacket : NotifyPropertyChanged, IPacket, IBinarySerializable
    {
        [IgnoreParameter]
        byte IPacket.Id
        {
            get { return 2; }
        }

        public const string FrequencyPropertyName = "Frequency";
        private byte _frequency;
        [ConfigParameter(Alias = FrequencyPropertyName)]
        public byte Frequency
        {
            get { return _frequency; }
            set
            {
                SetProperty(ref _frequency, value, FrequencyPropertyName);
            }
        }

        public const string AutoZeroWaveIPropertyName = "AutoZeroWaveI";
        private byte _autoZeroWaveI;
        [ConfigParameter]
        public byte AutoZeroWaveI
        {
            get { return _autoZeroWaveI; }
            set
            {
                SetProperty(ref _autoZeroWaveI, value, AutoZeroWaveIPropertyName);
            }
        }

        public const string AutoZeroWaveIIPropertyName = "AutoZeroWaveII";
        private byte _autoZeroWaveIi;
        [ConfigParameter]
        public byte AutoZeroWaveII
        {
            get { return _autoZeroWaveIi; }
            set
            {
                SetProperty(ref _autoZeroWaveIi, value, AutoZeroWaveIIPropertyName);
            }
        }

        public const string WaveModePropertyName = "WaveMode";
        private byte _waveMode;
        [ConfigParameter]
        public byte WaveMode
        {
            get { return _waveMode; }
            set
            {
                SetProperty(ref _waveMode, value, WaveModePropertyName);
            }
        }

        public const string WaveLengthIPropertyName = "WaveLengthI";
        private ushort _waveLengthI;
        [ConfigParameter]
        public ushort WaveLengthI
        {
            get { return _waveLengthI; }
            set
            {
                SetProperty(ref _waveLengthI, value, WaveLengthIPropertyName);
            }
        }

        public const string WaveLengthIIPropertyName = "WaveLengthII";
        private ushort _waveLengthIi;
        [ConfigParameter]
        public ushort WaveLengthII
        {
            get { return _waveLengthIi; }
            set
            {
                SetProperty(ref _waveLengthIi, value, WaveLengthIIPropertyName);
            }
        }

        /// <summary>
        /// Payload order: four bytes (Frequency, AutoZeroWaveI, AutoZeroWaveII, WaveMode), then the
        /// two wavelengths as UInt16 values.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => Frequency, b => Frequency = b);
            wrapper.AsByte(() => AutoZeroWaveI, b => AutoZeroWaveI = b);
            wrapper.AsByte(() => AutoZeroWaveII, b => AutoZeroWaveII = b);
            wrapper.AsByte(() => WaveMode, b => WaveMode = b);
            wrapper.AsUInt16(() => WaveLengthI, i => WaveLengthI = i);
            wrapper.AsUInt16(() => WaveLengthII, i => WaveLengthII = i);
        }
    }

    /// <summary>
    /// Periodic measurement packet with id 4; its State feeds IsReady and its ErrorCode feeds the
    /// warning and leak properties.
    /// </summary>
    internal class SignalPacket : NotifyPropertyChanged, IPacket, IBinarySerializable
    {
        [IgnoreParameter]
        public byte Id
        {
            get { return 4; }
        }

        public const string AbsPropertyName = "Abs";
        private float _abs;
        [MeasuredParameter]
        public float Abs
        {
            get { return _abs; }
            set
            {
                SetProperty(ref _abs, value, AbsPropertyName);
            }
        }

        public const string SamPropertyName = "Sam";
        private uint _sam;
        [MeasuredParameter]
        public uint Sam
        {
            get { return _sam; }
            set
            {
                SetProperty(ref _sam, value, SamPropertyName);
            }
        }

        public const string RefPropertyName = "Ref";
        private uint _ref;
        [MeasuredParameter]
        public uint Ref
        {
            get { return _ref; }
            set
            {
                SetProperty(ref _ref, value, RefPropertyName);
            }
        }

        public const string WaveLengthPropertyName = "WaveLength";
        private ushort _waveLength;
        [MeasuredParameter]
        public ushort WaveLength
        {
            get { return _waveLength; }
            set
            {
                SetProperty(ref _waveLength, value, WaveLengthPropertyName);
            }
        }

        public const string StatePropertyName = "State";
        private byte _state;
        [MeasuredParameter]
        public byte State
        {
            get { return _state; }
            set
            {
                SetProperty(ref _state, value, StatePropertyName);
            }
        }

        public const string ErrorCodePropertyName = "ErrorCode";
        private byte _errorCode;
        [MeasuredParameter]
        public byte ErrorCode
        {
            get { return _errorCode; }
            set
            {
                SetProperty(ref _errorCode, value, ErrorCodePropertyName);
            }
        }

        /// <summary>
        /// Payload order: Abs as Single, Sam and Ref as UInt32, WaveLength as UInt16, then the
        /// State and ErrorCode bytes.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsSingle(() => Abs, f => Abs = f);
            wrapper.AsUInt32(() => Sam, u => Sam = u);
            wrapper.AsUInt32(() => Ref, u => Ref = u);
            wrapper.AsUInt16(() => WaveLength, u => WaveLength = u);
            wrapper.AsByte(() => State, b => State = b);
            wrapper.AsByte(() => ErrorCode, b => ErrorCode = b);
        }
    }

    /// <summary>
    /// Lamp settings packet with id 5, sent with confirmation by RunConfig.
    /// </summary>
    internal class LampPacket : NotifyPropertyChanged, IPacket, IBinarySerializable
    {
        [IgnoreParameter]
        public byte Id
        {
            get { return 5; }
        }

        public const string EnableLampDPropertyName = "EnableLampD";
        private byte _enableLampD;
        [ConfigParameter]
        public byte EnableLampD
        {
            get { return _enableLampD; }
            set
            {
                SetProperty(ref _enableLampD, value, EnableLampDPropertyName);
            }
        }

        public const string EnableLampWPropertyName = "EnableLampW";
        private byte _enableLampW;
        [ConfigParameter]
        public byte EnableLampW
        {
            get { return _enableLampW; }
            set
            {
                SetProperty(ref _enableLampW, value, EnableLampWPropertyName);
            }
        }

        /// <summary>
        /// Payload is two bytes in order: EnableLampD, then EnableLampW.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => EnableLampD, b => EnableLampD = b);
            wrapper.AsByte(() => EnableLampW, b => EnableLampW = b);
        }
    }
}
