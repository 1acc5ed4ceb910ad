/*
 * Streams items of type T one at a time from a stream or file that starts with a four-byte version
 * number followed by serialized items, optionally gzip-compressed and optionally with each item
 * preceded by a signature byte run. The reader is its own enumerator. GetEnumerator calls Reset,
 * which returns to the stream position captured at construction, builds a new BinaryReader and
 * reads the version. Each MoveNext then skips to the next signature and deserializes one item.
 * Enumeration ends at the first IOException, ScanException or IndexOutOfRangeException, so
 * truncated or corrupt data simply ends the sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Rennodex.MSD.SavedData
{
    public class LargeCollectionReader<T> : IEnumerator<T>, IEnumerable<T>
        where T : ILargeCollectionItem, new()
    {
        private Stream _stream;
        private readonly string _filename;
        private readonly byte[] _signature;
        private readonly bool _compress;
        /// <summary>
        /// Stream position at construction; every Reset restarts reading here.
        /// </summary>
        private readonly long _position;

        private BinaryReader _reader;
        private int _version;

        private T _current;
        bool IEnumerator.MoveNext()
        {
            try
            {
                if (_signature != null) {
                    // All stops at the first byte that differs, so a failed attempt consumes bytes
                    // only up to that byte, and the next attempt compares from the byte after it.
                    do
                    {
                    }
                    while (! _signature.All(b => b == _reader.ReadByte()));
                }
                _current = new T();
                _current.Deserialize(_reader, _version);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (ScanException)
            {
                return false;
            }
            catch (IndexOutOfRangeException)
            {
                return false;
            }
        }

        void IEnumerator.Reset()
        {
            if (_stream == null)
                _stream = new FileStream(_filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            _stream.Position = _position;
            // A new GZipStream on each Reset restarts decompression from the saved position.
            _reader = new BinaryReader(_compress? new GZipStream(_stream, CompressionMode.Decompress): _stream);
            try
            {
                // A stream shorter than four bytes raises EndOfStreamException, an IOException, so
                // the version becomes -1 and Reset does not throw.
                _version = _reader.ReadInt32();
            }
            catch (IOException)
            {
                _version = -1;
            }
            _current = default(T);
        }

        T IEnumerator<T>.Current
        {
            get
            {
                return _current;
            }
        }

        object IEnumerator.Current
        {
            get { return _current; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            ((IEnumerator) this).Reset();
            return this;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        void IDisposable.Dispose()
        {
            // Only streams this reader opened from a filename are closed; a caller's stream stays
            // open, and a later Reset reopens the file.
            if (_filename != null && _stream != null)
            {
                _stream.Dispose();
                _stream = null;
            }
        }

        public LargeCollectionReader(Stream stream, byte[] signature = null, bool compress = false)
        {
            _stream = stream;
            _signature = signature;
            _compress = compress;
            _position = stream.Position;

        }

        public LargeCollectionReader(string filename, byte[] signature = null, bool compress = false)
            : this(new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), signature, compress)
        {
            _filename = filename;
        }

    }
}
