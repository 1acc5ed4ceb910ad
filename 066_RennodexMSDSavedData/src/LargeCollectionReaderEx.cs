/*
 * Reads a version number and then consecutive serialized items of type T, with no signature or
 * compression. The reader is its own enumerator: GetEnumerator calls Reset to return to the
 * starting position and read the version. When deserializing an item fails, the stream is put back
 * where that item began. A later MoveNext therefore retries the whole item rather than continuing
 * from the middle of it, which suits a file that is still being appended to, since it is opened
 * with ReadWrite sharing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Rennodex.MSD.SavedData
{
    public class LargeCollectionReaderEx<T> : IEnumerator<T>, IEnumerable<T>
        where T : ILargeCollectionItem, new()
    {
        private Stream _stream;
        private readonly long _position;
        private readonly string _filename;

        private BinaryReader _reader;
        private int _version;

        private T _current;
        bool IEnumerator.MoveNext()
        {
            // Start of the item about to be read; each catch restores it so the partly read bytes
            // are not lost.
            var position = _stream.Position;
            try
            {
                _current = new T();
                _current.Deserialize(_reader, _version);
                return true;
            }
            catch (IOException)
            {
                _stream.Position = position;
                return false;
            }
            catch (ScanException)
            {
                _stream.Position = position;
                return false;
            }
            catch (IndexOutOfRangeException)
            {
                _stream.Position = position;
                return false;
            }
        }

        void IEnumerator.Reset()
        {
            if (_stream == null)
                _stream = new FileStream(_filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            _stream.Position = _position;
            _reader = new BinaryReader(_stream);
            // Unlike LargeCollectionReader, a stream without four bytes here throws out of Reset
            // and so out of GetEnumerator.
            _version = _reader.ReadInt32();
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
            ((IEnumerator)this).Reset();
            return this;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        void IDisposable.Dispose()
        {
            // Only a stream opened here from a filename is closed; a later Reset reopens it.
            if (_filename != null && _stream != null)
            {
                _stream.Dispose();
                _stream = null;
            }
        }

        public LargeCollectionReaderEx(Stream stream)
        {
            _stream = stream;
            _position = stream.Position;
        }

        public LargeCollectionReaderEx(string filename)
            : this(new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
            _filename = filename;
        }
    }
}
