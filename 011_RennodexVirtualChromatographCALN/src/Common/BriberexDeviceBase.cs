/*
 * Runs a framed binary packet protocol over a TCP connection. Received bytes go from the
 * connection through FrameHelper into PacketReaded, which decodes them into the registered packet
 * instances or into EventPackets and then calls PacketUpdated. SendPacket serializes into one
 * shared buffer and writes it to the connection. Both paths lock Sync and pass the raw bytes to Rx
 * or Tx. Each connect rebuilds the receive watchdog and sends every packet once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Communication;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.Common.Interfaces;
using Rennodex.VirtualChromatograph.CALNOREN.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.Common
{
    /// <summary>
    /// Derived classes supply the packets, identity and connection. Connection must return a
    /// TcpConnection, because the constructor and SendPacket cast it and throw InvalidCastException
    /// otherwise.
    /// </summary>
    internal abstract class BriberexDeviceBase<TEventPacket> : NotifyPropertyChanged, ILcDiagnosticsLogSupport, ILcRemoteDevice, ILcRunConfigDevice where TEventPacket : IPacket
    {
        /// <summary>
        /// Received data is deserialized into these same objects, so their fields hold the last
        /// values received for their code.
        /// </summary>
        internal IPacket[] Packets;
        /// <summary>
        /// Entries sit at the EventIndex from each header. PacketSerializer grows and replaces them
        /// in place, and each change raises a Program property change.
        /// </summary>
        internal ObservableCollection<TEventPacket> EventPackets = new ObservableCollection<TEventPacket>();
        internal PacketSerializer<TEventPacket> PacketSerializer;

        private readonly ConcurrentDictionary<IPacket, Timer> _sendTimers = new ConcurrentDictionary<IPacket, Timer>();
        /// <summary>
        /// Wait handles for SendWithConfirm, keyed by the packet instance whose arrival confirms a
        /// send.
        /// </summary>
        private readonly ConcurrentDictionary<IPacket, ManualResetEvent> _confirmations = new ConcurrentDictionary<IPacket, ManualResetEvent>();

        private readonly FlatParams _params;
        private readonly ConcurrentDictionary<string, IPacket> _packetByComposite = new ConcurrentDictionary<string, IPacket>();

        private readonly FrameHelper _frameHelper;
        /// <summary>
        /// One-shot watchdog. It is rebuilt on each connect and pushed 10 seconds ahead by every
        /// receive; when it fires, it closes and reopens the connection.
        /// </summary>
        private Timer _receiveTimer;

        /// <summary>
        /// Reused for every send under Sync. Only the bytes up to Position are sent, so leftover
        /// bytes from a longer earlier packet are never transmitted.
        /// </summary>
        private readonly MemoryStream _writeBuffer = new MemoryStream(1024);
        private readonly BinaryWriter _writer;

        protected BriberexDeviceBase()
        {
            _frameHelper = new FrameHelper
            {
                PacketReaded = PacketReaded,
            };

            _writer = new BinaryWriter(_writeBuffer);

            // GetPackets is a virtual call from the base constructor, so the override runs before
            // the derived constructor body. Neither it nor Id may depend on fields that body sets.
            Packets = GetPackets();

            EventPackets.CollectionChanged += EventsCollectionChanged;

            var sourceItems = new List<object> {this};
            sourceItems.AddRange(Packets);
            // The serializer indexes Packets by Code, so two packets with the same Code make this
            // constructor throw.
            PacketSerializer = new PacketSerializer<TEventPacket>(Packets, EventPackets);
            // The device itself comes first, followed by its packets. GetItemId gives the device a
            // null id, because it is not an IComposite.
            _params = new FlatParams(sourceItems, Id, GetItemId);

            ((TcpConnection) Connection).Connected += ConnectedToDevice;
            ((TcpConnection) Connection).Disconnected += Disconnected;

            ((TcpConnection) Connection).DataReceived1 += ConnectionDataReceived1;
        }

        private void Disconnected(object sender, EventArgs e)
        {
            if (_receiveTimer != null)
                _receiveTimer.Dispose();
        }

        /// <summary>
        /// FrameHelper calls this with one frame. The lock keeps decoding from interleaving with a
        /// send. Errors are logged so that one bad frame does not stop later ones.
        /// </summary>
        private void PacketReaded(ArraySegment<byte> data)
        {
            lock (Sync)
            {
                try
                {
                    if (data.Array == null) return;

                    RaiseRx(data);

                    using (var stream = new MemoryStream(data.Array))
                    {
                        var reader = new BinaryReader(stream);

                        var packet = PacketSerializer.Deserialize(reader);

                        if (packet != null)
                        {
                            ManualResetEvent waitHandle;
                            // A packet used as a confirmation key is found here when its reply
                            // arrives, because the reply is decoded into that registered instance.
                            if (_confirmations.TryGetValue(packet, out waitHandle))
                                waitHandle.Set();

                            PacketUpdated(packet);
                        }
                    }
                }
                catch (Exception ex)
                {
                    EventsLogger.Error(this, ex, "{27CC484E-C44B-48A8-A034-BCFFAC7AB3F9}");
                }
            }
        }

        /// <summary>
        /// Returns true if confirmPacket arrives within 3 seconds; when confirmPacket is null, the
        /// sent packet itself is awaited. The handle is registered before sending, so a fast reply
        /// is not missed. Call this without holding Sync: the reply is signalled from PacketReaded
        /// under Sync, so it would be held back until the timeout.
        /// </summary>
        protected bool SendWithConfirm(ParametrizedPacket packet, IPacket confirmPacket)
        {
            var waitHandle = new ManualResetEvent(false);
            waitHandle.Reset();

            _confirmations[confirmPacket ?? packet.Packet] = waitHandle;
            SendPacket(packet);

            if (!waitHandle.WaitOne(3000))
            {
                EventsLogger.Debug(this, string.Format("Packet {0} not confirmed.", packet.Packet));
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Runs for every add, removal and insert on EventPackets, so a single event update from
        /// PacketSerializer raises at least two Program notifications.
        /// </summary>
        protected virtual void EventsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("Program");
        }

        /// <summary>
        /// Each packet is serialized and written as its own write, in argument order.
        /// </summary>
        protected void SendPacket(params ParametrizedPacket[] packet)
        {
            lock (Sync)
            {
                foreach (var parametrizedPacket in packet)
                {
                    _writeBuffer.Position = 0;
                    PacketSerializer.Serialize(_writer, parametrizedPacket.Packet, parametrizedPacket.Position, parametrizedPacket.Count, parametrizedPacket.EventIndex);

                    var data = new ArraySegment<byte>(_writeBuffer.GetBuffer(), 0, (int) _writeBuffer.Position);

                    ((TcpConnection) Connection).Write(data);

                    var setupPacket = parametrizedPacket.Packet as Uvc9020.SetupPacket;
                    if (setupPacket != null)
                        EventsLogger.Info(this, "DIILamp = {0}", setupPacket.InitEvent.DIILamp);

                    RaiseTx(data);
                }
            }
        }

        string GetItemId(object item)
        {
            var composite = item as IComposite;
            return composite == null ? null : composite.Id;
        }

        private void ConnectionDataReceived1(ArraySegment<byte> data)
        {
            lock (Sync)
            {
                // Each chunk sets the watchdog 10 seconds ahead with no repeat, so it fires once,
                // and only after 10 seconds without data.
                _receiveTimer.Change(10000, 0);
                _frameHelper.Read(data);
            }
        }

        protected virtual void PacketUpdated(IPacket packet)
        {

        }

        /// <summary>
        /// The new timer has no due time, so it stays idle until the first data arrives. The frame
        /// reader is reset before any bytes from this connection are read.
        /// </summary>
        protected virtual void ConnectedToDevice(object sender, EventArgs e)
        {
            if (_receiveTimer != null)
                _receiveTimer.Dispose();

            _receiveTimer = new Timer(state =>
            {
                Connection.Close();
                Connection.Open();
            });

            _frameHelper.Reset();

            // First writes Packets[0] with position 32 and count 4. It then sends each packet with
            // count 0, which PacketSerializer turns into a header with no body and with SlotLength
            // equal to the packet's MaxLength.
            SendPacket(new ParametrizedPacket(Packets[0], 32, 4));

            foreach (var packet in Packets)
                SendPacket(new ParametrizedPacket(packet, 0, 0));
        }

        /// <summary>
        /// Finds the packet whose Id is the text before the first dot, so "abc.x" finds the packet
        /// "abc". Hits are cached; misses and an empty id return null.
        /// </summary>
        IPacket PacketByCompositeId(string id)
        {
            IPacket result;
            if (_packetByComposite.TryGetValue(id, out result))
                return result;

            if (string.IsNullOrEmpty(id))
                return null;

            var packetId = new string(id.TakeWhile(c => c != '.').ToArray());
            var packet = Packets.FirstOrDefault(p => p.Id == packetId);
            if (packet == null) return null;

            _packetByComposite[id] = packet;
            return packet;
        }
        
        #region Реализация интерфейса ILcRemoteDevice

        [IgnoreParameter]
        public FlatParams Parameters
        {
            get { return _params; }
        }
        
        public virtual void StartAnalysis()
        {
        }

        public virtual void StopAnalysis()
        {
        }

        public virtual void RunMethod()
        {
        }

        #endregion Реализация интерфейса ILcRemoteDevice

        #region Реализация интерфейса ILcRunConfigDevice

        public abstract void RunConfig();
        
        #endregion Реализация интерфейса ILcRunConfigDevice

        #region Реализация интерфейса ILcDevice

        [IgnoreParameter]
        public abstract string Id { get; }

        [IgnoreParameter]
        public abstract string Serial { get; }

        [IgnoreParameter]
        public abstract string Name { get; }

        [IgnoreParameter]
        public abstract ILcConnection Connection { get; }

        #endregion Реализация интерфейса ILcDevice

        #region Реализация интерфейса ILcDiagnosticsLogSupport

        public event Action<ILcDiagnosticsLogSupport, ArraySegment<byte>, string> Rx;

        /// <summary>
        /// The delegate is copied first, so a handler removed on another thread cannot leave it
        /// null between the check and the call.
        /// </summary>
        private void RaiseRx(ArraySegment<byte> data)
        {
            var handler = Rx;
            if (handler != null)
                handler(this, data, null);
        }

        public event Action<ILcDiagnosticsLogSupport, ArraySegment<byte>, string> Tx;

        private void RaiseTx(ArraySegment<byte> data)
        {
            var handler = Tx;
            if (handler != null)
                handler(this, data, null);
        }

        #endregion Реализация интерфейса ILcDiagnosticsLogSupport

        [IgnoreParameter]
        public abstract bool IsReady { get; }

        [IgnoreParameter]
        public abstract TEventPacket EventPacket { get; }

        internal abstract IPacket[] GetPackets();

        /// <summary>
        /// Locked by sends, receives and decoding. Field initializers run before the constructor
        /// body, so the lock exists before any handler is attached.
        /// </summary>
        protected readonly object Sync = new object();
    }
}
