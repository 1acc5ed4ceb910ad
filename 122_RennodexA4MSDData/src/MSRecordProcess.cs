/*
 * Copies a recorded file into a new compressed file scan by scan as the raw scan count grows.
 * Meanwhile a second table keeps the copied segments' positions in the source, so readers can view
 * the copied part. The constructor copies table, settings and method and places the reader at the
 * data. SetRawCount drives the copying and yields merged scans. Finish writes the final table and
 * closes both files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Rennodex.A4MSD.Data.Scans;
using Rennodex.A4MSD.Data.StoreUtils;
using Rennodex.A4MSD.Model.Classes;

namespace Rennodex.A4MSD.Data
{
    /// <summary>
    /// Этот класс предназначен для копирования данных "на лету" с возможностью 
    /// собственного чтения скопированной часть данных из промежуточного файла
    /// Такой подход нужен при необходимости одновременного копирования и просмотра
    /// уже загруженных данных
    /// </summary>
    public class MSRecordProcess : IDisposable
    {
        private readonly string _sourceFileName;
        private readonly string _destFileName;
        private readonly MSTable _readTable;
        private int _rawScanProcessed;
        private Stream _inStream;
        private Stream _outStream;
        private readonly MSTable _table;
        private readonly A4MSDSettings _settings;
        private readonly DeviceMethod _deviceMethod;
        private MSBinaryWriter _binWriter;
        private Stream _buffer;
        private readonly BinaryReader _binReader;
        private uint _curRawScansCount;
        private uint _curRealScansCount;
        private uint _curSegementSize;
        private uint _curSegmentNumber;
        private float _lastScanTime;
        private readonly List<IScan> _buf;
        private int _scanNumber;

        public MSRecordProcess(string sourceFileName, string destFileName)
        {
            _sourceFileName = sourceFileName;
            _destFileName = destFileName;
            // ReadWrite sharing lets another writer keep appending to the source while it is read.
            var inStream = _inStream = new FileStream(sourceFileName, FileMode.Open, FileAccess.Read,
                FileShare.ReadWrite);
            // Read sharing lets others open the destination while it is written.
            _outStream = new FileStream(destFileName, FileMode.Create, FileAccess.Write, FileShare.Read);
            _table = MSTableUtils.LoadFromBinStream(inStream);
            // The source table is written here to reserve its place; Finish overwrites it with the
            // destination positions.
            _table.SaveToBinStream(_outStream);
            inStream.Position = _table.SettingsPosition;
            _settings = MSDSettingsUtils.LoadFromBinStream(inStream);
            _settings.SaveToBinStream(_outStream);
            inStream.Position = _table.DeviceMethodPosition;
            _deviceMethod = MSMethodUtils.LoadFromBinStream(inStream);
            _deviceMethod.SaveToBinStream(_outStream);
            inStream.Position = _table.DataPosition;
            _outStream.Flush();
            _curSegmentNumber = 1; //0 for header
            _binReader = new BinaryReader(inStream);
            _rawScanProcessed = 0;
            // _readTable holds positions in the source, while _table holds positions in the
            // destination.
            _readTable = _table.Clone();
            _buf = new List<IScan>(10);
            _scanNumber = 0;
        }

        public string DestFileName => _destFileName;

        public IMSData GetMSData()
        {
            // While copying, data is served from the source through the read table; after Finish
            // it is loaded from the destination.
            if (_inStream != null)
            {
                return new MSDataRecord(_readTable, _settings, _deviceMethod, _sourceFileName, _destFileName);
            }

            return MSDataUtils.LoadFromFile(_destFileName, null);
        }


        public uint CurSegementSize => _curSegementSize;

        private DataSegment CurrentSegment => _table.Segments[_curSegmentNumber];
        private DataSegment CurrentReadSegment => _readTable.Segments[_curSegmentNumber];

        private void StartDataSegment(float beginTime, uint inStreamPosition)
        {
            _curSegmentNumber += 1;

            DataSegment seg = CurrentSegment;
            seg.Position = (uint)_outStream.Position;
            seg.StartTime = beginTime;
            // Readers given _readTable by GetMSData may use it at the same time, so it is changed
            // only under a lock on it.
            lock (_readTable)
            {
                DataSegment segRead = CurrentReadSegment;
                segRead.Position = inStreamPosition;
                segRead.StartTime = beginTime;
            }

            _buffer = new GZipStream(_outStream, CompressionMode.Compress, true).GetBuffer();
            _binWriter = new MSBinaryWriter(_buffer);
        }

        private void FinishDataSegment()
        {
            var binWriter = _binWriter;
            if (binWriter != null)
            {
                var seg = CurrentSegment;
                seg.EndTime = _lastScanTime;
                seg.RawCount = _curRawScansCount;
                seg.RealCount = _curRealScansCount;
                _binWriter = null;
                binWriter.Dispose();
                _buffer.Dispose();
                _buffer = null;
            }
        }

        /// <summary>
        /// Lazy: scans are copied only while the result is enumerated. Raw numbers -3,3,4,-5,5 with
        /// newCount 5 yield three merged scans.
        /// </summary>
        public IEnumerable<IScan> SetRawCount(int newCount)
        {
            while (_rawScanProcessed < newCount)
            {
                var scan = CopyNextScan();
                if (scan != null)
                    yield return scan;
            }
        }

        private IScan CopyNextScan()
        {
            var curRes = _deviceMethod.IsCentroid
                    ? (IScan)CopyNextCentroidScan()
                    : CopyNextProfileScan();
            // Each raw scan is buffered until a positive classic number completes the group.
            _buf.Add(curRes);
            _curRawScansCount += 1;
            if (curRes.NumScanInClassicMode > 0)
            {
                // The group is merged from its buffered parts, their total point count, a running
                // scan number and the first part's begin time.
                curRes = StoredSegment.Merge(_buf, _buf.Count, _buf.Sum(a => a.ArY.Length), _scanNumber++,
                    _buf[0].BeginTime);
                _buf.Clear();
                _curRealScansCount += 1;
                lock (_readTable)
                {
                    // The read segment's end time and counts change only after complete scans, so
                    // readers see only whole scans.
                    var readSegment = CurrentReadSegment;
                    readSegment.EndTime = _lastScanTime;
                    readSegment.RawCount = _curRawScansCount;
                    readSegment.RealCount = _curRealScansCount;
                }

                // As in MSRecordCompressed, a segment closes only after a complete scan and never
                // in the last slot.
                if (_curSegementSize >= _table.UncompressedSegmentLimit &&
                    (_curSegmentNumber < _table.Segments.Length - 1))
                    FinishDataSegment();
            }
            else
                curRes = null;

            _rawScanProcessed += 1;
            return curRes;
        }

        private void ChekForStart(float time, uint inStreamPosition)
        {
            if (_binWriter is null)
            {
                _curSegementSize = 0;
                _curRawScansCount = 0;
                _curRealScansCount = 0;
                _lastScanTime = 0;
                StartDataSegment(time, inStreamPosition);
            }

            _lastScanTime = time;
        }

        private CentroidScan CopyNextCentroidScan()
        {
            // The position is taken before the read, so a new read segment starts at its first
            // scan's offset in the source.
            var curPosition = (uint)_inStream.Position;
            var res = _binReader.ReadCentroid();
            ChekForStart(res.BeginTime, curPosition);
            _curSegementSize += CentroidScan.Size((uint)res.Count);
            _binWriter.WriteCentroid(res);
            return res;
        }

        private ProfileScan CopyNextProfileScan()
        {
            var curPosition = (uint)_inStream.Position;
            var res = _binReader.ReadProfile();
            ChekForStart(res.BeginTime, curPosition);
            _curSegementSize += ProfileScan.Size((uint)res.Count);
            _binWriter.WriteProfile(res);
            return res;
        }

        public void Finish()
        {
            // The null check makes repeated calls do nothing; the lock serializes concurrent
            // callers.
            lock (this)
            {
                if (_outStream != null)
                {
                    FinishDataSegment();
                    // The destination table is rewritten at the start with the final segment data.
                    _outStream.Position = 0;
                    _table.SaveToBinStream(_outStream);
                    _outStream.Dispose();
                    _inStream.Dispose();
                    _outStream = null;
                    _inStream = null;
                }
            }
        }

        public void Dispose()
        {
            Finish();
        }
    }
}
