/*
 * Writes scan data to a stream: settings first, then a fixed header followed by the method text,
 * then a collection to which scans are appended one by one. MsdScanWriter owns the stream and its
 * collection writer and disposes both, the collection writer first. MsdScanFileWriter only opens a
 * FileStream, either at a caller-given path or at a timestamped name inside a temporary folder,
 * and passes it to an MsdScanWriter. Disposing MsdScanFileWriter closes the writer and then
 * deletes the contents of that folder.
 */
using System;
using System.IO;
using Rennodex.MSD.Settings;

namespace Rennodex.MSD.SavedData
{
    public class MsdScanFileWriter : IDisposable
    {
        private readonly MsdScanWriter _scanWriter;

        public MsdScanFileWriter(MSDSettings settings, string tempPath, string methodText)
        {
            // Must be set before MsdFileName is read on the next line, because the name is built
            // inside this folder.
            TempFolder = tempPath;
            _scanWriter = new MsdScanWriter(new FileStream(MsdFileName, FileMode.Create, FileAccess.Write, FileShare.Read), settings, methodText, false);
        }

        /// <summary>
        /// This constructor leaves TempFolder null, so the cleanup on Dispose throws inside its own
        /// try and deletes nothing.
        /// </summary>
        public MsdScanFileWriter(string fileName, MSDSettings settings, string methodText, bool compress)
        {
            _scanWriter = new MsdScanWriter(new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Read), settings, methodText, compress);
        }

        /// <summary>
        /// Запись скана
        /// </summary>
        public MsdScanWriter Writer
        {
            get { return _scanWriter; }
        }

        private string _fileName;

        /// <summary>
        /// Имя результирующего файла
        /// </summary>
        public string MsdFileName
        {
            get
            {
                // Computed once and cached, so later reads return the name of the file the
                // constructor created.
                if (_fileName != null) return _fileName;

                try
                {
                    var date = DateTime.Now;
                    // If a file for the current second exists, the name for the next second is
                    // tried, repeating until a free one is found.
                    while (true)
                    {
                        // Invariant culture keeps the name format the same under any locale.
                        var fileName = Path.Combine(TempFolder, string.Format("msd[{0}].{1}", date.ToString("yyyy-MM-dd HH-mm-ss", System.Globalization.CultureInfo.InvariantCulture), "tmp"));
                        if (!File.Exists(fileName))
                        {
                            _fileName = fileName;
                            break;
                        }
                        date = date.AddSeconds(1);
                    }
                }
                catch
                {
                    // Any failure here, such as a null or invalid TempFolder, falls back to a
                    // system temporary file name.
                    _fileName = Path.GetTempFileName();
                }
                return _fileName;
            }
        }

        private string TempFolder { get; set; }

        public void ClearTempDirectory()
        {
            // An exception from any single file, such as one still open, silently stops the whole
            // cleanup.
            try
            {
                // Skips cleanup when TempFolder is the system temp path; the match is on the exact
                // string, ignoring case, including the trailing separator Path.GetTempPath
                // returns.
                if (string.Equals(TempFolder, Path.GetTempPath(), StringComparison.InvariantCultureIgnoreCase)) return;
                // ReSharper disable AssignNullToNotNullAttribute
                foreach (var fileName in Directory.EnumerateFiles(TempFolder, "*", SearchOption.AllDirectories))
                    File.Delete(fileName);
                // Non-recursive Directory.Delete fails on a directory that still holds
                // subdirectories, and that failure is ignored.
                foreach (var dir in Directory.EnumerateDirectories(TempFolder))
                {
                    try
                    {
                        Directory.Delete(dir);
                    }
                    catch
                    {
                    }
                }
                // ReSharper restore AssignNullToNotNullAttribute
            }
            catch
            {
            }
        }

        public void Dispose()
        {
            // The writer is closed first; a file created by the first constructor lies inside
            // TempFolder and is deleted by the cleanup that follows.
            _scanWriter.Dispose();
            ClearTempDirectory();
        }
    }

    /// <summary>
    /// Запись данных спектра
    /// </summary>
    public class MsdScanWriter : IDisposable
    {
        private readonly Stream _stream;
        private readonly LargeCollectionWriter _collectionWriter;

        public MsdScanWriter(Stream stream, MSDSettings settings, string methodText, bool compress)
        {
            _stream = stream;
            // The order fixes the file layout: settings, then header and method text, and the
            // collection writer is created only after both are written.
            WriteSettings(settings);
            WriteHeader(methodText);
            _collectionWriter = new LargeCollectionWriter(stream, 0, null, compress, 512);
        }

        private void WriteSettings(MSDSettings settings)
        {
            settings.Save(_stream);
        }

        private static readonly byte[] Header = { (byte)'M', (byte)'A', (byte)'-', (byte)'S', (byte)'F', (byte)'I' };
        private void WriteHeader(string methodText)
        {
            _stream.Write(Header, 0, Header.Length);
            _stream.WriteString(methodText);
        }

        /// <summary>
        /// Запись центрированного спектра
        /// </summary>
        public void WriteCentroid(float beginTime, float[] arY, float[] arX, ushort numScanInGroup, ushort numSegment)
        {
            // Centroid scans store explicit X values; WriteProfile below stores a start mass and
            // interval instead.
            var scan = new MSDCentroidScan();
            scan.Setup(beginTime, arY, arX, numScanInGroup, numSegment);
            _collectionWriter.Append(scan);
        }

        /// <summary>
        /// Запись линейного спектра
        /// </summary>
        public void WriteProfile(float startMass, double interval, float beginTime, float[] arY, ushort numScanInGroup, ushort numSegment)
        {
            var scan = new MSDScan();
            scan.Setup(startMass, interval, beginTime, arY, numScanInGroup, numSegment);
            _collectionWriter.Append(scan);
        }

        public void Dispose()
        {
            // The collection writer was built on _stream, so it is disposed before the stream is
            // closed.
            _collectionWriter.Dispose();
            _stream.Dispose();
        }
    }
}
