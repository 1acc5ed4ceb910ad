/*
 * Measures how many bytes a serializable packet takes by writing it into a throwaway memory stream
 * and returning that stream's length.
 */
using System.IO;

namespace Rennodex.Panel.HPLC.Rennodex.Helpers;

internal static class BinarySerializableExtension
{
    public static long Length(this IBinarySerializable packet)
    {
        using var memStrm = new MemoryStream();
        packet.Serialize(new WriterWrapper(new BinaryWriter(memStrm)));
        return memStrm.Length;
    }
}
