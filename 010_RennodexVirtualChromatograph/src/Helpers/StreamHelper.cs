/*
 * Lazily yields a stream's bytes via ReadByte, starting at its current position, until ReadByte
 * returns -1; the stream is left open.
 */
using System.Collections.Generic;
using System.IO;

namespace Rennodex.VirtualChromatograph.Helpers
{
    public static class StreamHelper
    {
        public static IEnumerable<byte> AsEnumerable(this Stream stream)
        {
            while (true)
            {
                var item = stream.ReadByte();
                if (item < 0) break;
                yield return (byte) item;
            }
        }
    }
}
