/*
 * Compresses files and byte arrays with gzip. The file overload opens the source, passes it to the
 * stream overload, which writes filename plus prefix plus ".gz", and then optionally empties and
 * deletes the source. The byte-array pair uses its own frame: a 4-byte original length in
 * BitConverter byte order, followed by the gzip data. Decompress reads that header to size its
 * result.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;

namespace Rennodex.Panel.Common.Primitives.Helpers
{
    public static class ZipHelper
    {
        /// <summary>
        /// Компрессирует указанный файл создавая дублирующий с тем же именем плюс суффикс .gz. При этом оригинальный файл при delete==true будет удалён.
        /// </summary>
        /// <param name="filename">полное имя компрессируемого файла</param>
        /// <param name="delete">если delete==true то исходный файл будет удалён.</param>
        public static String? Compress(String filename, Boolean delete = true, String? prefix = null)
        {
            if (!File.Exists(filename)) return null;
            // For example, "log.txt" with prefix "_1" becomes "log.txt_1.gz".
            var CompressedName = filename + prefix + ".gz";
            using (FileStream sourceFile = new FileStream(filename, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                // An empty source gives null, but with delete true the source is still deleted.
                if (!Compress(sourceFile, CompressedName)) CompressedName = null;
                if(delete) sourceFile.SetLength(0);
            }
            if(delete) File.Delete(filename);
            return CompressedName;
        }

        public static Boolean Compress(Stream sourceStream, String fileName)
        {
            // A zero-length source creates no file. Copying starts at the stream's current
            // position.
            if (sourceStream.Length <= 0) return false;

            // The GZipStream is disposed before the FileStream, so the gzip trailer is written
            // before the file closes, including on the early return.
            using (FileStream targetStream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
            using (GZipStream compressionStream = new GZipStream(targetStream, CompressionMode.Compress))
            {
                sourceStream.CopyTo(compressionStream);
                return true;
            }
        }

        public static Byte[] Compress(this Byte[] buffer)
        {

            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            // leaveOpen is true so that Close can flush the gzip trailer while ms stays readable.
            GZipStream zip = new GZipStream(ms, CompressionMode.Compress, true);
            zip.Write(buffer, 0, buffer.Length);
            zip.Close();
            ms.Position = 0;

            byte[] compressed = new byte[ms.Length];
            ms.Read(compressed, 0, compressed.Length);

            byte[] gzBuffer = new byte[compressed.Length + 4];
            Buffer.BlockCopy(compressed, 0, gzBuffer, 4, compressed.Length);
            // For example, 1000 input bytes that compress to 60 give a 64-byte result whose first
            // 4 bytes encode 1000.
            Buffer.BlockCopy(BitConverter.GetBytes(buffer.Length), 0, gzBuffer, 0, 4);
            return gzBuffer;
        }

        public static Byte[] Decompress(this Byte[] gzBuffer)
        {
            try
            {
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                int msgLength = BitConverter.ToInt32(gzBuffer, 0);
                ms.Write(gzBuffer, 4, gzBuffer.Length - 4);

                // The result has exactly the header length. Longer decompressed data is truncated,
                // and shorter data leaves trailing zeros.
                byte[] buffer = new byte[msgLength];

                ms.Position = 0;
                GZipStream zip = new GZipStream(ms, CompressionMode.Decompress);
                System.IO.MemoryStream ms1 = new System.IO.MemoryStream();
                zip.CopyTo(ms1);
                ms1.Position = 0;
                ms1.Read(buffer, 0, buffer.Length);
                zip.Close();
                return buffer;
            }
            catch { return gzBuffer; }
        }

    }
}
