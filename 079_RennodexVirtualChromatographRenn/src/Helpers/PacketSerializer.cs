/*
 * Maps packet ids to a registered set of packet instances. Serialize writes a one-byte header id
 * followed by the packet body. Deserialize reads the id, picks the matching registered instance
 * and fills it in place, so repeated calls overwrite the same objects. When several packets share
 * an id, a one-byte sub-id that is peeked from the stream chooses between them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rennodex.Converter.Logger;

namespace Rennodex.VirtualChromatograph.Rennodex.Helpers
{
	internal class PacketSerializer
	{
		private readonly List<IPacket> _packets = new List<IPacket>();
		private readonly byte[] _subIdBuffer = new byte[1];

		public PacketSerializer(params IPacket[] packets) : this((IEnumerable<IPacket>)packets)
		{
		}

		public PacketSerializer(IEnumerable<IPacket> packets)
		{
			if (packets != null)
				foreach (IPacket packet in packets)
					_packets.Add(packet);
		}

		public void Serialize(BinaryWriter writer, IPacket packet, int position = 0, int count = -1, uint eventIndex = 0)
		{
			// The body is built in its own stream so that the position/count window applies only
			// to it; the header id is always written in full.
			var ms = new MemoryStream();
			packet.Serialize(new WriterWrapper(new BinaryWriter(ms), position, count));
			new PacketHeader {Id = packet.Id}.Serialize(new WriterWrapper(writer));
			ms.Position = 0;
			ms.CopyTo(writer.BaseStream);
		}

		public IPacket Deserialize(BinaryReader reader)
		{
			var rw1 = new ReaderWrapper(reader);
			var header = new PacketHeader();
			header.Serialize(rw1);
			// header.Length is the whole stream length, from Wrapper.Size, not the remaining
			// bytes. For a 20-byte stream, length is 20 - 1 = 19.
			long length = header.Length - rw1.Position;

			IPacket[] packets = _packets.Where(p => p.Id == header.Id).ToArray();
			if (packets.Length == 0)
				return null;
			IPacket selected;
			if (packets.Length > 1)
			{
				var packetEx = packets.OfType<ISubIdPacket>().ToArray();
				// Several packets can share an id only if they are ISubIdPacket; otherwise the set
				// is ambiguous and an exception is thrown.
				if (packetEx.Length == 0)
					throw new Exception("Packets duplicated");
				reader.BaseStream.Read(_subIdBuffer, 0, _subIdBuffer.Length);
				// Steps back so the selected packet reads the sub-id again as part of its own
				// body; this needs a seekable stream.
				reader.BaseStream.Position -= _subIdBuffer.Length;
				selected = packetEx.FirstOrDefault(p => p.SubId == _subIdBuffer[0]);
				if (selected == null)
					return null;
			}
			else
				selected = packets.First();

			// With no bytes beyond the header, the selected packet is returned unfilled.
			if (length > 0)
			{
				try
				{
					var rw2 = new ReaderWrapper(reader);
					selected.Serialize(rw2);
					if (length > rw2.Position)
						reader.ReadBytes((int) (length - rw2.Position));
					if (reader.BaseStream.Position + 1 < reader.BaseStream.Length)
						Deserialize(reader);
				}
				catch (Exception ex)
				{
					// Errors are logged and the partly filled packet is still returned.
					EventsLogger.Error(this, ex, "{F87BF153-C195-49DE-BEB1-AF67CF14D37D}");
				}
			}
			return selected;
		}
	}
}
