/*
 * A serializable composite whose Code is PacketSerializer's lookup key.
 */
namespace Rennodex.VirtualChromatograph.CALNOREN.Common
{
	interface IPacket : IComposite
	{
		uint Code { get; }

		long MaxLength { get; }
	}
}
