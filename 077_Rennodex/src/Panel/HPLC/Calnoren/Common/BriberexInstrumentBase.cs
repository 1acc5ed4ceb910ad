/*
 * Serves as the base for instruments driven over TCP with binary packets. Connect builds a
 * ClientTcp. Received chunks go under Sync into FrameHelper, which raises PacketReaded for each
 * frame; that handler deserializes the frame with PacketSerializer, wakes any SendWithConfirm
 * waiter and calls PacketUpdated. Outgoing packets are serialized under the same lock into one
 * shared buffer and written to the client. On each connect the class requests events and every
 * packet's status. It also arms a watchdog timer that closes and reopens the link after 10 s
 * without data. Subclasses supply the packets, param infos, stage and run control.
 */
using Rennodex.Converter.Logger;
using Rennodex.HPLC.Common;
using Rennodex.HPLC.Common.Helpers;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Modes;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.HPLC.Calnoren.Helpers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Array = System.Array;
using BinaryReader = System.IO.BinaryReader;
using Stream = System.IO.Stream;

namespace Rennodex.Panel.HPLC.Calnoren.Common {
    public abstract class BriberexInstrumentBase<TEventPacket> : NotifyPropertyChanged, IInstrument, ISingleStartInstrument, ILicenseDependentInstrument where TEventPacket : IPacket {
        /// <summary>
        /// Writes into _writeBuffer, which every send reuses from position 0; both are only touched
        /// under Sync.
        /// </summary>
        private readonly BinaryWriter _writer;
        private readonly MemoryStream _writeBuffer = new MemoryStream(1024);
        private readonly FrameHelper _frameHelper;
        /// <summary>
        /// Maps the packet expected as a reply to the event a SendWithConfirm call waits on;
        /// PacketReaded sets the event when a decoded packet matches a key.
        /// </summary>
        private readonly ConcurrentDictionary<IPacket, ManualResetEvent> _confirmations = new ConcurrentDictionary<IPacket, ManualResetEvent>();
        /// <summary>
        /// Filled once from GetPackets; entry 0 is the packet used to request events in
        /// ClientConnected.
        /// </summary>
        internal IPacket[] Packets;
        /// <summary>
        /// Lock shared by receiving, frame decoding and sending, so the serializer and write buffer
        /// are never used by two threads at once.
        /// </summary>
        public object Sync = new object();
        internal ObservableCollection<TEventPacket> EventPackets = new ObservableCollection<TEventPacket>();
        internal PacketSerializer<TEventPacket> PacketSerializer;
        private ClientTcp _client;
        private Timer _receiveTimer;
        private readonly ParamInfoEngine _paramInfoEngine;
        private readonly RefParamInfos _refParamInfos;
        private readonly ParamInfos _paramInfos;
        private readonly FlatParams<byte> _flatParams;
        private Params _params;
        /// <summary>
        /// The order matters: param infos exist before RefParamInfos wraps them, and Packets exist
        /// before the serializer and common object are built. GetPackets and LoadParamInfos run
        /// here, before the derived constructor body, so overrides can't rely on fields that body
        /// sets.
        /// </summary>
        public BriberexInstrumentBase() {
            _params = new Params();
            _paramInfoEngine = new ParamInfoEngine(this);
            LoadParamInfos(_paramInfos = new ParamInfos());
            _refParamInfos = new RefParamInfos(_paramInfos);
            _frameHelper = new FrameHelper();
            _writer = new BinaryWriter(_writeBuffer);
            _frameHelper.PacketReaded += PacketReaded;

            Packets = GetPackets();

            EventPackets.CollectionChanged += EventsCollectionChanged;
            PacketSerializer = new PacketSerializer<TEventPacket>(Packets, EventPackets);

            // The common object is built from every packet implementing INotifyPropertyChanged
            // plus this instance, and FlatParams is layered on it.
            var common = new CommonModelFactory(PluginId).CreateCommonObject(Packets.OfType<INotifyPropertyChanged>().Concat(new BriberexInstrumentBase<TEventPacket>[] { this }));
            _flatParams = new FlatParams<byte>(common, this);
        }

        protected abstract void LoadParamInfos(ParamInfos paramInfos);
        internal abstract IPacket[] GetPackets();

        public abstract string PluginId { get; }
        public abstract void RunConfig();
        public abstract bool IsOnAnalysis(int channel);
        public abstract string SerialNumber { get; set; }
        public abstract IEnumerable<UnitVersion> GetVersions();

        /// <summary>
        /// Any add, remove or reset in EventPackets is reported as a change of Program.
        /// </summary>
        protected virtual void EventsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            RaisePropertyChanged("Program");
        }

        /// <summary>
        /// Runs for each complete frame from FrameHelper; a segment with a null array is dropped
        /// before any diagnostics fire.
        /// </summary>
        private void PacketReaded(ArraySegment<byte> data) {
            lock (Sync) {
                try {
                    if (data.Array == null) {
                        return;
                    }
                    RaiseDiagDataRx(data);
                    using (var stream = new MemoryStream(data.Array)) {
                        var reader = new BinaryReader(stream);
                        var decodedPacket = PacketSerializer.Deserialize(reader);

                        // The lookup uses the dictionary's key equality, so only a decoded packet
                        // equal to a registered key wakes a waiter; a null result skips both
                        // steps.
                        if (decodedPacket != null && _confirmations.TryGetValue(decodedPacket, out var ev)) {
                            ev.Set();
                        }
                        if (decodedPacket != null) {
                            PacketUpdated(decodedPacket);
                        }
                    }
                } catch (Exception e) {
                    EventsLogger.Error(this, e, "{27CC484E-C44B-48A8-A034-BCFFAC7AB3F9}");
                }
            }
        }

        /// <summary>
        /// Requires Connect to have set _client. Each packet is serialized from offset 0, and the
        /// bytes 0..Position of the underlying buffer are sent; GetBuffer does not copy.
        /// </summary>
        protected void SendPacket(params ParametrizedPacket[] packet) {
            lock (Sync) {
                foreach (var item in packet) {
                    _writeBuffer.Position = 0;
                    PacketSerializer.Serialize(_writer, item.Packet, item.Position, item.Count, item.EventIndex);
                    var data = new ArraySegment<byte>(_writeBuffer.GetBuffer(), 0, (int)_writeBuffer.Position);
                    _client.Write(data);
                    RaiseDiagDataTx(data);
                }
            }
        }

        /// <summary>
        /// The waiter is keyed by confirmPacket, or by the sent packet when that is null, and
        /// registered before sending so a fast reply is not missed. Returns false after 3000 ms
        /// without a match. Calling this while holding Sync blocks the receive path that would set
        /// the event, so the wait then times out.
        /// </summary>
        protected bool SendWithConfirm(ParametrizedPacket packet, IPacket confirmPacket) {
            var waiter = new ManualResetEvent(false);
            waiter.Reset();
            _confirmations[confirmPacket ?? packet.Packet] = waiter;
            SendPacket(packet);
            if (!waiter.WaitOne(3000)) {
                EventsLogger.Warning(this, $"Packet {packet.Packet} not confirmed.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Hook called under Sync for every decoded packet, after any confirmation waiter is set.
        /// </summary>
        protected virtual void PacketUpdated(IPacket packet) { }

        public virtual void Dispose() { }

        #region IInstrument
        public event Action<IDiagnosticLogSupport, ArraySegment<byte>> DiagDataRx;
        public event Action<IDiagnosticLogSupport, ArraySegment<byte>> DiagDataTx;
        public event Action<IDiagnosticLogSupport, string> DiagDataTextRx;
        public event Action<IDiagnosticLogSupport, string> DiagDataTextTx;
        public void Initialize(InstrumentSettings settings) { }
        public Rennodex.Panel.Common.InstrumentNamespace NameSpace => Rennodex.Panel.Common.InstrumentNamespace.Calnoren;
        public Params Params {
            get => _params;
            set => _params = value;
        }
        public ParamInfos ParamInfos { get; set; }
        public void RefreshParamInfos() { }
        /// <summary>
        /// Detaches handlers from the previous client before replacing it; the connection string is
        /// deserialized into address bytes and port.
        /// </summary>
        public void Connect(string connection) {
            UnSubscribeClient(_client);
            _client = new ClientTcp(c => { });
            var conn = ConnectionParameters.Deserialize(connection);
            _client.Ip = new IPAddress(conn.Address);
            _client.Port = conn.Port;
            SubscribeClient(_client);
            _client.Open();
        }

        private void SubscribeClient(ClientTcp client) {
            _client.DataReceived1 += ClientDataReceived;
            _client.Connected += ClientConnected;
            _client.Disconnected += ClientDisconneed;
            _client.ConnectionFailed += ClientConnectionFailed;
        }

        private void ClientConnectionFailed(object sender, EventArgs e) {
            OnConnectionFailed?.Invoke(this);
        }

        /// <summary>
        /// Losing the link while the stage is Analysis raises OnDataCorrupted. The frame helper is
        /// reset so a partial frame is not joined with bytes from the next connection.
        /// </summary>
        protected virtual void ClientDisconneed(object sender, EventArgs e) {
            if (InstrumentStage == InstrumentStage.Analysis) {
                OnDataCorrupted?.Invoke(this);
            }
            _frameHelper.Reset();
            ConnectedStateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Replaces the watchdog. A Timer made only from a callback has no due time, so it first
        /// fires only after ClientDataReceived arms it.
        /// </summary>
        protected virtual void ClientConnected(object sender, EventArgs e) {
            _receiveTimer?.Dispose();
            _receiveTimer = new Timer(state => {
                _client.Close();
                _client.Open();
            });
            _frameHelper.Reset();

            //Request Events
            SendPacket(new ParametrizedPacket(Packets[0], 32, 4, 0));

            //Ask for statuses
            foreach (var item in Packets) {
                // Position, count and event index of 0 for every packet form the status request.
                SendPacket(new ParametrizedPacket(item, 0, 0, 0));
            }
            RaiseConnectedStateChanged();
        }

        /// <summary>
        /// Change(10000, 0) pushes the one-shot watchdog 10 s past each chunk, so it fires only
        /// after 10 s of silence, then closes and reopens the client.
        /// </summary>
        private void ClientDataReceived(ArraySegment<byte> data) {
            lock (Sync) {
                _receiveTimer.Change(10000, 0);
                _frameHelper.Read(data);
            }
        }

        private void UnSubscribeClient(ClientTcp client) {
            if (_client != null) {
                _client.DataReceived1 -= ClientDataReceived;
                _client.Connected -= ClientConnected;
                _client.Disconnected -= ClientDisconneed;
                _client.ConnectionFailed -= ClientConnectionFailed;
            }
        }

        public void Connect(Client connection) {
            throw new NotSupportedException();
        }

        public void ResendData() { }

        /// <summary>
        /// Does nothing before the first Connect; stopping the watchdog keeps it from reopening the
        /// closed link.
        /// </summary>
        public void Disconnect() {
            if (_client == null) {
                return;
            }
            _client.Close();
            _receiveTimer?.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// False when no client exists yet.
        /// </summary>
        public bool IsConnected => _client?.IsConnected == true;
        /// <summary>
        /// Loaded state is taken to be the connection state itself.
        /// </summary>
        public bool IsAllParamsLoaded => IsConnected;
        public string GetModeText { get; set; }
        public event EventHandler ConnectedStateChanged;
        public event Action<IInstrument> AllParametersLoaded;
        public string GetModeXml(ModeType modeType) {
            return ModeHelper.GetModeXml(modeType, type => ModeHelper.GetParamsForMode(Params, modeType), PluginId, "_versions.Center");
        }

        public void SetModeXml(ModeType modeType, string xml) {
            ModeHelper.SetModeXml(this, modeType, xml, LoadParamInfos);
        }

        public IInstrumentUnits Units { get; set; }
        public Params LoadModeParams(string xml) {
            return null;
        }
        /// <summary>
        /// Returns the param stored under (deviceId, number, paramId) if present; otherwise it
        /// creates one with a placeholder info of Unknown category, resolves its info through the
        /// engine, claims ownership and stores it. An existing param of another type makes the cast
        /// throw InvalidCastException.
        /// </summary>
        public T AddParam<T>(string deviceId, int number, string paramId, Func<string, int, string, ParamInfo, T> factory) where T : Param {
            var param = _params[deviceId, number, paramId];
            if (param == null) {
                param = factory(deviceId, number, paramId, new ParamInfo(deviceId, paramId, new DeviceInfo(deviceId, DeviceCategory.Unknown, string.Empty)));
                param.Info = _paramInfoEngine.GetInfo(param, Params, _paramInfos, _refParamInfos, factory);
                param.Owner = this;
                _params[deviceId, number, paramId] = param;
            }
            return (T)param;
        }

        /// <summary>
        /// Clears the owner so the removed param no longer points at this instrument.
        /// </summary>
        public void RemoveParam(Param param) {
            _params.Remove(param);
            param.Owner = null;
        }
        public object Tag { get; set; }
        public string Version { get; set; }
        public InstrumentSettings Settings { get; set; }
        public string Model { get; set; }
        public event Action<IInstrument> OnShutDown;
        public event Action<IInstrument> OnConnectionFailed;
        public event Action<IInstrument> OnDataCorrupted;
        /// <summary>
        /// The callback returns null for every param passed to it.
        /// </summary>
        public string CheckMode(ModeType modeType, string xml, int startChannel) {
            return ModeHelper.CheckMode(this, modeType, xml, startChannel, (param, info) => null);
        }

        protected virtual void RaiseDiagDataRx(ArraySegment<byte> obj) {
            DiagDataRx?.Invoke(this, obj);
        }

        protected virtual void RaiseDiagDataTx(ArraySegment<byte> obj) {
            DiagDataTx?.Invoke(this, obj);
        }

        protected virtual void RaiseDiagDataTextRx(string obj) {
            DiagDataTextRx?.Invoke(this, obj);
        }

        protected virtual void RaiseDiagDataTextTx(string obj) {
            DiagDataTextTx?.Invoke(this, obj);
        }

        protected virtual void RaiseConnectedStateChanged() {
            ConnectedStateChanged?.Invoke(this, EventArgs.Empty);
        }
        public event StageChangedEventHandler StageChanged;

        protected virtual void RaiseStageChanged(StageChangedEventArgs e) {
            StageChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Read by ClientDisconneed to decide whether a disconnect corrupts data.
        /// </summary>
        public abstract InstrumentStage InstrumentStage { get; set; }
        public abstract void Start();
        public abstract void Stop();
        public abstract ManualResetEvent RunMethod();
        public bool IsLocked { get; set; }
        #endregion
    }
}
