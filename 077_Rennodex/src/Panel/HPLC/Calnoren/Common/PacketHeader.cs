/*
 * Frames packets for a binary stream by placing a fixed header carrying length, device id, code,
 * event index and slot offset and length in front of each body. PacketSerializer writes the body
 * into memory first so the header can state its size, then emits header and body. Reading matches
 * the header code against registered packet instances or the event packet type, fills that
 * instance in place and continues recursively through the stream. Event packets are stored in an
 * observable collection at their event index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Rennodex.Panel.HPLC.Calnoren.Helpers;

namespace Rennodex.Panel.HPLC.Calnoren.Common
{
    /// <summary>
    /// Uses the same wrapper-driven Serialize as the packets it describes, so one method both
    /// writes and reads it.
    /// </summary>
    internal class PacketHeader : IPacket, IComposite, IBinarySerializable
    {
        /// <summary>
        /// Computed once, on first use, from a blank header; the serializer adds it to the body
        /// length to form the Length field.
        /// </summary>
        private static readonly Lazy<long> MaxLength = new Lazy<long>(() => BinarySerializableExtension.Length(new PacketHeader()));

        /// <summary>
        /// The explicit IPacket code is always 0, while the public Code property holds the code of
        /// the packet this header describes.
        /// </summary>
        uint IPacket.Code => 0;
        long IPacket.MaxLength => MaxLength.Value;
        string IComposite.Id => "PacketHeader";

        public uint Length { get; set; }
        public uint DeviceId { get; set; }
        public uint Code { get; set; }
        public uint EventIndex { get; set; }

        public uint SlotOffset { get; set; }
        public uint SlotLength { get; set; }

        /// <summary>
        /// Field order here is the wire order for both directions, because a wrapper either writes
        /// each getter value or reads into each setter; reordering these lines changes the format.
        /// </summary>
        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            wrapper.AsUInt32(() => Length, v => Length = v);
            wrapper.AsUInt32(() => DeviceId, v => DeviceId = v);
            wrapper.AsUInt32(() => Code, v => Code = v);
            wrapper.AsUInt32(() => EventIndex, v => EventIndex = v);

            wrapper.AsUInt32(() => SlotOffset, v => SlotOffset = v);
            wrapper.AsUInt32(() => SlotLength, v => SlotLength = v);

            // Listeners hear only about headers filled from a stream, not about writes.
            if (wrapper is ReaderWrapper)
                RaiseUpdated();
        }

        public event Action<IPacket> Updated;

        private void RaiseUpdated()
        {
            // The delegate is copied to a local so the null check and the call use the same value.
            var handler = Updated;

            handler?.Invoke(this);
        }
    }

    /// <summary>
    /// Writes packets behind headers and reads them back into the instances given at construction,
    /// placing event packets into a shared observable collection.
    /// </summary>
    internal class PacketSerializer<TEventPacket>
        where TEventPacket : IPacket
    {
        private readonly Dictionary<uint, IPacket> _packets = new Dictionary<uint, IPacket>();
        private readonly System.Collections.ObjectModel.ObservableCollection<TEventPacket> _eventPackets;

        public PacketSerializer(IEnumerable<IPacket> packets, System.Collections.ObjectModel.ObservableCollection<TEventPacket> eventPackets)
        {
            // Packets are keyed by Code; a null sequence leaves the table empty, and two packets
            // with one code make Dictionary.Add throw.
            if (packets != null)
                foreach (var packet in packets)
                    _packets.Add(packet.Code, packet);

            _eventPackets = eventPackets;
        }

        public void Serialize(BinaryWriter writer, IPacket packet, int position = 0, int count = -1, uint eventIndex = 0)
        {
            // The body is written first because the header, which goes out before it, must carry
            // the body's length.
            var memStream = new MemoryStream();

            packet.Serialize(new WriterWrapper(new BinaryWriter(memStream), position, count));

            // SlotLength is the body's length, or the packet's MaxLength when the body came out
            // empty.
            var headerPacket = new PacketHeader
            {
                Code = packet.Code,
                SlotOffset = (uint)position,
                SlotLength = (uint)(memStream.Length > 0 ? memStream.Length : packet.MaxLength)
            };

            // Counts header and body: a 40-byte body gives the header's MaxLength plus 40.
            headerPacket.Length = (uint)(((IPacket)headerPacket).MaxLength + memStream.Length);
            headerPacket.EventIndex = eventIndex;

            ((IBinarySerializable)headerPacket).Serialize(new WriterWrapper(writer));

            // Without rewinding, CopyTo would start at the end of the memory stream and copy
            // nothing.
            memStream.Position = 0;

            memStream.CopyTo(writer.BaseStream);
        }

        /// <summary>
        /// Возвращает null, если не удалось десериализовать
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public IPacket Deserialize(BinaryReader reader)
        {
            var wrapper = new ReaderWrapper(reader);

            var packetHeader = new PacketHeader();

            var isEventPacket = false;

            ((IBinarySerializable)packetHeader).Serialize(wrapper);

            // Body bytes still to come: the total length minus what the wrapper counted while
            // reading the header.
            var size = packetHeader.Length - wrapper.Position;

            // With a nonzero slot offset, a smaller SlotLength limits how much is handed to the
            // packet.
            if (packetHeader.SlotOffset != 0 && packetHeader.SlotLength < size)
                size = packetHeader.SlotLength;

            // Registered codes resolve to the caller's own instances, which reading overwrites in
            // place; an unknown code is tried against the event packet type, whose first instance
            // is made only to read its code.
            if (!_packets.TryGetValue(packetHeader.Code, out var packet))
            {
                if (CreateEventPacket().Code == packetHeader.Code)
                {
                    isEventPacket = true;
                    packet = CreateEventPacket();
                }
            }

            if (packet == null)
                return null;

            // With no body the found packet is returned unchanged.
            if (size <= 0)
                return packet;

            {
                wrapper = new ReaderWrapper(reader, (int)packetHeader.SlotOffset, (int)size);

                packet.Serialize(wrapper);

                if (isEventPacket)
                {
                    // Pads up to the event index: with 2 items and index 4, three fresh packets
                    // are added so that index 4 exists.
                    while (_eventPackets.Count <= packetHeader.EventIndex)
                        _eventPackets.Add(CreateEventPacket());

                    // Remove then insert swaps in the new packet while every other position stays
                    // put.
                    _eventPackets.RemoveAt((int)packetHeader.EventIndex);
                    _eventPackets.Insert((int)packetHeader.EventIndex, (TEventPacket)packet);
                };

                // Skips bytes the packet didn't consume so the reader lands on the next header.
                if (size > wrapper.Position)
                    reader.ReadBytes((int)(size - wrapper.Position));

                // With more than one byte left, another packet is read recursively; its result is
                // dropped and any exception is logged rather than thrown, so this packet is still
                // returned.
                if (reader.BaseStream.Position + 1 < reader.BaseStream.Length)
                {
                    try
                    {
                        Deserialize(reader);
                    }
                    catch (Exception e)
                    {
                        Converter.Logger.EventsLogger.Error(this, e, "{13aee2a1-c053-4a3f-a106-c4cffe4f0498}");
                    }
                }

                return packet;
            }
        }

        private static TEventPacket CreateEventPacket()
        {
            // TEventPacket needs a constructor taking one string argument.
            return (TEventPacket)Activator.CreateInstance(typeof(TEventPacket), "EventPacket");
        }
    }

    /// <summary>
    /// Pairs a packet with the position, count and event index that PacketSerializer.Serialize
    /// takes.
    /// </summary>
    public class ParametrizedPacket
    {
        public IPacket Packet { get; private set; }
        public int Position { get; private set; }
        public int Count { get; private set; }

        public uint EventIndex { get; private set; }

        public ParametrizedPacket(IPacket packet, int position = 0, int length = -1, uint index = 0)
        {
            Packet = packet;
            Position = position;
            Count = length;
            EventIndex = index;
        }

        /// <summary>
        /// Equal only when both wrap the very same packet object and all three numbers match.
        /// </summary>
        public override bool Equals(object obj)
        {
            var o = obj as ParametrizedPacket;

            if (o == null)
                return false;

            return
                ReferenceEquals(o.Packet, Packet) &&
                o.Position == Position &&
                o.Count == Count &&
                o.EventIndex == EventIndex;
        }

        public override int GetHashCode()
        {
            // Equal instances share one packet object and equal numbers, so this XOR gives them
            // equal hashes.
            return Packet.GetHashCode() ^ Position.GetHashCode() ^ Count.GetHashCode() ^ EventIndex.GetHashCode();
        }
    }
}
