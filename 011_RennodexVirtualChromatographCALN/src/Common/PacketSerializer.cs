/*
 * Converts between packets and frames that hold a header and then a body. Registered packets are
 * looked up by Code and filled in place, event packets are created anew and stored at their
 * EventIndex, and a buffer with several frames is decoded one frame after another.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Rennodex.Converter.Logger;
using Rennodex.VirtualChromatograph.CALNOREN.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.Common
{
	internal class PacketSerializer<TEventPacket> where TEventPacket: IPacket
	{
		private readonly Dictionary<uint, IPacket> _packets = new Dictionary<uint, IPacket>();
        private readonly ObservableCollection<TEventPacket> _eventPackets;
        public PacketSerializer(IEnumerable<IPacket> packets, ObservableCollection<TEventPacket> eventPackets)
		{
			if (packets != null)
				foreach (var packet in packets)
					_packets.Add(packet.Code, packet);
		    _eventPackets = eventPackets;
		}

		/// <summary>
		/// The body is written to a temporary stream first, so its length is known for the header.
		/// For example, a 10-byte body at position 32 gives SlotOffset 32, SlotLength 10, and a
		/// Length of the header size plus 10. An empty body sets SlotLength to the packet's
		/// MaxLength and Length to the header size alone.
		/// </summary>
		public void Serialize(BinaryWriter writer, IPacket packet, int position = 0, int count = -1, uint eventIndex = 0)
		{
			var bufferStream = new MemoryStream();
			packet.Serialize(new WriterWrapper(new BinaryWriter(bufferStream), position, count));

		    var header = new PacketHeader
		    {
		        Code = packet.Code,
		        SlotOffset = (uint) position,
		    };

		    header.SlotLength = (uint) (bufferStream.Length > 0 ? bufferStream.Length : packet.MaxLength);
		    header.Length = (uint) (((IPacket) header).MaxLength + bufferStream.Length);
		    header.EventIndex = eventIndex;

			((IBinarySerializable) header).Serialize(new WriterWrapper(writer));

			bufferStream.Position = 0;
			bufferStream.CopyTo(writer.BaseStream);
		}

		public IPacket Deserialize(BinaryReader reader)
		{
			var readerWrapper = new ReaderWrapper(reader);

            var header = new PacketHeader();
			
            var isEventPacket = false;
			((IBinarySerializable) header).Serialize(readerWrapper);

			// The body length is what Length leaves after the header. When the slot starts past 0
			// and SlotLength is smaller, only SlotLength bytes are taken.
			var length = header.Length - readerWrapper.Position;
			if (header.SlotOffset != 0 && header.SlotLength < length)
			    length = header.SlotLength;

			IPacket packet;
			if (!_packets.TryGetValue(header.Code, out packet))
			{
				// An unregistered code is accepted only if it matches the event packet type; any
				// other code returns null with the body left unread.
				if (CreateEventPacket().Code == header.Code)
				{
					isEventPacket = true;
					packet = CreateEventPacket();
				}
			}

			if (packet == null) return null;

			if (length > 0)
			{
				readerWrapper = new ReaderWrapper(reader, (int) header.SlotOffset, (int) length);
				packet.Serialize(readerWrapper);

				if (isEventPacket)
				{
				    // Pads the list with new event packets up to EventIndex, then replaces that
				    // entry. For example, index 2 in an empty list adds three entries and replaces
				    // the third.
				    while (_eventPackets.Count <= header.EventIndex)
                        _eventPackets.Add(CreateEventPacket());

				    _eventPackets.RemoveAt((int) header.EventIndex);
                    _eventPackets.Insert((int) header.EventIndex, (TEventPacket) packet);
				}

                // Skips body bytes the packet did not consume, so that the next frame starts at
                // its header.
                if (length > readerWrapper.Position)
				    reader.ReadBytes((int) (length - readerWrapper.Position));

                // Further frames are decoded recursively into their instances, and errors there
                // are only logged. The caller gets only this first packet.
                if (reader.BaseStream.Position + 1 < reader.BaseStream.Length)
                {
                    try
                    {
                        Deserialize(reader);
                    }
                    catch (Exception ex)
                    {
                        EventsLogger.Error(this, ex, "{13aee2a1-c053-4a3f-a106-c4cffe4f0498}");
                    }
                }
			}

			return packet;
		}

	    /// <summary>
	    /// TEventPacket must have a constructor that takes one string.
	    /// </summary>
	    private static TEventPacket CreateEventPacket()
	    {
            return (TEventPacket)Activator.CreateInstance(typeof(TEventPacket), "EventPacket");
	    }
	}
}
