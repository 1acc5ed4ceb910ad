/*
 * Stores the MSD data of one chromatogram in its msd_scans subfolder: JSON metadata in meta.data,
 * and binary scans appended to scans.data or sims.data according to the method scan's IsSim flag.
 * Both data files are opened at construction, positioned at their end and kept open until Dispose.
 * Writes and reads lock _sync. Scans written through this instance are also kept in lists, and
 * ReadScan returns the scans list when it exists instead of parsing the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Analytic4.Model;
using System.IO;
using Rennodex.A4MSD.Data.Scans;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.MSD;

namespace Rennodex.Panel.Instrument.Aggregator
{
    class MsdScanFileWriter41 : IDisposable
    {
        public const string MsdDataSubFolder = "msd_scans";
        public const string ScanDataFileName = "meta.data";
        public const string ScansFileName = "scans.data";
        public const string SimsFileName = "sims.data";
        private readonly object _sync = new object();

        private readonly string _directory;
        private FileStream _scansFile;
        private FileStream _simsFile;
        private WriterWrapper _scansWrapper;
        private WriterWrapper _simsWrapper;

        private List<A4ScanV41Serializable> _scans;
        private List<A4ScanV41Serializable> _sims;
        /// <summary>
        /// Cached metadata; WriteMsScanData clears it so the next ReadScanData loads the file
        /// again.
        /// </summary>
        private A4MSDataV41Ex _data;

        public MsdScanFileWriter41(string chromatogramDir)
        {
            _directory = Path.Combine(chromatogramDir, MsdDataSubFolder);
            CreateScansFile();
        }

        public static bool IsMsDataExists(string chromatogramDir)
        {
            var directory = Path.Combine(chromatogramDir, MsdDataSubFolder);
            return Directory.Exists(directory);
        }

        public void WriteMsScanData(A4MSDataV41Ex msData)
        {
            lock (_sync)
            {
                _data = null;
                var msdFile = Path.Combine(_directory, ScanDataFileName);
                msData.JsonSerializeToFile(msdFile);
            }
        }

        public A4MSDataV41Ex ReadScanData()
        {
            lock (_sync)
            {
                // Callers share this cached instance, so changes they make to it are seen by later
                // reads until the next write clears it.
                if (_data != null)
                    return _data;
                var msdFile = Path.Combine(_directory, ScanDataFileName);
                if (!File.Exists(msdFile))
                    return null;
                _data = Serializer.JsonDeserializeFromFile<A4MSDataV41Ex>(msdFile);
                return _data;
            }
        }

        /// <summary>
        /// scanMod runs before serialization, so its changes reach both the file and the in-memory
        /// list.
        /// </summary>
        public void WriteScan(IScan scan, MethodScan methodScan, Action<A4ScanV41Serializable> scanMod)
        {
            lock (_sync)
            {
                var isSim = methodScan.IsSim;
                var a4scan = ToA4Scan(scan);
                if (scanMod != null)
                    scanMod(a4scan);
                a4scan.Serialize(isSim ? _simsWrapper : _scansWrapper);
                if (isSim)
                {
                    if (_sims == null)
                        _sims = new List<A4ScanV41Serializable>();
                    _sims.Add(a4scan);
                }
                else
                {
                    if (_scans == null)
                        _scans = new List<A4ScanV41Serializable>();
                    _scans.Add(a4scan);
                }
            }
        }

        /// <summary>
        /// Each element of ArX and ArY is cast to double; the scalar fields are copied as they are.
        /// </summary>
        public static A4ScanV41Serializable ToA4Scan(IScan scan)
        {
            return new A4ScanV41Serializable
            {
                arX = scan.ArX.Select(d => (double) d).ToArray(),
                arY = scan.ArY.Select(d => (double) d).ToArray(),
                number = scan.Number,
                beginTime = scan.BeginTime,
                numSegment = scan.NumSegment,
                numScanInGroup = scan.NumScanInGroup,
            };
        }

        private void CreateScansFile()
        {
            if (!Directory.Exists(_directory))
                Directory.CreateDirectory(_directory);

            var scansFile = Path.Combine(_directory, ScansFileName);
            // OpenOrCreate with no truncation: existing content stays, and writing continues
            // at its end.
            _scansFile = new FileStream(scansFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            _scansFile.Seek(0, SeekOrigin.End);
            _scansWrapper = new WriterWrapper(_scansFile, "", (ReverseFlag) 0xffff);

            scansFile = Path.Combine(_directory, SimsFileName);
            _simsFile = new FileStream(scansFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            _simsFile.Seek(0, SeekOrigin.End);
            _simsWrapper = new WriterWrapper(_simsFile, "", (ReverseFlag) 0xffff);
        }

        public void Dispose()
        {
            _scansFile.Dispose();
            _simsFile.Dispose();
        }

        /// <summary>
        /// Parses whole scans from position to the end of the stream. The lock is taken again here,
        /// which Monitor allows for the thread that already holds it in ReadScan.
        /// </summary>
        A4ScanV41Serializable[] Read(Stream stream, ref int position)
        {
            lock (_sync)
            {
                var oldPos = stream.Position;

                var scans = new List<A4ScanV41Serializable>();

                var reader = new ReaderWrapper(stream, "", (ReverseFlag) 0xffff);
                stream.Position = position;

                while (stream.Position < stream.Length)
                {
                    var scan = new A4ScanV41Serializable();
                    scan.Serialize(reader);
                    scans.Add(scan);
                }

                // Restoring the position keeps later WriteScan calls appending at the end of the
                // shared stream rather than where reading stopped.
                stream.Position = oldPos;

                return scans.ToArray();
            }
        }

        public A4ScanV41Serializable[] ReadScan(ref int position)
        {
            lock (_sync)
            {
                // The list exists after any scan write in this instance. Otherwise the file is
                // parsed and its contents cached, so later writes add to that list. Example: with
                // 3 scans on disk, the first call parses 3, and after one more write the next call
                // returns 4 without reading the file.
                var s = _scans?.ToArray();
                if (s == null)
                {
                    s = (_scans = Read(_scansFile, ref position).ToList()).ToArray();
                }

                return s;
            }
        }

        public A4ScanV41Serializable[] ReadSim(ref int position)
        {
            // Always parses the file; the _sims list is not consulted.
            return Read(_simsFile, ref position);
        }
    }
}
