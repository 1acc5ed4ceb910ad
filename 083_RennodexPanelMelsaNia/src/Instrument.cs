/*
 * Drives the chromatograph over a client connection. Outgoing packets are serialized, framed by
 * the encoder and written to the client. Incoming bytes go to the encoder, and each complete frame
 * it hands back is CRC-checked and deserialized into the packets registered with the serializer.
 * Identity replies fill Model, Version and SerialNumber. The first information reply builds the
 * device models once, registers their packets, marks the parameters loaded and then asks for
 * status. The device list is guarded by _sync and Params by a lock on itself; config, method,
 * start and stop walk a snapshot of the devices and send each device's packets in turn.
 */
using System.IO;
using System.Net;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.MelsaNia.Communication;
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

namespace Rennodex.Panel.MelsaNia
{
    /// <summary>
    /// MelsaNia chromatograph over TCP. Each packet travels as a frame (ProtocolEncoder) holding its
    /// M/P/C bytes and body (PacketSerializer). On connection the instrument asks for the identity and
    /// the instrument information; the information tells which detectors, inlets and autosamplers are
    /// fitted, and the device models are made from it. The models listen to their packets and list
    /// their properties as the instrument's parameters.
    /// </summary>
    public class Instrument : NotifyPropertyChanged, IInstrument, ISingleStartInstrument
    {
        /// <summary>
        /// One Column device is made for each number 1..3, whatever the information packet says.
        /// </summary>
        private const int ColumnsCount = 3;
        /// <summary>
        /// One AuxHeater is made for each number 1..2, with no check against the information
        /// packet.
        /// </summary>
        private const int AuxHeatersCount = 2;
        /// <summary>
        /// Loaded into ParamInfos by the constructor.
        /// </summary>
        private const string ParamInfosFileName = "MelsaNia_ParamInfos_Rus.xml";

        /// <summary>
        /// Index 0, 1 and 2 match the front, back and aux entries of the detectors array in
        /// InformationPacketUpdated, and each detector gets the code at its own index.
        /// </summary>
        private static readonly byte[] DetectorCodes = { 0x60, 0x61, 0x62 };

        /// <summary>
        /// Guards _devices and _devicesCreated, which are used both by packet handlers and by the
        /// public methods.
        /// </summary>
        private readonly object _sync = new object();
        /// <summary>
        /// Filled only by AddDevice and read through the Devices snapshot, so callers iterate a
        /// copy outside the lock.
        /// </summary>
        private readonly List<INamedDevice> _devices = new List<INamedDevice>();
        private readonly PacketSerializer _serializer;
        private readonly ProtocolEncoder _encoder = new ProtocolEncoder();
        private readonly RefParamInfos _refParamInfos;
        private readonly ParamInfoEngine _paramInfoEngine;
        /// <summary>
        /// These three packets are registered from the start, so identity, information and sequence
        /// status replies can be read before any device exists.
        /// </summary>
        private readonly GcIdentityInformationPacket _identityPacket = new GcIdentityInformationPacket();
        private readonly InstrumentInformationPacket _informationPacket = new InstrumentInformationPacket();
        /// <summary>
        /// Also handed to every Autosampler that is made.
        /// </summary>
        private readonly AsSequenceStatusNotificationPacket _sequenceStatusPacket = new AsSequenceStatusNotificationPacket();
        /// <summary>
        /// Replaced by Attach and set to null by Disconnect; users copy it to a local first, so a
        /// Disconnect in between cannot null it mid-call.
        /// </summary>
        private Client _client;
        private bool _isConnected;
        private bool _isAllParamsLoaded;
        /// <summary>
        /// Set once, under _sync, and never reset, not even by Disconnect or a new Attach, so a
        /// reconnect does not rebuild the devices.
        /// </summary>
        private bool _devicesCreated;
        private InstrumentStage _instrumentStage;

        public Instrument()
        {
            Params = new Params();
            ParamInfos = new ParamInfos();
            Settings = new InstrumentSettings();
            // ParamInfos is filled from the file before RefParamInfos and the engine are built
            // over it.
            ParamInfoEngine.LoadParamInfos(ParamInfos, ParamInfosFileName);
            _refParamInfos = new RefParamInfos(ParamInfos);
            _paramInfoEngine = new ParamInfoEngine(this);

            // This is only the starting set; AddDevice appends each device's packets later.
            _serializer = new PacketSerializer(new IPacket[] { _identityPacket, _informationPacket, _sequenceStatusPacket });
            // The encoder calls back with each complete frame; the callback is set before any
            // connection can feed it bytes.
            _encoder.PacketReaded = PacketReaded;
            _identityPacket.Updated += IdentityPacketUpdated;
            _informationPacket.Updated += InformationPacketUpdated;
        }

        /// <summary>
        /// Set by the searcher: the instrument only reads the identity and makes no devices.
        /// </summary>
        internal bool IsSearching { get; set; }

        /// <summary>
        /// Raised once the serial number has been read.
        /// </summary>
        internal event Action<Instrument, Client> InformationReaded;

        #region Devices

        private void IdentityPacketUpdated(object sender, EventArgs e)
        {
            // Each reply carries one request code and only three codes are acted on; a
            // Manufacturer reply changes nothing. Values lose trailing NULs and spaces, so
            // "GC-1\0\0 " becomes "GC-1".
            switch (_identityPacket.RequestCode)
            {
                case GcIdentityRequestCode.GCType:
                    Model = _identityPacket.GCInformation?.TrimEnd('\0', ' ');
                    break;
                case GcIdentityRequestCode.FirmwareVersion:
                    Version = _identityPacket.FirmwareVersion?.TrimEnd('\0', ' ');
                    break;
                case GcIdentityRequestCode.GCSerialNumber:
                    SerialNumber = _identityPacket.GCSerrial?.TrimEnd('\0', ' ');
                    // Fires once SerialNumber is set; Model and Version hold whatever earlier
                    // replies gave, or null if none came.
                    InformationReaded?.Invoke(this, _client);
                    break;
            }
        }

        /// <summary>
        /// The devices are made once, from the first instrument information read.
        /// </summary>
        private void InformationPacketUpdated(object sender, EventArgs e)
        {
            // The check and the set share one lock so two information replies cannot both build
            // devices; the building itself runs outside the lock.
            lock (_sync)
            {
                // While searching, nothing is built and the flag stays false, so a later
                // information reply with IsSearching off still builds the devices.
                if (_devicesCreated || IsSearching)
                    return;
                _devicesCreated = true;
            }

            AddDevice(new Chromatograph(this, _informationPacket));
            AddDevice(new Oven(this, Settings));
            // Inlets are numbered by slot, and a slot whose column is None is skipped without
            // renumbering the rest: with only Inlet2Column None, inlets 1 and 3 are made.
            var inletColumns = new[] { _informationPacket.Inlet1Column, _informationPacket.Inlet2Column, _informationPacket.Inlet3Column };
            for (var i = 1; i <= inletColumns.Length; i++)
            {
                if (inletColumns[i - 1] != ColumnType.None)
                    AddDevice(new Inlet(this, i, _informationPacket, Settings));
            }
            for (var i = 1; i <= ColumnsCount; i++)
                AddDevice(new Column(i, this));
            for (var i = 1; i <= AuxHeatersCount; i++)
                AddDevice(new AuxHeater(this, i, Settings));

            var detectors = new[] { _informationPacket.FrontDetector, _informationPacket.BackDetector, _informationPacket.AuxDetector };
            // Detectors are numbered i + 1 by slot. A None slot is skipped but keeps its number,
            // so front and aux alone give detectors 1 and 3.
            for (var i = 0; i < detectors.Length; i++)
            {
                if (detectors[i] != DetectorType.None)
                    AddDevice(new Model.Detector(detectors[i], i + 1, this, DetectorCodes[i], _informationPacket, Settings));
            }

            var samplers = new[] { _informationPacket.Autosampler1, _informationPacket.Autosampler2 };
            // The slot index is cast to AutoSamplerNumber, so slot 0 is Front and slot 1 is Back;
            // SampleTray150 is never made here.
            for (var i = 0; i < samplers.Length; i++)
            {
                if (samplers[i] != AutosamplerType.None)
                    AddDevice(new Autosampler(this, (AutoSamplerNumber)i, samplers[i], _sequenceStatusPacket));
            }

            // Every device's packets are already registered by AddDevice, so the status replies
            // asked for last can be read by them.
            InstrumentStage = InstrumentStage.Ready;
            IsAllParamsLoaded = true;
            AllParametersLoaded?.Invoke(this);
            RequestStatus();
        }

        private void AddDevice(INamedDevice device)
        {
            lock (_sync)
            {
                _devices.Add(device);
            }
            // Registered outside the lock. This includes the device's own packets and those of
            // each non-null part, and a null packet collection counts as empty.
            _serializer.AddPackets(PacketsOf(device).ToArray());
        }

        private INamedDevice[] Devices
        {
            get
            {
                lock (_sync)
                {
                    return _devices.ToArray();
                }
            }
        }

        private static IEnumerable<IPacket> PacketsOf(IDevice device)
        {
            // Null parts are dropped and null collections count as empty, so a device without
            // parts yields just its own packets.
            var parts = device.DeviceParts?.Where(p => p != null) ?? Enumerable.Empty<IDevicePart>();
            return (device.Packets ?? Enumerable.Empty<IPacket>()).Concat(parts.SelectMany(p => p.Packets ?? Enumerable.Empty<IPacket>()));
        }

        /// <summary>
        /// The packets a device and its parts return for the config or the method.
        /// </summary>
        private static IEnumerable<IPacket> Transfer(IDevice device, Func<object, IEnumerable<IPacket>> transfer)
        {
            var parts = device.DeviceParts?.Where(p => p != null) ?? Enumerable.Empty<IDevicePart>();
            // The device itself comes first, then each non-null part; a null result from transfer
            // adds nothing, for example from an object that is not an IConfigDevice.
            return new object[] { device }.Concat(parts).SelectMany(d => transfer(d) ?? Enumerable.Empty<IPacket>());
        }

        #endregion Devices

        #region Communication

        public void Connect(string connection)
        {
            // A port of 0 or below falls back to Searcher.DefaultPort.
            var parameters = ConnectionParameters.Deserialize(connection);
            Connect(new ClientTcp(null)
            {
                Ip = new IPAddress(parameters.Address),
                Port = parameters.Port > 0 ? parameters.Port : Searcher.DefaultPort
            });
        }

        public void Connect(Client connection)
        {
            // Handlers are attached before Open, so a Connected event raised by the open reaches
            // ClientConnected.
            Attach(connection);
            _client.Open();
        }

        /// <summary>
        /// Connects at once; false when the connection could not be made.
        /// </summary>
        internal bool ConnectSync(Client connection)
        {
            Attach(connection);
            return _client.OpenSync();
        }

        private void Attach(Client connection)
        {
            // Any previous client is unhooked and closed first, so its late events do not reach
            // this instrument; the encoder reset drops bytes of a half-read frame.
            Disconnect();
            _encoder.Reset();
            _client = connection;
            _client.Connected += ClientConnected;
            _client.Disconnected += ClientDisconnected;
            _client.ConnectionFailed += ClientConnectionFailed;
            _client.DataReceived1 += ClientDataReceived;
        }

        public void Disconnect()
        {
            // _client is cleared before Close, so SendPacket running at the same time sees null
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

        /// <summary>
        /// Asks for the identity (all of it) and the instrument information.
        /// </summary>
        private void ClientConnected(object sender, EventArgs e)
        {
            // Reset again so no bytes from before this connection are joined to the new stream.
            _encoder.Reset();
            IsConnected = true;
            // Fresh request packets are sent, so the registered _identityPacket keeps the
            // RequestCode of the last reply rather than the request's.
            SendPacket(new GcIdentityInformationPacket { RequestCode = GcIdentityRequestCode.RequestAllIdentityInformation },
                new InstrumentInformationRequestPacket());
        }

        /// <summary>
        /// Asks for the state of the devices made.
        /// </summary>
        private void RequestStatus()
        {
            SendPacket(new RequestDataFromGcPacket());
        }

        private void ClientDisconnected(object sender, EventArgs e)
        {
            // If any detector's M is true when the link drops, OnDataCorrupted is raised before
            // IsConnected becomes false.
            if (Devices.OfType<Model.Detector>().Any(d => d.M))
                OnDataCorrupted?.Invoke(this);
            IsConnected = false;
        }

        private void ClientConnectionFailed(object sender, EventArgs e)
        {
            OnConnectionFailed?.Invoke(this);
        }

        private void ClientDataReceived(ArraySegment<byte> data)
        {
            // Diagnostics get the raw bytes before any framing or CRC check.
            DiagDataRx?.Invoke(this, data);
            _encoder.AddBytes(data);
        }

        /// <summary>
        /// Reads one frame (payload and CRC) into its registered packet.
        /// </summary>
        private void PacketReaded(ArraySegment<byte> frame)
        {
            // The last two bytes of the frame are the CRC; a frame that fails the check is logged
            // as hex and dropped.
            if (!Crc.CheckCrc(frame))
            {
                EventsLogger.Info(this, "CRC ERROR {0}", BitConverter.ToString(frame.Array, frame.Offset, frame.Count));
                return;
            }

            try
            {
                // The stream covers the same array without the two CRC bytes and is read-only;
                // this MemoryStream constructor does not copy the bytes.
                using (var stream = new MemoryStream(frame.Array, frame.Offset, frame.Count - 2, false))
                {
                    _serializer.Deserialize(stream);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with the whole frame and not rethrown to the encoder.
                EventsLogger.Error(this, ex, "MelsaNia frame {0}", BitConverter.ToString(frame.Array, frame.Offset, frame.Count));
            }
        }

        public void SendPacket(params IPacket[] packets)
        {
            var client = _client;
            // With no client, nothing is sent and no error is raised.
            if (client == null)
                return;
            // Null entries are skipped. Each packet is framed and written on its own, in the order
            // given.
            foreach (var packet in packets.Where(p => p != null))
            {
                using (var stream = new MemoryStream())
                {
                    _serializer.Serialize(stream, packet);
                    // The serialized bytes are framed by the encoder, and the framed bytes are
                    // what diagnostics see and the client writes.
                    var data = _encoder.EncodePacket(new ArraySegment<byte>(stream.ToArray()));
                    DiagDataTx?.Invoke(this, data);
                    client.Write(data);
                }
            }
        }

        public bool IsConnected
        {
            get => _isConnected;
            private set
            {
                // SetProperty returns true only on a real change, so repeated false values raise
                // ConnectedStateChanged once.
                if (SetProperty(ref _isConnected, value))
                    ConnectedStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion Communication

        #region IInstrument

        /// <summary>
        /// The devices that keep settings (heaters) are made after this call, with these settings.
        /// </summary>
        public void Initialize(InstrumentSettings settings)
        {
            // A null argument is replaced by default settings.
            Settings = settings ?? new InstrumentSettings();
        }

        public string PluginId => Plugin.Id;

        public InstrumentNamespace NameSpace => InstrumentNamespace.WELNOVEL;

        public Params Params { get; }

        public ParamInfos ParamInfos { get; }

        public void RefreshParamInfos()
        {
            // Iterates a copy, and each parameter's info is recomputed with no factory.
            foreach (var param in Params.ToArray())
                param.Info = _paramInfoEngine.GetInfo(param, Params, ParamInfos, _refParamInfos, null);
        }

        /// <summary>
        /// Every device and part puts its settings into its config packets, which are sent.
        /// </summary>
        public void RunConfig()
        {
            // One SendPacket call per device: the device's config packets first, then its parts'.
            foreach (var device in Devices)
                SendPacket(Transfer(device, d => (d as IConfigDevice)?.TransferConfig()).ToArray());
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
        /// Every device and part puts the method into its packets, which are sent.
        /// </summary>
        public void SetModeXml(ModeType modeType, string xml)
        {
            // Neither modeType nor xml is read; what is sent comes from the devices' current
            // state.
            foreach (var device in Devices)
                SendPacket(Transfer(device, d => (d as IModeDevice)?.TransferMode()).ToArray());
        }

        /// <summary>
        /// Null until the Chromatograph device has been built.
        /// </summary>
        public IInstrumentUnits Units => Devices.OfType<Chromatograph>().FirstOrDefault();

        public Params LoadModeParams(string xml)
        {
            return new Params();
        }

        public T AddParam<T>(string deviceId, int number, string paramId, Func<string, int, string, ParamInfo, T> factory) where T : Param
        {
            // Look-up and insert happen under one lock, so concurrent calls with the same key get
            // the same parameter. If a stored parameter of another type exists, the cast throws
            // InvalidCastException.
            lock (Params)
            {
                var p = Params[deviceId, number, paramId];
                if (p == null)
                {
                    // The factory is called only when the key is absent, and the ParamInfo it gets
                    // is replaced by the engine's result before the parameter is stored.
                    p = factory(deviceId, number, paramId, new ParamInfo(deviceId, paramId, new DeviceInfo(deviceId, DeviceCategory.Instrument, string.Empty)));
                    p.Info = _paramInfoEngine.GetInfo(p, Params, ParamInfos, _refParamInfos, factory);
                    Params[deviceId, number, paramId] = p;
                }
                return (T)p;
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
            // A resend repeats the full config run.
            RunConfig();
        }

        public InstrumentSettings Settings { get; private set; }

        /// <summary>
        /// A detector marked by the run start action (33) is in analysis.
        /// </summary>
        public bool IsOnAnalysis(int channel)
        {
            // The channel argument is not read, so every channel gives the same answer.
            return Devices.OfType<Model.Detector>().Any(d => d.M);
        }

        public InstrumentStage InstrumentStage
        {
            get => _instrumentStage;
            private set
            {
                // The old stage is captured before SetProperty overwrites it, so the event can
                // report both the old and the new stage.
                var previous = _instrumentStage;
                if (SetProperty(ref _instrumentStage, value))
                    StageChanged?.Invoke(this, new StageChangedEventArgs(1, previous, value));
            }
        }

        public event StageChangedEventHandler StageChanged;

        /// <summary>
        /// Starts the run on every detector (action 33).
        /// </summary>
        public void Start()
        {
            // The stage changes even when nothing was sent, such as with no client or no
            // detectors.
            foreach (var detector in Devices.OfType<Model.Detector>())
                SendPacket(detector.Start().ToArray());
            InstrumentStage = InstrumentStage.Start;
        }

        /// <summary>
        /// Stops the run on every detector (action 34).
        /// </summary>
        public void Stop()
        {
            foreach (var detector in Devices.OfType<Model.Detector>())
                SendPacket(detector.Stop().ToArray());
            InstrumentStage = InstrumentStage.Stop;
        }

        /// <summary>
        /// Sends the method; it is sent when the call returns.
        /// </summary>
        public ManualResetEvent RunMethod()
        {
            SetModeXml(ModeType.Mode, null);
            // SetModeXml has already sent everything by this point, so an event that is already
            // set is returned.
            return new ManualResetEvent(true);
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
            // Disconnect runs first, so no frames arrive while the devices are disposed. The list
            // is emptied under the lock and the devices are disposed outside it.
            Disconnect();
            _identityPacket.Updated -= IdentityPacketUpdated;
            _informationPacket.Updated -= InformationPacketUpdated;
            INamedDevice[] devices;
            lock (_sync)
            {
                devices = _devices.ToArray();
                _devices.Clear();
            }
            foreach (var device in devices)
                device.Dispose();
        }

        #endregion IInstrument
    }
}
