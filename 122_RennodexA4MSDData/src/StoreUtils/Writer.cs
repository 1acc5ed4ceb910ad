using System.IO;
using System.Text;

namespace Rennodex.A4MSD.Data.StoreUtils {
    /// <summary>
    /// Класс для записи в поток, не закрывающий поток при освобождении
    /// </summary>
    public class MSBinaryWriter : BinaryWriter {
        /// <summary>
        /// Strings are written with UTF-8 and a length prefix, through BinaryWriter.Write(string).
        /// </summary>
        public MSBinaryWriter(Stream stream) : base(stream, Encoding.UTF8) { }

        /// <summary>
        /// Only flushes and does not call base Dispose, so the underlying stream stays open for the
        /// caller.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (!disposing) return;
            OutStream.Flush();
        }
    }

    /// <summary>
    /// Класс для чтения из потока, не закрывающий поток при освобождении
    /// </summary>
    public class MSBinaryReader : BinaryReader {
        public MSBinaryReader(Stream stream) : base(stream, Encoding.UTF8) { }

        protected override void Dispose(bool disposing) {
            // Passing false keeps the underlying stream open.
            base.Dispose(false);
        }
    }
}
