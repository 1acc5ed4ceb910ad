/*
 * Turns a raw byte link into typed packet traffic. Incoming bytes are fed, under a receive lock,
 * to a FrameProcessor, which raises PacketReaded for each complete frame. PacketRead then logs the
 * bytes as hex, deserializes them with a PacketSerializer built from the subclass's GetPackets
 * list, and PacketDeserialized sets any confirmation event registered for that packet. Outgoing
 * packets are serialized into one shared buffer under a transmit lock, framed, logged and written
 * to Client. Once connected, a timer resends the init packet every second until disconnect.
 */
using Rennodex.HPLC.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.HPLC.Rennodex.Helpers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel.HPLC.Rennodex.Common
{
    public abstract class RennodexInstrumentBase : HPLCInstrumentBase
    {
        private readonly FrameProcessor _frameProcessor;
        private readonly PacketSerializer _packetSerializer;
        private Timer? _timer;
        private const int SendSupportPacketInterval = 1000;

        private readonly object _syncReceive = new object();
        private readonly object _syncTransmit = new object();
        /// <summary>
        /// Every send reuses this buffer, so the transmit lock keeps concurrent sends from
        /// overwriting each other's bytes; a MemoryStream over a fixed array cannot grow, so a
        /// packet longer than 5120 bytes throws during serialization.
        /// </summary>
        private readonly byte[] _writeBuffer = new byte[5120];
        /// <summary>
        /// Lookups use each packet's own Equals and GetHashCode, so a received packet sets an event
        /// only if it compares equal to the registered key.
        /// </summary>
        private readonly ConcurrentDictionary<IPacket, ManualResetEvent> _confirmations = new ConcurrentDictionary<IPacket, ManualResetEvent>();

        protected RennodexInstrumentBase()
        {
            _packetSerializer = new PacketSerializer(GetPackets());
            _frameProcessor = new FrameProcessor();
            _frameProcessor.PacketReaded += PacketRead;
        }

        protected virtual void PacketRead(ArraySegment<byte> data)
        {
            if (data.Array == null)
                return;

            RaiseDiagDataRx(data);
            // Each byte becomes two uppercase hex digits joined by spaces, e.g. 0x01, 0xAF gives
            // "01 AF".
            RaiseDiagDataTextRx(string.Join(" ", data.Array.Take(data.Count).Select(b => b.ToString("X2"))) ?? "");

            using (var ms = new MemoryStream(data.Array))
            using (var br = new BinaryReader(ms))
                PacketDeserialized(_packetSerializer.Deserialize(br));
        }

        protected virtual void PacketDeserialized(IPacket packet)
        {
            // Events are never reset here; SendPacketWithConfirm resets an event before each
            // send.
            if (packet != null && _confirmations.TryGetValue(packet, out var confirmation))
                confirmation.Set();
        }

        protected abstract IEnumerable<IPacket> GetPackets();

        /// <summary>
        /// Bindable parameters come from every packet that implements INotifyPropertyChanged, plus
        /// the instrument itself.
        /// </summary>
        protected override IEnumerable<INotifyPropertyChanged> GetParamSources() =>
            GetPackets().OfType<INotifyPropertyChanged>().Concat(new[] { this });

        protected override void ClientDataReceived(ArraySegment<byte> data)
        {
            lock (_syncReceive)
                _frameProcessor.Read(data);
        }
        protected abstract IPacket GetInitPacket();
        protected internal void SendPacket(IPacket packet)
        {
            lock (_syncTransmit)
            {
                using (var ms = new MemoryStream(_writeBuffer))
                using (var bw = new BinaryWriter(ms))
                {
                    _packetSerializer.Serialize(bw, packet);
                    // Only the first ms.Position bytes, the length just serialized, are framed;
                    // the rest of the buffer is ignored.
                    var frame = _frameProcessor.CreatePacket(_writeBuffer.Take((int)ms.Position));

                    RaiseDiagDataTx(frame);
                    RaiseDiagDataTextTx(">>>>" + string.Join(" ", frame.Array.Take(frame.Count).Select(b => b.ToString("X2"))));
                    Client.Write(frame);
                }
            }
        }

        /// <summary>
        /// Waits for confirmationPacket when given, otherwise for a reply matching packet itself;
        /// with the default timeout of 0, WaitOne only tests the event and returns at once.
        /// </summary>
        protected bool SendPacketWithConfirm(IPacket packet, IPacket? confirmationPacket = null, int timeout = 0)
        {
            if (!_confirmations.TryGetValue(confirmationPacket ?? packet, out var confirmation))
                _confirmations[confirmationPacket ?? packet] = confirmation = new ManualResetEvent(false);

            // Clearing before sending means a reply left over from an earlier exchange is not
            // taken as confirmation of this one.
            confirmation.Reset();
            SendPacket(packet);

            return confirmation.WaitOne(timeout);
        }

        protected override void ClientConnected(object? sender, EventArgs e)
        {
            base.ClientConnected(sender, e);
            _timer = new Timer(_ => SendPacket(GetInitPacket()));
            // First run is immediate (due time 0), then every 1000 ms on a thread-pool thread.
            _timer.Change(0, SendSupportPacketInterval);
        }

        protected override void ClientDisconnected(object? sender, EventArgs e)
        {
            base.ClientDisconnected(sender, e);
            // Disposing the timer stops the periodic init packets.
            _timer?.Dispose();
        }
    }
}
