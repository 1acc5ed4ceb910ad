using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Packets;

namespace Rennodex.Panel.MelsaNia.Communication
{
    /// <summary>
    /// Writes packets as their identity bytes M, P, C followed by the body, and reads them back into
    /// the registered packet instances, chosen by M/P/C (and by the body for packets that share
    /// them). Multi-byte values go little-endian.
    /// </summary>
    public class PacketSerializer
    {
        private readonly object _sync = new object();
        private readonly Dictionary<PacketKey, List<IPacket>> _packets = new Dictionary<PacketKey, List<IPacket>>();

        public PacketSerializer(IEnumerable<IPacket> packets)
        {
            AddPackets(packets.ToArray());
        }

        /// <summary>
        /// Registers the instances that received packets are read into; one already registered is
        /// not added again.
        /// </summary>
        public void AddPackets(params IPacket[] packets)
        {
            lock (_sync)
            {
                foreach (var packet in packets.Where(p => p != null))
                {
                    var key = new PacketKey(packet);
                    if (!_packets.TryGetValue(key, out var list))
                    {
                        _packets[key] = list = new List<IPacket>();
                    }

                    if (!list.Contains(packet))
                    {
                        list.Add(packet);
                    }
                }
            }
        }

        public void Serialize(Stream stream, IPacket packet)
        {
            stream.WriteByte(packet.M);
            stream.WriteByte(packet.P);
            stream.WriteByte(packet.C);
            packet.Serialize(new WriterWrapper(stream, ReverseFlag.None));
        }

        /// <summary>
        /// Reads one packet from the stream position into its registered instance and returns it;
        /// null when no registered packet matches.
        /// </summary>
        public IPacket Deserialize(Stream stream)
        {
            var header = new byte[3];
            if (stream.Read(header, 0, 3) < 3)
            {
                throw new EndOfStreamException();
            }

            IPacket[] candidates;
            lock (_sync)
            {
                candidates = _packets.TryGetValue(new PacketKey(header[0], header[1], header[2]), out var list)
                    ? list.ToArray()
                    : Array.Empty<IPacket>();
            }

            if (candidates.Length == 0)
            {
                return null;
            }

            var wrapper = new ReaderWrapper(stream, null, ReverseFlag.None);
            var packet = candidates[0] is IExtraIdPacket extraIdPacket
                ? extraIdPacket.SelectPacket(candidates, wrapper)
                : candidates[0];
            packet?.Serialize(wrapper);
            return packet;
        }
    }
}
