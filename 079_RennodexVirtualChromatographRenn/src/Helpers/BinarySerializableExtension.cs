/*
 * Measures a packet's serialized size by writing it through a WriterWrapper into a scratch memory
 * stream and returning that stream's length.
 */
using System.IO;

namespace Rennodex.VirtualChromatograph.Rennodex.Helpers
{
	internal static class BinarySerializableExtension
	{
		public static long Length(this IBinarySerializable packet)
		{
			using (var ms = new MemoryStream())
			{
				packet.Serialize(new WriterWrapper(new BinaryWriter(ms)));
				return ms.Length;
			}
		}
	}
}
