/*
 * Copies one packet's field values into another by writing the source into a shared memory stream,
 * rewinding it, and reading the target back from the same bytes.
 */
using System.IO;

namespace Rennodex.VirtualChromatograph.Rennodex.Helpers
{
	internal static class PacketHelper
	{
		public static void Copy(this IPacket source, IPacket target)
		{
			using (var stream = new MemoryStream())
			{
				var readerWrapper = new ReaderWrapper(new BinaryReader(stream));
				var writerWrapper = new WriterWrapper(new BinaryWriter(stream));
				source.Serialize(writerWrapper);
				stream.Position = 0;
				target.Serialize(readerWrapper);
			}
		}
	}
}
