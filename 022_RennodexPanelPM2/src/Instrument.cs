/*
 * Talks to a PM2 chromatograph over a serial port or TCP, cuts the incoming bytes into
 * length-prefixed frames and reads each frame with a packet serializer built over the shared
 * packets and the packets the devices list. Devices are made in stages: the fixed ones in the
 * constructor, the instrument-type ones on the first identify packet, detectors on each amplifier
 * recognition packet, and each stage rebuilds the serializer so new device packets are recognised.
 * _sync guards the device list, the packet list, the detector indexes and the serializer swap,
 * while the receive buffer has its own lock. Outgoing traffic goes through RunConfig and
 * SetModeXml: the devices fill the shared packets first, then SendPacket serializes those not
 * marked ignored and writes them in one block.
 */
using System.IO;
using System.Net;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.PM2.Model;

namespace Rennodex.Panel.PM2
{
    /// <summary>
    /// PM2 chromatograph over RS232 or TCP. Each packet travels as a frame: a length byte (the packet
    /// id and the body), the packet id, the body. Received frames are read into the registered packets;
    /// the device models listen to their packets and list their properties as the instrument's
    /// parameters. The devices that depend on the instrument type (thermostats and those built on
    /// them) are made once the identify packet has told the type; detectors once the amplifier
    /// recognition packet has listed them.
    /// </summary>
    public class Instrument : NotifyPropertyChanged, IInstrument
    {
        /// <summary>
        /// Two start channels are made in the constructor; Stage and IsOnAnalysis index them by
        /// channel number minus one.
        /// </summary>
        private const int StartChannelsCount = 2;
        private const int ValvesCount = 4;
        /// <summary>
        /// Gases are spread over the columns by (i - 1) % ColumnsCount, so gases 1, 3, 5 use column
        /// 1 and gases 2, 4, 6 use column 2.
        /// </summary>
        private const int GasesCount = 6;
        private const int ColumnsCount = 2;

        /// <summary>
        /// Held while the device list, the packet list, the detector indexes or the typed-devices
        /// flag change, and while the serializer is replaced or taken for an incoming frame.
        /// </summary>
        private readonly object _sync = new object();
        /// <summary>
        /// Bytes received but not yet forming a whole frame; it has its own lock and is cleared on
        /// each connect so the next frame starts on a length byte.
        /// </summary>
        private readonly List<byte> _received = new List<byte>();
        private readonly List<object> _devices = new List<object>();
        /// <summary>
        /// Each registered packet appears once; BuildSerializer fills it again from scratch.
        /// </summary>
        private readonly List<IPacket<byte>> _packets = new List<IPacket<byte>>();
        /// <summary>
        /// Amplifier indexes that already have a detector device, so a repeated recognition packet
        /// adds no second detector for the same index.
        /// </summary>
        private readonly HashSet<byte> _detectorIndexes = new HashSet<byte>();
        private readonly RefParamInfos _refParamInfos;
        private readonly ParamInfoEngine _paramInfoEngine;
        private PacketSerializer<byte> _serializer;
        private Client _client;
        private bool _isConnected;
        private bool _isAllParamsLoaded;
        /// <summary>
        /// Set by the first identify packet only; later identify packets update the transmitter
        /// flag but make no devices.
        /// </summary>
        private bool _typedDevicesCreated;

        #region Packets

        /// <summary>
        /// One instance of each packet is passed to every device that uses it, and the same objects
        /// are registered in the serializer and handed to SendPacket.
        /// </summary>
        private readonly ConfigPacket _configPacket = new ConfigPacket();
        private readonly BlockingPacket _blockingPacket = new BlockingPacket();
        private readonly IgnitionPacket _ignitionPacket = new IgnitionPacket();
        private readonly ProtectionPacket _protectionPacket = new ProtectionPacket();
        private readonly ErrorPacket _errorPacket = new ErrorPacket();
        private readonly StatePacket _statePacket = new StatePacket();
        private readonly MsdPacket _msdPacket = new MsdPacket();
        private readonly VoltageDiagnosticsPacket _voltageDiagnosticsPacket = new VoltageDiagnosticsPacket();
        private readonly MethodPacket _methodPacket = new MethodPacket();
        private readonly AfterBlowingPacket _afterBlowingPacket = new AfterBlowingPacket();
        private readonly CoolingPacket _coolingPacket = new CoolingPacket();
        private readonly PowerLimitingPacket _powerLimitingPacket = new PowerLimitingPacket();
        private readonly HeatersPacket _heatersPacket = new HeatersPacket();
        private readonly IrgdCorrectionPacket _irgdCorrectionPacket = new IrgdCorrectionPacket();
        private readonly VersionsPacket _versionsPacket = new VersionsPacket();
        private readonly VersionsPacket1 _versionsPacket1 = new VersionsPacket1();
        private readonly IdentifyPacket _identifyPacket = new IdentifyPacket();
        private readonly DetectorsPacket _detectorsPacket = new DetectorsPacket();
        private readonly AdditionalDetectorsPacket _additionalDetectorsPacket = new AdditionalDetectorsPacket();
        private readonly AmplifierRecognitionPacket _amplifierRecognitionPacket = new AmplifierRecognitionPacket();
        private readonly AmpSpecialInformationPacket _ampSpecialInformationPacket = new AmpSpecialInformationPacket();
        private readonly ValvePacket _valvePacket = new ValvePacket();
        private readonly CommandPacket _commandPacket = new CommandPacket();
        private readonly IsAlivePacket _isAlivePacket = new IsAlivePacket();
        private readonly ChromatographIsAlivePacket _chromatographIsAlivePacket = new ChromatographIsAlivePacket();

        #endregion Packets

        private readonly TemperatureModule _temperatureModule;
        internal readonly Versions _versions;

        public Instrument()
        {
            Params = new Params();
            ParamInfos = new ParamInfos();
            Settings = new InstrumentSettings();
            _refParamInfos = new RefParamInfos(ParamInfos);
            _paramInfoEngine = new ParamInfoEngine(this);

            // Shared by the chromatograph, the pressure sensor and the gases; it is not in the
            // device list, so Dispose frees it separately.
            _temperatureModule = new TemperatureModule(_versionsPacket, _configPacket);
            // Serial number, model and version have private setters, so the version device reports
            // them back through these callbacks; its DeviceType is read when the identify packet
            // arrives.
            _versions = new Versions(this, _versionsPacket1, s => SerialNumber = s, m => Model = m, c => Version = c, _identifyPacket);
            AddDevice(_versions);
            AddDevice(new Chromatograph(this, _configPacket, _blockingPacket, _ignitionPacket, _protectionPacket, _errorPacket,
                _statePacket, _msdPacket, _voltageDiagnosticsPacket, _temperatureModule));
            AddDevice(new GasModule(this, _versionsPacket));
            AddDevice(new PressureSensor(this, _temperatureModule));
            for (var i = 1; i <= StartChannelsCount; i++)
                AddDevice(new StartChannel(i, this, _methodPacket, _statePacket, _afterBlowingPacket));

            // Subscribed here and removed in Dispose.
            _identifyPacket.Updated += IdentifyPacketUpdated;
            _amplifierRecognitionPacket.Updated += AmplifierRecognitionPacketUpdated;
            // This first serializer knows the shared packets and the packets of the constructor's
            // devices only.
            BuildSerializer();
        }

        #region Devices

        /// <summary>
        /// One stage per start channel, in the order the channels were added.
        /// </summary>
        internal InstrumentStage[] Stage => _devices.OfType<StartChannel>().Select(c => c.Stage).ToArray();

        private void AddDevice(object device)
        {
            lock (_sync)
            {
                _devices.Add(device);
            }
        }

        /// <summary>
        /// The shared packets and those each device lists, once each, in the serializer.
        /// </summary>
        private void BuildSerializer()
        {
            lock (_sync)
            {
                // Rebuilt from scratch, so devices added since the last build are taken in.
                _packets.Clear();
                IEnumerable<IPacket<byte>> shared = new IPacket<byte>[]
                {
                    _configPacket, _blockingPacket, _ignitionPacket, _protectionPacket, _errorPacket, _statePacket, _msdPacket,
                    _voltageDiagnosticsPacket, _methodPacket, _afterBlowingPacket, _coolingPacket, _powerLimitingPacket,
                    _heatersPacket, _irgdCorrectionPacket, _versionsPacket, _versionsPacket1, _identifyPacket, _detectorsPacket,
                    _additionalDetectorsPacket, _amplifierRecognitionPacket, _ampSpecialInformationPacket, _valvePacket,
                    _commandPacket, _isAlivePacket, _chromatographIsAlivePacket
                };
                // Shared packets come first; a device whose Packets is null adds nothing.
                foreach (var packet in shared.Concat(_devices.OfType<IDevice<byte>>().SelectMany(d => d.Packets ?? Enumerable.Empty<IPacket<byte>>())))
                {
                    // A packet both shared and listed by a device, or listed by several devices,
                    // is registered once.
                    if (!_packets.Contains(packet))
                        _packets.Add(packet);
                }
                // A fresh serializer replaces the old one; ReadFrame takes it under the same lock,
                // so a frame never sees a half-built list.
                _serializer = new PacketSerializer<byte>(() => new Pm2HeaderPacket(), _packets.ToArray());
            }
        }

        private void IdentifyPacketUpdated(object sender, EventArgs e)
        {
            // Read on every identify packet, so the transmitter flag follows the latest one even
            // after the devices exist.
            var deviceType = _versions.DeviceType;
            _statePacket.IsTransmitter = deviceType == Pm2DeviceType.ModK7000Transmitter;
            lock (_sync)
            {
                // The check and the set happen under one lock, so two identify packets cannot both
                // make the devices.
                if (_typedDevicesCreated)
                    return;
                _typedDevicesCreated = true;
            }

            // Five thermostats in the order To, Ti1, Td1, Ti2, Td2, each told the device type.
            var thermostats = new[] { Temperatures.To, Temperatures.Ti1, Temperatures.Td1, Temperatures.Ti2, Temperatures.Td2 }
                .Select(t => new Thermostat(t, this, _methodPacket, _statePacket, _afterBlowingPacket, _blockingPacket, _coolingPacket,
                    _powerLimitingPacket, _heatersPacket, deviceType))
                .ToArray();
            foreach (var thermostat in thermostats)
                AddDevice(thermostat);
            // One heater per thermostat, numbered 1 to 5.
            for (var i = 1; i <= thermostats.Length; i++)
                AddDevice(new Heater(this, i, _heatersPacket));

            // First throws InvalidOperationException when no thermostat reports the oven type.
            var oven = thermostats.First(t => t.ThermostatType == Thermostats.Oven);
            // Columns 1 and 2 share the settings and the oven thermostat.
            var columns = Enumerable.Range(1, ColumnsCount).Select(i => new Column(i, this, _configPacket, Settings, oven)).ToArray();
            foreach (var column in columns)
                AddDevice(column);
            for (byte i = 1; i <= GasesCount; i++)
                AddDevice(new Gas(i, this, _statePacket, _methodPacket, _afterBlowingPacket, _coolingPacket, _ignitionPacket,
                    columns[(i - 1) % columns.Length], _temperatureModule, _irgdCorrectionPacket));
            for (var i = 1; i <= ValvesCount; i++)
                AddDevice(new Valve(i, this, _statePacket, _configPacket, _valvePacket));

            // The serializer is rebuilt to take in the new devices' packets before
            // AllParametersLoaded fires, which happens on the first identify packet only.
            BuildSerializer();
            AllParamsLoaded();
        }

        private void AmplifierRecognitionPacketUpdated(object sender, EventArgs e)
        {
            // Entries of type None are skipped.
            foreach (var detector in _amplifierRecognitionPacket.Detectorrs.Where(d => d.Type != AmplifierDetectors.None))
            {
                lock (_sync)
                {
                    // Add returns false for an index already seen; the lock is let go before
                    // AddDevice takes it again.
                    if (!_detectorIndexes.Add(detector.Index))
                        continue;
                }
                AddDevice(new Model.Detector(detector, this, _configPacket, _detectorsPacket, _ignitionPacket, _additionalDetectorsPacket,
                    Settings, _methodPacket, _statePacket, _versionsPacket1, _ampSpecialInformationPacket));
            }
            // Rebuilt on every recognition packet, even when no detector was added.
            BuildSerializer();
        }

        private void AllParamsLoaded()
        {
            // The flag is set before the event, so handlers see IsAllParamsLoaded true.
            IsAllParamsLoaded = true;
            AllParametersLoaded?.Invoke(this);
        }

        #endregion Devices

        #region Communication

        public void Connect(string connection)
        {
            var parameters = ConnectionParameters.Deserialize(connection);
            Client client;
            if (parameters.ConnectionType == ConnectionType.Com)
            {
                // The port name is the explicit name or "COM" plus the number, e.g. ComPort 3 with
                // no name gives "COM3"; a baud rate of zero or less falls back to 9600.
                client = new ClientCom
                {
                    Port = string.IsNullOrEmpty(parameters.ComPortName) ? "COM" + parameters.ComPort : parameters.ComPortName,
                    BaudRate = parameters.SerialPortBaudRate > 0 ? parameters.SerialPortBaudRate : 9600,
                    Cts = parameters.Cts
                };
            }
            else
            {
                // Address is turned into an IPAddress, so it must be a valid IPv4 or IPv6 byte
                // array.
                client = new ClientTcp(null)
                {
                    Ip = new IPAddress(parameters.Address),
                    Port = parameters.Port
                };
            }
            Connect(client);
        }

        public void Connect(Client connection)
        {
            // The previous client is detached and closed first, so only one client feeds this
            // instrument.
            Disconnect();
            _client = connection;
            _client.Connected += ClientConnected;
            _client.Disconnected += ClientDisconnected;
            _client.ConnectionFailed += ClientConnectionFailed;
            _client.DataReceived1 += ClientDataReceived;
            // Opened after the handlers are attached, so the Connected event is not missed.
            _client.Open();
        }

        public void Disconnect()
        {
            // The field is cleared before the client is closed, so SendPacket then finds no client
            // and sends nothing.
            var client = _client;
            if (client == null)
                return;
            _client = null;
            client.Connected -= ClientConnected;
            client.Disconnected -= ClientDisconnected;
            client.ConnectionFailed -= ClientConnectionFailed;
            client.DataReceived1 -= ClientDataReceived;
            client.Close();
            IsConnected = false;
        }

        private void ClientConnected(object sender, EventArgs e)
        {
            lock (_received)
            {
                _received.Clear();
            }
            IsConnected = true;
        }

        private void ClientDisconnected(object sender, EventArgs e)
        {
            // A link lost while any channel is in analysis raises OnDataCorrupted before the
            // connected state drops.
            if (Stage.Any(s => s == InstrumentStage.InAnalysis))
                OnDataCorrupted?.Invoke(this);
            IsConnected = false;
        }

        private void ClientConnectionFailed(object sender, EventArgs e)
        {
            OnConnectionFailed?.Invoke(this);
        }

        private void ClientDataReceived(ArraySegment<byte> data)
        {
            // Raw bytes go to the diagnostic log before any parsing.
            DiagDataRx?.Invoke(this, data);
            var frames = new List<byte[]>();
            lock (_received)
            {
                // Bytes are appended, then whole frames are cut off the front: with 03 05 AA BB 02
                // buffered, the frame 03 05 AA BB is taken and 02 waits for two more bytes.
                _received.AddRange(data);
                // A frame is the length byte and as many bytes as it tells.
                while (_received.Count > 0 && _received.Count >= _received[0] + 1)
                {
                    var frame = _received.GetRange(0, _received[0] + 1).ToArray();
                    _received.RemoveRange(0, frame.Length);
                    // A frame shorter than the header is dropped, but its bytes are still consumed
                    // so the next length byte lines up.
                    if (frame.Length >= Pm2HeaderPacket.Size)
                        frames.Add(frame);
                }
            }

            // Frames are read outside the lock, so new data can be buffered meanwhile; a failing
            // frame is logged in hex and the rest are still read.
            foreach (var frame in frames)
            {
                try
                {
                    ReadFrame(frame);
                }
                catch (Exception ex)
                {
                    EventsLogger.Error(this, ex, "PM2 frame {0}", BitConverter.ToString(frame));
                }
            }
        }

        /// <summary>
        /// Reads one frame into its registered packet; a variable-length packet is told the frame's
        /// length first.
        /// </summary>
        internal IPacket<byte> ReadFrame(byte[] frame)
        {
            // The frame must hold at least the length byte and the packet id.
            PacketSerializer<byte> serializer;
            lock (_sync)
            {
                serializer = _serializer;
                // Variable-length packets with this id learn the length byte (id plus body) before
                // the body is read.
                foreach (var packet in _packets.Where(p => p.Id == frame[1]).OfType<IVariableLengthPacket>())
                    packet.Length = frame[0];
            }
            // The whole frame, length byte included, is handed to the serializer captured under
            // the lock.
            return serializer.Deserialize(new MemoryStream(frame, false));
        }

        internal void SendPacket(params IPacket<byte>[] packets)
        {
            var client = _client;
            if (client == null)
                return;
            // Packets whose Ignore flag is set are left out; all the rest go in one write.
            var toSend = packets.Where(p => !(p is IIgnorablePacket<byte> ignorable && ignorable.Ignore)).ToArray();
            using (var stream = new MemoryStream())
            {
                _serializer.Serialize(stream, toSend);
                var data = new ArraySegment<byte>(stream.ToArray());
                // The serialized block goes to the diagnostic log, then to the client as it is.
                DiagDataTx?.Invoke(this, data);
                client.Write(data);
            }
        }

        public bool IsConnected
        {
            get => _isConnected;
            private set
            {
                // ConnectedStateChanged fires only when SetProperty reports a change, so repeated
                // connects or disconnects raise it once.
                if (SetProperty(ref _isConnected, value))
                    ConnectedStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion Communication

        #region IInstrument

        /// <summary>
        /// The devices that keep settings (columns, gases, detectors) are made after this call, with
        /// these settings.
        /// </summary>
        public void Initialize(InstrumentSettings settings)
        {
            // A null argument gives default settings.
            Settings = settings ?? new InstrumentSettings();
        }

        public string PluginId => Plugin.Id;

        public InstrumentNamespace NameSpace => InstrumentNamespace.PM2;

        public Params Params { get; }

        public ParamInfos ParamInfos { get; }

        public void RefreshParamInfos()
        {
            // The list is copied first; each parameter's info is worked out again with no factory.
            foreach (var param in Params.ToArray())
                param.Info = _paramInfoEngine.GetInfo(param, Params, ParamInfos, _refParamInfos, null);
        }

        /// <summary>
        /// Every device puts its settings into the config packets, which are then sent.
        /// </summary>
        public void RunConfig()
        {
            object[] devices;
            lock (_sync)
            {
                // The devices are copied under the lock and worked on outside it, so devices added
                // meanwhile do not upset the loop.
                devices = _devices.ToArray();
            }
            foreach (var device in devices.OfType<IConfigDevice>())
                device.TransferConfig();
            // These config packets go in this order in one write, after every config device has
            // filled them.
            SendPacket(_configPacket, _blockingPacket, _ignitionPacket, _powerLimitingPacket, _coolingPacket, _heatersPacket);
        }

        public bool IsAllParamsLoaded
        {
            get => _isAllParamsLoaded;
            private set => SetProperty(ref _isAllParamsLoaded, value);
        }

        public string GetModeText => null;

        public event EventHandler ConnectedStateChanged;

        public event Action<IInstrument> AllParametersLoaded;

        public string GetModeXml(ModeType modeType)
        {
            return null;
        }

        /// <summary>
        /// Every device puts the method into its packets; the shared method packets and those the
        /// devices return are sent.
        /// </summary>
        public void SetModeXml(ModeType modeType, string xml)
        {
            object[] devices;
            lock (_sync)
            {
                devices = _devices.ToArray();
            }
            // The shared method packets are always sent; Distinct drops a copy a device also
            // returns.
            var packets = new List<IPacket<byte>> { _methodPacket, _afterBlowingPacket, _valvePacket };
            foreach (var device in devices.OfType<IModeDevice<byte>>())
                packets.AddRange(device.TransferMode() ?? Enumerable.Empty<IPacket<byte>>());
            SendPacket(packets.Distinct().ToArray());
        }

        public IInstrumentUnits Units => null;

        public Params LoadModeParams(string xml)
        {
            return new Params();
        }

        public T AddParam<T>(string deviceId, int number, string paramId, Func<string, int, string, ParamInfo, T> factory) where T : Param
        {
            // Lookup and insertion happen under one lock, so each device, number and id gets one
            // parameter; an existing parameter of another type makes the cast throw.
            lock (Params)
            {
                var p = Params[deviceId, number, paramId];
                if (p == null)
                {
                    // The parameter is made with a bare info for the instrument category, which
                    // the engine then replaces.
                    p = factory(deviceId, number, paramId, new ParamInfo(deviceId, paramId, new DeviceInfo(deviceId, DeviceCategory.Instrument, string.Empty)));
                    p.Info = _paramInfoEngine.GetInfo(p, Params, ParamInfos, _refParamInfos, factory);
                    Params[deviceId, number, paramId] = p;
                }
                return (T)p;
            }
        }

        /// <summary>
        /// Lists again a parameter that was taken off the list.
        /// </summary>
        internal void AddParam(Param param)
        {
            lock (Params)
            {
                // Stored under its own id, replacing any parameter with the same id.
                Params[param.Id] = param;
            }
        }

        public void RemoveParam(Param param)
        {
            lock (Params)
            {
                Params.Remove(param);
            }
        }

        public object Tag { get; set; }

        public string Version { get; private set; }

        public void ResendData()
        {
            // Only the configuration is sent again, not the method.
            RunConfig();
        }

        public InstrumentSettings Settings { get; private set; }

        public bool IsOnAnalysis(int channel)
        {
            var stages = Stage;
            // Channels count from 1; any number outside the start channels, e.g. 0 or 3, gives
            // false.
            return channel >= 1 && channel <= stages.Length && stages[channel - 1] == InstrumentStage.InAnalysis;
        }

        public string Model { get; private set; }

        public string SerialNumber { get; private set; }

        public IEnumerable<UnitVersion> GetVersions()
        {
            return Enumerable.Empty<UnitVersion>();
        }

        public event Action<IInstrument> OnShutDown;

        public event Action<IInstrument> OnConnectionFailed;

        public event Action<IInstrument> OnDataCorrupted;

        public string CheckMode(ModeType modeType, string xml, int startChannel)
        {
            return null;
        }

        public event Action<IDiagnosticLogSupport, ArraySegment<byte>> DiagDataRx;

        public event Action<IDiagnosticLogSupport, ArraySegment<byte>> DiagDataTx;

        public event Action<IDiagnosticLogSupport, string> DiagDataTextRx;

        public event Action<IDiagnosticLogSupport, string> DiagDataTextTx;

        public void Dispose()
        {
            // The client is closed first, so no frames reach devices being disposed; device
            // disposal runs outside the lock on a copy.
            Disconnect();
            _identifyPacket.Updated -= IdentifyPacketUpdated;
            _amplifierRecognitionPacket.Updated -= AmplifierRecognitionPacketUpdated;
            object[] devices;
            lock (_sync)
            {
                devices = _devices.ToArray();
                _devices.Clear();
            }
            foreach (var device in devices.OfType<IDisposable>())
                device.Dispose();
            _temperatureModule.Dispose();
        }

        #endregion IInstrument
    }
}
