/*
 * Turns an IFlashSerializable into bytes by running its Write against an in-memory BinaryWriter;
 * FlashSector uses this to size its slots.
 */
using System.IO;

namespace Rennodex.Msd.Communication
{
    internal static class FlashSerializableExtension
    {
        internal static byte[] Serialize(this IFlashSerializable obj)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    obj.Write(writer);
                    writer.Flush();
                    return stream.ToArray();
                }
            }
        }
    }
}
