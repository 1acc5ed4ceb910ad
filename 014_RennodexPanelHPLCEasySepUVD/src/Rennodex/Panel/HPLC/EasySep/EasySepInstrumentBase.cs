/*
 * Abstract base for an HPLC instrument that talks to its hardware over TCP or a COM port. Incoming
 * bytes pass from the client to the FrameProcessor, whose PacketReaded callback deserializes each
 * frame and wakes any sender waiting for that packet id before handing the packet to the subclass.
 * Outgoing packets are serialized, framed and written under one lock, and both directions are
 * echoed to the diagnostic events as raw bytes and hex text. SendPacketWithConfirm arms the wait
 * event for the expected reply before writing, so a fast reply still releases it. The
 * InstrumentStage property raises StageChanged only when its value changes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Modes;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.HPLC.EasySep.Helpers;
using Rennodex.Panel.HPLC.EasySep.UVD;
using FrameProcessor = Rennodex.Panel.HPLC.EasySep.Helpers.FrameProcessor;

namespace Rennodex.Panel.HPLC.EasySep
{
    public abstract class EasySepInstrumentBase : NotifyPropertyChanged,
        IInstrument, IDiagnosticLogSupport, ISingleStartInstrument, ILicenseDependentInstrument, ISingleStartSource
    {
        /// <summary>
        /// Replaced on each Connect and null until the first one; IsConnected treats null as
        /// disconnected, but Disconnect does not check it.
        /// </summary>
        private Client _client;

        private readonly FrameProcessor _frameProcessor;
        private readonly PacketSerializer<byte> _packetSerializer;
        /// <summary>
        /// One reusable event per reply packet id, created on first use and shared between the
        /// sending thread and the reader callback.
        /// </summary>
        protected readonly ConcurrentDictionary<byte, ManualResetEvent> Responses;

        private readonly Params _params;
        private readonly ParamInfoEngine _paramInfoEngine;
        private readonly RefParamInfos _refParamInfos;
        private readonly FlatParams<byte> _flatParams;

        /// <summary>
        /// SendPacketWithConfirm holds this across arm, write and wait, so only one confirmed
        /// exchange runs at a time; WritePacket takes it again, which Monitor allows on the same
        /// thread.
        /// </summary>
        private readonly object _syncWrite;
        private InstrumentStage _instrumentStage;

        /// <summary>
        /// Makes the parameter model (the params listed from this instrument's parameter
        /// properties), the packet serializer over the packets of GetPackets and the frame reader.
        /// </summary>
        protected EasySepInstrumentBase()
        {
            _params = new Params();
            ParamInfos = new ParamInfos();
            // LoadParamInfos and GetPackets are called from this constructor, before any subclass
            // constructor body runs, so their overrides cannot rely on fields set there.
            LoadParamInfos(ParamInfos);
            _refParamInfos = new RefParamInfos(ParamInfos);
            _paramInfoEngine = new ParamInfoEngine(this);
            Responses = new ConcurrentDictionary<byte, ManualResetEvent>();
            _syncWrite = new object();
            _frameProcessor = new FrameProcessor { PacketReaded = PacketReaded };
            _packetSerializer = new PacketSerializer<byte>(() => new HeaderPacket(), GetPackets().ToArray());
            _flatParams = new FlatParams<byte>(this, this);
        }

        protected abstract void LoadParamInfos(ParamInfos paramInfos);
        protected abstract IEnumerable<IPacket<byte>> GetPackets();
        protected abstract void PacketDeserialized(IPacket<byte> packet);

        public abstract string PluginId { get; }
        public abstract void RunConfig();
        public abstract bool IsOnAnalysis(int channel);
        public abstract string Model { get; }
        public abstract string SerialNumber { get; }
        public abstract void Start();
        public abstract void Stop();
        public abstract ManualResetEvent RunMethod();

        /// <summary>
        /// Runs once per complete frame payload. PacketDeserialized is still called when the
        /// serializer returns null, so overrides must accept a null packet.
        /// </summary>
        protected virtual void PacketReaded(ArraySegment<byte> data)
        {
            using var m = new MemoryStream(data.Array!, data.Offset, data.Count);
            var packet = _packetSerializer.Deserialize(m);
            if (packet != null && Responses.TryGetValue(packet.Id, out var ev))
            {
                ev.Set();
            }

            PacketDeserialized(packet);
        }

        public virtual void Dispose()
        {
        }

        public event Action<IDiagnosticLogSupport, ArraySegment<byte>> DiagDataRx;
        public event Action<IDiagnosticLogSupport, ArraySegment<byte>> DiagDataTx;

        public event Action<IDiagnosticLogSupport, string> DiagDataTextRx;
        public event Action<IDiagnosticLogSupport, string> DiagDataTextTx;

        public void Initialize(InstrumentSettings settings) => Settings = settings;

        public InstrumentNamespace NameSpace => InstrumentNamespace.HPLC;

        public Params Params => _params;

        public ParamInfos ParamInfos { get; }

        public void RefreshParamInfos()
        {
        }

        public void Connect(string connection)
        {
            // Detaches the previous client's handlers first, so it stops feeding the frame
            // processor once it is replaced.
            UnSubscribeClient(_client);
            var parameters = Serializer.DeserializeFromString<ConnectionParameters>(connection, default);

            switch (parameters.ConnectionType)
            {
                case ConnectionType.TCP:
                    _client = new ClientTcp(_ =>
                    {
                    })
                              {
                                  Ip = new IPAddress(parameters.Address),
                                  Port = parameters.Port
                              };
                    break;
                case ConnectionType.COM:
                    // The COM link always uses 9600 baud, whatever the connection string holds.
                    _client = new ClientCom
                              {
                                  BaudRate = 9600,
                                  Port = parameters.ComPortName
                              };

                    break;
                default:
                    // An unknown connection type throws before anything is subscribed, leaving
                    // _client as the old, already detached client.
                    throw new ArgumentOutOfRangeException();
            }

            SubscribeClient(_client);
            _client.Open();
        }

        public void Connect(Client connection)
        {
            throw new NotSupportedException();
        }

        private void SubscribeClient(Client client)
        {
            // Handlers are attached to the _client field, so this must run after the new client is
            // assigned.
            _client.DataReceived1 += ClientDataReceived;
            _client.Connected += ClientConnected;
            _client.Disconnected += ClientDisconnected;
        }

        protected virtual void ClientDisconnected(object sender, EventArgs e)
        {
            // A link lost during Analysis is reported as corrupted data. In every stage the frame
            // processor is reset, so a half-received frame cannot merge with bytes that arrive
            // after reconnecting.
            if (InstrumentStage == InstrumentStage.Analysis)
            {
                OnDataCorrupted?.Invoke(this);
            }

            ConnectedStateChanged?.Invoke(this, EventArgs.Empty);
            _frameProcessor.Reset();
        }

        protected virtual void ClientConnected(object sender, EventArgs e)
        {
            _frameProcessor.Reset();
            ConnectedStateChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void ClientDataReceived(ArraySegment<byte> data)
        {
            // Bytes are handed to the framer before the diagnostic copies are made. The text form
            // is space-separated hex pairs, so bytes 0x0A and 0xFF give "0A FF".
            _frameProcessor.Read(data);
            DiagDataRx?.Invoke(this, data);
            DiagDataTextRx?.Invoke(this,
                string.Join(" ", data.Array!.Skip(data.Offset).Take(data.Count).Select(b => b.ToString("X2"))));
        }

        private void UnSubscribeClient(Client client)
        {
            // Returns at once on the first Connect, when there is no earlier client.
            if (client == default)
            {
                return;
            }

            client.DataReceived1 -= ClientDataReceived;
            client.Connected -= ClientConnected;
            client.Disconnected -= ClientDisconnected;
        }

        public void Disconnect()
        {
            _client.Close();
            UnSubscribeClient(_client);
        }

        public bool IsConnected => _client?.IsConnected ?? false;

        /// <summary>
        /// No parameter download is tracked, so being connected counts as having every parameter
        /// loaded.
        /// </summary>
        public bool IsAllParamsLoaded => IsConnected;

        public string GetModeText { get; set; }

        public event EventHandler ConnectedStateChanged;

        public event Action<IInstrument> AllParametersLoaded;

        public string GetModeXml(ModeType modeType)
            => ModeHelper.GetModeXml(modeType, _ => ModeHelper.GetParamsForMode(Params, modeType), PluginId, "NA");

        public void SetModeXml(ModeType modeType, string xml)
            => ModeHelper.SetModeXml(this, modeType, xml, LoadParamInfos);

        public IInstrumentUnits Units { get; set; }

        public Params LoadModeParams(string xml) => default;

        /// <summary>
        /// Returns the stored parameter for this device, number and id if there is one. Otherwise
        /// it builds one through the factory with a placeholder detector ParamInfo, replaces that
        /// with the engine's info, sets the owner and stores it. If the stored parameter is not a
        /// T, the cast throws InvalidCastException.
        /// </summary>
        public T AddParam<T>(string deviceId, int number, string paramId,
            Func<string, int, string, ParamInfo, T> factory) where T : Param
        {
            var param = _params[deviceId, number, paramId];
            if (param == default)
            {
                param = factory(deviceId, number, paramId, new ParamInfo(deviceId, paramId,
                    new DeviceInfo(deviceId, DeviceCategory.Detector, string.Empty)));
                param.Info = _paramInfoEngine.GetInfo(param, Params, ParamInfos, _refParamInfos, factory);
                param.Owner = this;
                _params[deviceId, number, paramId] = param;
            }

            return (T)param;
        }

        public void RemoveParam(Param param) => Params.Remove(param);

        public object Tag { get; set; }

        public string Version { get; set; }

        public void ResendData()
        {
        }

        public InstrumentSettings Settings { get; private set; }

        public IEnumerable<UnitVersion> GetVersions()
        {
            yield break;
        }

        public event Action<IInstrument> OnShutDown;
        public event Action<IInstrument> OnConnectionFailed;
        public event Action<IInstrument> OnDataCorrupted;

        /// <summary>
        /// Always checks as an Analysis mode starting at channel 1, whatever modeType and
        /// startChannel are passed.
        /// </summary>
        public string CheckMode(ModeType modeType, string xml, int startChannel)
            => ModeHelper.CheckMode(this, ModeType.Analysis, xml, 1, (p1, p2) => default);

        /// <summary>
        /// Returns when the reply arrives or after timeOut milliseconds (500 by default), whichever
        /// comes first, and does not report which one happened.
        /// </summary>
        protected void SendPacketWithConfirm(IPacket<byte> packet, byte responsePacketId, int timeOut = 500)
        {
            lock (_syncWrite)
            {
                var ev = ChargePacketWaiting(responsePacketId);

                WritePacket(packet);

                ev.WaitOne(timeOut);
            }
        }

        private ManualResetEvent ChargePacketWaiting(byte id)
        {
            // Reset clears a Set left over from an earlier reply with the same id. Without it, the
            // new wait would return at once.
            var ev = Responses.GetOrAdd(id, _ => new ManualResetEvent(false));
            ev.Reset();

            return ev;
        }

        private void WritePacket(IPacket<byte> packet)
        {
            lock (_syncWrite)
            {
                using var ms = new MemoryStream();
                _packetSerializer.Serialize(ms, new[] { packet });

                // Copies the serialized bytes out of the stream. The diagnostic events get this
                // unframed payload, while the client gets the framed one.
                var buffer = new byte[ms.Length];
                ms.Position = 0;
                ms.Read(buffer, 0, buffer.Length);
                _client.Write(_frameProcessor.CreatePacket(buffer));
                DiagDataTx?.Invoke(this, buffer);
                DiagDataTextTx?.Invoke(this, string.Join(" ", buffer.Select(b => b.ToString("X2"))));
            }
        }

        #region ISingleStartSource

        public InstrumentStage InstrumentStage
        {
            get => _instrumentStage;
            set
            {
                // The old value is captured before SetProperty overwrites it, so StageChanged can
                // report both stages.
                var oldStage = _instrumentStage;
                if (SetProperty(ref _instrumentStage, value, InstrumentStagePropertyName))
                {
                    RaiseStageChanged(oldStage, value);
                }
            }
        }

        public static string InstrumentStagePropertyName = nameof(InstrumentStage);

        public event StageChangedEventHandler StageChanged;

        protected void RaiseStageChanged(InstrumentStage oldStage, InstrumentStage newStage)
        {
            // Always reports channel 1.
            StageChanged?.Invoke(this, new StageChangedEventArgs(1, oldStage, newStage));
        }

        public bool IsLocked { get; set; }

        public event Action<IInstrument> Started;

        /// <summary>
        /// Lets subclasses raise Started once a run has begun.
        /// </summary>
        protected void RaiseStarted() => Started?.Invoke(this);

        #endregion ISingleStartSource
    }
}
