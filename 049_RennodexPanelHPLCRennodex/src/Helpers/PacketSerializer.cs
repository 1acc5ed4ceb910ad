/*
 * Turns packets into framed bytes and back. Writing renders the body into a memory buffer, then
 * writes a header with the packet Id and copies the body after it. Reading parses a header and
 * picks the registered packet with that Id, using a peeked sub id when several share it. It then
 * fills that instance, skips unread body bytes and goes on to any further frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel.HPLC.Rennodex.Helpers
{
    class PacketSerializer
    {
        private readonly List<IPacket> _packets = new List<IPacket>();
        private readonly byte[] _subIdBuffer = new byte[1];

        public PacketSerializer(IEnumerable<IPacket> packets)
        {
            // A null list leaves no registered packets, so every Deserialize returns null.
            if (packets != null)
            {
                foreach (IPacket packet in packets)
                {
                    _packets.Add(packet);
                }
            }
        }

        public void Serialize(BinaryWriter writer, IPacket packet, int position = 0, int count = -1, uint eventIndex = 0)
        {
            var ms = new MemoryStream();
            // Position and count reach only the body's wrapper; the header is always written with
            // 0 and -1.
            packet.Serialize(new WriterWrapper(new BinaryWriter(ms), position, count));
            (new PacketHeader {Id = packet.Id}).Serialize(new WriterWrapper(writer, 0, -1));

            ms.Position = 0;
            ms.CopyTo(writer.BaseStream);
        }

        public IPacket Deserialize(BinaryReader reader)
        {
            var headerWrapper = new ReaderWrapper(reader, 0, -1);
            var header = new PacketHeader();
            ((IBinarySerializable) header).Serialize(headerWrapper);
            // Header.Length counts from the start of the header, so header bytes are subtracted: a
            // Length of 10 after a header that took 4 bytes leaves 6 body bytes.
            var packetLength = header.Length - headerWrapper.Position;
            IPacket[] packets = _packets.Where(p => p.Id == header.Id).ToArray();
            if (packets.Length == 0)
            {
                return null;
            }

            IPacket packet;
            if (packets.Length > 1)
            {
                ISubIdPacket[] subIdPackets = packets.OfType<ISubIdPacket>().ToArray();
                if (subIdPackets.Length == 0)
                {
                    throw new Exception("Packets duplicated");
                }

                // Read, then step back one byte, so the sub id stays the first byte the packet's
                // Serialize reads.
                reader.BaseStream.Read(_subIdBuffer, 0, _subIdBuffer.Length);
                reader.BaseStream.Position -= _subIdBuffer.Length;
                packet = subIdPackets.FirstOrDefault(p => p.SubId == _subIdBuffer[0]);
                if (packet == null)
                {
                    return null;
                }
            }
            else
            {
                packet = packets.First();
            }

            if (packetLength > 0)
            {
                try
                {
                    var wrapper = new ReaderWrapper(reader, 0, -1);
                    packet.Serialize(wrapper);
                    // Any announced bytes the packet did not read are skipped so the next header
                    // lines up; with 6 announced and 5 read, 1 byte is dropped.
                    if (packetLength > wrapper.Position)
                    {
                        reader.ReadBytes((int) (packetLength - wrapper.Position));
                    }

                    // Two or more remaining bytes mean another frame follows; that packet is
                    // filled in place, but only the first one is returned.
                    if (reader.BaseStream.Position + 1 < reader.BaseStream.Length)
                    {
                        Deserialize(reader);
                    }
                }
                catch (Exception e)
                {
                    // Errors while reading a body are logged, and the packet, possibly partly
                    // updated, is still returned.
                    EventsLogger.Error(this, e, "{F87BF153-C195-49DE-BEB1-AF67CF14D37D}");
                }
            }

            return packet;
        }
    }
}
