/*
 * Holds a packet together with the position, count and event index that SendPacket hands to the
 * serializer.
 */
namespace Rennodex.VirtualChromatograph.CALNOREN.Common
{
	internal class ParametrizedPacket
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
		/// Two instances are equal when all four fields match, with the packet compared by
		/// reference. The hash XORs the same four fields, so equal instances hash alike.
		/// </summary>
		public override bool Equals(object obj)
		{
			var packet = obj as ParametrizedPacket;
            if (packet == null) return false;

			return packet.Packet == Packet &&
				   packet.Position == Position &&
                   packet.Count == Count &&
                   packet.EventIndex == EventIndex;
		}

		public override int GetHashCode()
		{
			return Packet.GetHashCode() ^
				   Position.GetHashCode() ^
                   Count.GetHashCode() ^
                   EventIndex.GetHashCode();
		}
	}
}
