/*
 * Reads one recording through MSDataBase, from a raw file or a compressed copy. If the raw file
 * cannot be opened, the reader switches once to the compressed file: it loads the table from that
 * stream, reads with gzip, and uses a larger cache. Otherwise each query first takes a fresh clone
 * of a shared MSTable and hands it to the base. Every query wraps the base call between StartWork
 * and EndWork, and EndWork puts the cache size back to 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Rennodex.A4MSD.Data.Scans;
using Rennodex.A4MSD.Data.StoreUtils;
using Rennodex.A4MSD.Model.Classes;

namespace Rennodex.A4MSD.Data
{
    public class MSDataRecord : MSDataBase
    {
        private readonly MSTable _table;
        private string _compressedFileName;
        private bool _isCompressed;
        private readonly DeviceMethod _deviceMethod;
        private readonly A4MSDSettings _settings;

        public MSDataRecord(MSTable table, A4MSDSettings settings, DeviceMethod deviceMethod, string rawFileName, string compressedFileName) 
            : base(rawFileName)
        {
            _settings = settings;
            _deviceMethod = deviceMethod;
            _table = table;
            _compressedFileName = compressedFileName;
            // Opening and disposing a stream here forces the fallback to run now. That way
            // _isCompressed is settled before InitRecord checks it.
            using (CreateFileStream())
            {
            }

            InitRecord();
            SetCacheSize(1);
        }

        private void InitRecord()
        {
            // In compressed mode the table loaded from the compressed file stays in place.
            if (_isCompressed)
            {
                return;
            }

            MSTable table;
            // The clone is taken under a lock on the shared table object, and the base gets the
            // copy rather than the live instance.
            lock (_table)
            {
                table = _table.Clone();
            }

            // Runs again at the start of every query, so each query works from a fresh snapshot.
            InitTable(table);
        }

        protected override Stream CreateFileStream()
        {
            try
            {
                return base.CreateFileStream();
            }
            catch (Exception)
            {
                // Only the first failure switches files; any later failure, including one on the
                // compressed file, is rethrown.
                if (!_isCompressed)
                {
                    _isCompressed = true;
                    SetNewFileName(_compressedFileName);
                    var compStream = base.CreateFileStream();
                    var table = MSTableUtils.LoadFromBinStream(compStream);
                    InitTable(table);
                    // The compressed file gets a cache of 40, but EndWork sets it back to 1 after
                    // each query.
                    SetCacheSize(40);
                    return compStream;
                }
                
                throw;
            }
        }

        protected override BinaryReader GetBinaryReader(Stream stream)
        {
            if (!_isCompressed)
            {
                return new MSBinaryReader(stream.GetBuffer());
            }

            // leaveOpen is true, so disposing the gzip stream does not close the underlying file
            // stream.
            return new BinaryReader(new GZipStream(stream, CompressionMode.Decompress, true).GetBuffer());
        }

        #region Need Base Props

        public override DeviceMethod DeviceMethod => _deviceMethod;

        public override A4MSDSettings Settings => _settings;

        public override uint TotalRealCount
        {
            get
            {
                // The count is refreshed from a new table snapshot before the base reads it.
                InitRecord();
                return base.TotalRealCount;
            }
        }

        #endregion

        #region Work with MSD

        private void StartWork()
        {
            InitRecord();
        }

        private void EndWork()
        {
            SetCacheSize(1);
        }

        public override IScan GetScanByTime(float time)
        {
            StartWork();
            var result = base.GetScanByTime(time);
            EndWork();
            return result;
        }

        public override IScan GetScanByIndex(int index)
        {
            StartWork();
            var result = base.GetScanByIndex(index);
            EndWork();
            return result;
        }

        public override IScan GetScanByTime(float time, IList<uint> scanIds)
        {
            StartWork();
            var result = base.GetScanByTime(time, scanIds);
            EndWork();
            return result;
        }

        public override MidScan GetMidScan(float startTime, float endTime)
        {
            StartWork();
            var scan = base.GetMidScan(startTime, endTime);
            EndWork();
            return scan;
        }

        /// <summary>
        /// As an iterator, StartWork runs on the first MoveNext, not at the call. EndWork runs only
        /// if the caller enumerates to the end.
        /// </summary>
        public override IEnumerable<IScan> EnumerateAllScans()
        {
            StartWork();
            foreach (var scan in base.EnumerateAllScans())
            {
                yield return scan;
            }

            EndWork();
        }

        public override IEnumerable<IScan> EnumerateScansByTime(float startTime, float endTime)
        {
            StartWork();
            foreach (var scan in base.EnumerateScansByTime(startTime, endTime))
            {
                yield return scan;
            }

            EndLongWork();
        }

        #endregion
    }
}
