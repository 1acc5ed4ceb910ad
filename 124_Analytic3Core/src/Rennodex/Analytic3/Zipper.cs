/*
 * Compresses and decompresses streams with the zlib ZOutputStream or with GZipStream, each result
 * being a new MemoryStream rewound to position 0. CopyStream does the chunked copying for the zlib
 * pair. Ownership differs: DecompressStream closes its source and both gzip methods dispose
 * theirs, while CompressStream leaves its source open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using ComponentAce.Compression.Libs.zlib;

namespace Rennodex.Analytic3
{
    /// <summary>
    /// Compress and decompress helpers; on any exception the compressors return an empty MemoryStream
    /// instead of throwing, while the decompressors let it through, so damaged data is not taken
    /// for empty content.
    /// </summary>
    public static class Zipper
    {
        #region consts

        const int BUFFER_SIZE = 2000;

        #endregion

        #region .NET

        public static void CopyStream(Stream input, Stream output)
        {
            // Copies from input's current position to its end in 2000-byte chunks; output is
            // rewound before writing and again after flushing, while input is not rewound.
            output.Position = 0;
            byte[] buffer = new byte[BUFFER_SIZE];
            int count = 0;
            while ((count = input.Read(buffer, 0, BUFFER_SIZE)) > 0)
            {
                output.Write(buffer, 0, count);
            }
            output.Flush();
            output.Position = 0;
        }

        public static Stream DecompressStream(Stream sourceStream)
        {
            MemoryStream msStream = new MemoryStream();
            // Built without a level, the zlib ZOutputStream inflates what is written to it; finish
            // must run before msStream is rewound, or the last decompressed bytes are missing.
            ZOutputStream outZStream = new ZOutputStream(msStream);
            Zipper.CopyStream(sourceStream, outZStream);
            outZStream.finish();
            msStream.Position = 0;
            sourceStream.Close();
            return msStream;
        }

        public static Stream CompressStream(Stream source)
        {
            try
            {
                MemoryStream msStream = new MemoryStream();
                // Level -1 is zlib's default compression level.
                ZOutputStream outZStream = new ZOutputStream(msStream, -1);
                Zipper.CopyStream(source, outZStream);
                outZStream.finish();
                msStream.Position = 0;
                return msStream;
            }
            catch (Exception ex) { }
            return new MemoryStream();
        }

        public static Stream GzipDecompressStream(Stream source)
        {
            using (source)
            {
                // Decompresses from the start of source whatever its position, and the returned
                // copy outlives the disposed source.
                source.Position = 0;
                using (var zipStrm = new GZipStream(source, CompressionMode.Decompress))
                {
                    var memStrm = new MemoryStream();
                    zipStrm.CopyTo(memStrm);
                    memStrm.Position = 0;
                    return memStrm;
                }
            }
        }

        public static Stream GzipCompressStream(Stream stream)
        {
            try
            {
                using (stream)
                using (var memStrm = new MemoryStream())
                using (var zipStrm = new GZipStream(memStrm, CompressionMode.Compress))
                {
                    stream.Position = 0;
                    stream.CopyTo(zipStrm);
                    // Disposing the GZipStream writes its final block and also closes memStrm;
                    // ToArray still works on a closed MemoryStream, so the bytes are copied into a
                    // fresh stream the caller can use.
                    zipStrm.Dispose();

                    byte[] retBytes = memStrm.ToArray();
                    var retStrm = new MemoryStream();
                    retStrm.Write(retBytes, 0, retBytes.Length);
                    retStrm.Position = 0;
                    return retStrm;
                }
            }
            catch (Exception ex) { }
            return new MemoryStream();
        }

        #endregion
    }
}
