/*
 * Serializes a one-byte packet id, and on each pass records the wrapper's stream length in Length.
 */
namespace Rennodex.VirtualChromatograph.Rennodex.Helpers
{
	internal class PacketHeader : IPacket
	{
		public void Serialize(Wrapper wrapper)
		{
			Length = wrapper.Size;
			wrapper.AsByte(() => Id, id => Id = id);
		}

		public byte Id { get; set; }

		public int Length { get; set; }
	}
}
