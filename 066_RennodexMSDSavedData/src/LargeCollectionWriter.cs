/*
 * Writes a sequence of items that LargeCollectionReader can read back. The stream is wrapped in
 * order by an optional GZipStream, then an optional BufferedStream, then a BinaryWriter. The
 * version is written once at construction, and each Append writes the optional signature followed
 * by the item. Disposing the writer flushes and closes the whole chain.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace Rennodex.MSD.SavedData
{
    public class LargeCollectionWriter : IDisposable
    {
        private readonly BinaryWriter _writer;
        private readonly byte[] _signature;

        public void Dispose()
        {
            _writer.Dispose();
        }

        public LargeCollectionWriter(Stream stream, int version = 0, byte[] signature = null, bool compress = false, int bufferSize=8192)
        {
            if (compress)
                stream = new GZipStream(stream, CompressionMode.Compress);
            if (bufferSize > 0)
                stream = new BufferedStream(stream, bufferSize);
            _writer = new BinaryWriter(stream);
            // A negative version omits the four-byte header that both readers read in Reset.
            if (version >= 0)
                _writer.Write(version);
            _signature = signature;
        }

        public LargeCollectionWriter(string filename, int version = 0, byte[] signature = null, bool compress = false, 
            int bufferSize = 8192)
            : this(new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.Read), version, signature,
                compress, bufferSize)
        {
        }

        public void Append(ILargeCollectionItem item)
        {
            if (_signature != null)
                _writer.Write(_signature);
            item.Serialize(_writer);
        }

        /// <summary>
        /// Pushes buffered bytes through to the underlying stream; with compression, the gzip data
        /// is completed only on Dispose.
        /// </summary>
        public void Flush()
        {
            _writer.Flush();
        }

    }
}
