/*
 * Measures how many bytes a serializable packet produces by serializing a packet into an in-memory
 * stream through a writer wrapper and returning the stream length.
 */
using System.IO;

namespace Rennodex.VirtualChromatograph.CALNOREN.Helpers
{
    // ReSharper disable once UnusedMember.Global
    internal static class BinarySerializableExtension
    {
        public static long Length(this IBinarySerializable packet)
        {
            using (var stream = new MemoryStream())
            {
                packet.Serialize(new WriterWrapper(new BinaryWriter(stream), 0, -1));
                return stream.Length;
            }
        }

    }
}
