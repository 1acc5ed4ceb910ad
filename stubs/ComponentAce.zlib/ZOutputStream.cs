// Stands for ComponentAce zlib.NET's ZOutputStream (ComponentAce.Compression.Libs.zlib): only the members
// Analytic3Core's Zipper calls. Data written to it is deflated into (or inflated from) the zlib format
// (RFC 1950: 2-byte header, deflate data, Adler-32) and passed on to the wrapped stream.
using System;
using System.IO;
using System.IO.Compression;

namespace ComponentAce.Compression.Libs.zlib
{
    public class ZOutputStream : Stream
    {
        private readonly Stream _out;
        private readonly bool _compress;
        private readonly int _level;
        private readonly MemoryStream _buffer = new MemoryStream();
        private bool _finished;

        /// <summary>Inflates the zlib data written to it into output.</summary>
        public ZOutputStream(Stream output)
        {
            _out = output;
        }

        /// <summary>Deflates what is written to it into output at level (-1 default, 0 none ... 9 best).</summary>
        public ZOutputStream(Stream output, int level)
        {
            _out = output;
            _compress = true;
            _level = level;
        }

        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { return _buffer.Length; } }

        /// <summary>Not a seekable stream: reads 0, setting it does nothing.</summary>
        public override long Position
        {
            get { return 0; }
            set { }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (_finished) throw new InvalidOperationException("The stream is finished.");
            _buffer.Write(buffer, offset, count);
        }

        public override void Flush()
        {
        }

        /// <summary>Writes out everything written so far, compressed or decompressed.</summary>
        public void finish()
        {
            if (_finished) return;
            _finished = true;
            var data = _buffer.ToArray();
            if (_compress) Deflate(data);
            else Inflate(data);
            _out.Flush();
        }

        private void Deflate(byte[] data)
        {
            var level = _level == 0 ? CompressionLevel.NoCompression : _level > 0 && _level < 6 ? CompressionLevel.Fastest : CompressionLevel.Optimal;
            _out.WriteByte(0x78);
            _out.WriteByte(_level == 0 ? (byte)0x01 : (byte)0x9C);
            using (var deflate = new DeflateStream(_out, level, true))
                deflate.Write(data, 0, data.Length);
            var adler = Adler32(data);
            _out.WriteByte((byte)(adler >> 24));
            _out.WriteByte((byte)(adler >> 16));
            _out.WriteByte((byte)(adler >> 8));
            _out.WriteByte((byte)adler);
        }

        private void Inflate(byte[] data)
        {
            if (data.Length < 2 || (data[0] & 0x0F) != 8 || ((data[0] << 8) | data[1]) % 31 != 0)
                throw new InvalidDataException("Not zlib data.");
            using (var input = new MemoryStream(data, 2, data.Length - 2))
            using (var inflate = new DeflateStream(input, CompressionMode.Decompress))
                inflate.CopyTo(_out);
        }

        private static uint Adler32(byte[] data)
        {
            uint a = 1, b = 0;
            foreach (var d in data)
            {
                a = (a + d) % 65521;
                b = (b + a) % 65521;
            }
            return (b << 16) | a;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) finish();
            base.Dispose(disposing);
        }

        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}
