/*
 * Two forward-only streams over page-addressed memory, reached only through callbacks. The reader
 * asks for a page by index and gets its bytes, or null on failure; the writer hands over a page
 * index with the full page and gets success or failure back. Each stream holds one page buffer and
 * finds the page it needs as position / pageSize. Both raise BytesProcessed with every chunk that
 * passes through. Written bytes reach the memory only on Flush or Dispose, so a writer must be
 * flushed or disposed to store its last page.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Rennodex.Msd.Communication.Helpers
{
    /// <summary>
    /// Reads a paged memory as one stream from a byte position; each page is fetched when first needed.
    /// </summary>
    public class PageReadStream : Stream
    {
        /// <summary>
        /// The size of a page in bytes. A page returned by the callback may be shorter, and reads
        /// stop at its end.
        /// </summary>
        private readonly int _pageSize;
        private readonly Func<int, byte[]> _readPage;
        private byte[] _page;
        /// <summary>
        /// -1 means no page is loaded, so the first Read always fetches one.
        /// </summary>
        private int _pageIndex = -1;
        private long _position;

        public event Action<IEnumerable<byte>> BytesProcessed;

        /// <summary>
        /// Example: pageSize 256 and position 300 start in page 1, at offset 44.
        /// </summary>
        public PageReadStream(int pageSize, int position, Func<int, byte[]> readPage)
        {
            _pageSize = pageSize;
            _position = position;
            _readPage = readPage;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            var done = 0;
            while (done < count)
            {
                var index = (int)(_position / _pageSize);
                if (index != _pageIndex)
                {
                    _page = _readPage(index);
                    _pageIndex = index;
                    // A null page from the callback ends the read with an IOException.
                    if (_page == null)
                    {
                        throw new IOException("Page " + index + " reading error");
                    }
                }
                var inPage = (int)(_position % _pageSize);
                // Takes the smaller of the bytes still requested and the bytes left in the current
                // page, so one chunk never crosses a page boundary.
                var n = Math.Min(count - done, Math.Min(_pageSize, _page.Length) - inPage);
                // When the position lies beyond the end of a short page, nothing is left to copy,
                // and Read returns fewer bytes than requested (0 signals the end of the stream).
                if (n <= 0)
                {
                    break;
                }
                Array.Copy(_page, inPage, buffer, offset + done, n);
                // The segment wraps the caller's buffer and is not a copy, so handlers see the
                // bytes as they are at the time of the call.
                BytesProcessed?.Invoke(new ArraySegment<byte>(buffer, offset + done, n));
                done += n;
                // Once the position passes a page boundary, the next loop turn fetches the
                // following page.
                _position += n;
            }
            return done;
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => _position; set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }

    /// <summary>
    /// Writes a paged memory as one stream from a byte position. A page is written when the stream leaves it or
    /// closes; the part of a page before the start position and after the last byte keeps the empty value.
    /// </summary>
    public class PageWriteStream : Stream
    {
        private readonly int _pageSize;
        private readonly Func<int, IEnumerable<byte>, bool> _writePage;
        /// <summary>
        /// Every byte of a fresh page that is never written keeps this filler value.
        /// </summary>
        private readonly byte _empty;
        private byte[] _page;
        /// <summary>
        /// -1, together with a null page, means nothing is waiting to be written.
        /// </summary>
        private int _pageIndex = -1;
        private long _position;

        public event Action<IEnumerable<byte>> BytesProcessed;

        public PageWriteStream(int pageSize, int position, Func<int, IEnumerable<byte>, bool> writePage, byte empty)
        {
            _pageSize = pageSize;
            _position = position;
            _writePage = writePage;
            _empty = empty;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Raised once for the whole input, before any page is written, so handlers see the
            // bytes even when a later page write throws.
            BytesProcessed?.Invoke(new ArraySegment<byte>(buffer, offset, count));
            for (var i = 0; i < count; i++)
            {
                var index = (int)(_position / _pageSize);
                if (index != _pageIndex)
                {
                    // Entering a new page first writes the pending one. Because the position only
                    // grows, a page is never reopened after it has been written.
                    Flush();
                    _page = new byte[_pageSize];
                    for (var j = 0; j < _page.Length; j++)
                    {
                        _page[j] = _empty;
                    }
                    _pageIndex = index;
                }
                // Example: pageSize 256 and position 300 put this byte at index 44 of page 1.
                _page[_position % _pageSize] = buffer[offset + i];
                _position++;
            }
        }

        public override void Flush()
        {
            if (_page == null)
            {
                return;
            }
            // The callback always gets the whole page, filler included. When it fails, the page
            // stays pending, so a later Flush tries it again.
            if (!_writePage(_pageIndex, _page))
            {
                throw new IOException("Page " + _pageIndex + " writing error");
            }
            // Clearing the page lets the next Write start a fresh one and makes a repeated Flush
            // do nothing.
            _page = null;
            _pageIndex = -1;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing writes the last, partly filled page; the path with disposing false
                // skips this.
                Flush();
            }
            base.Dispose(disposing);
        }

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => _position; set => throw new NotSupportedException(); }
        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
