/*
 * Writes scans into gzip-compressed data segments that follow the header, and fills in the
 * header's segment table as it goes. Call BeginSave, then Append calls that match the method type,
 * then FinishSave. A segment opens on the first scan after the previous one closed. It closes once
 * its uncompressed size reaches the table limit after a complete scan. OnFinished closes the open
 * segment and rewrites the table at the start of the output.
 */
using System.IO;
using System.IO.Compression;
using Rennodex.A4MSD.Data.Scans;
using Rennodex.A4MSD.Data.StoreUtils;
using Rennodex.A4MSD.Model.Classes;

namespace Rennodex.A4MSD.Data
{
    public class MSRecordCompressed : MSRecordBase, IMSRecord
    {
        private uint _curRawScansCount;
        private uint _curRealScansCount;
        private uint _curSegementSize;
        private uint _curSegmentNumber;
        private float _lastScanTime;
        private Stream _buffer;

        public MSRecordCompressed(A4MSDSettings settings, DeviceMethod deviceMethod) : base(settings, deviceMethod)
        {
            // StartDataSegment increments before use, so the first data segment takes slot 2.
            _curSegmentNumber = 1; //0 for header
        }

        public uint CurSegementSize => _curSegementSize;

        private DataSegment CurrentSegment => _table.Segments[_curSegmentNumber];

        private void StartDataSegment(float beginTime)
        {
            _curSegmentNumber += 1;
            var seg = CurrentSegment;
            seg.Position = (uint)_outStream.Position;
            seg.StartTime = beginTime;
            // leaveOpen is true, so disposing the compressor leaves the output open for later
            // segments and the final table.
            _buffer = new GZipStream(_outStream, CompressionMode.Compress, true).GetBuffer();
            // The no-flush writer keeps the per-scan FinishScan from flushing the compressor on
            // every scan.
            SetBinWriter(new MSBinaryWriterNoFlush(_buffer));
        }

        private void ChekForStart(float time)
        {
            // A null writer means no segment is open: either the first scan or a scan after
            // FinishDataSegment.
            if (BinWriter is null)
            {
                _curSegementSize = 0;
                _curRawScansCount = 0;
                _curRealScansCount = 0;
                _lastScanTime = 0;
                StartDataSegment(time);
            }

            _lastScanTime = time;
        }

        private void FinishDataSegment()
        {
            var binWriter = BinWriter;
            if (binWriter != null)
            {
                var seg = CurrentSegment;
                seg.EndTime = _lastScanTime;
                seg.RawCount = _curRawScansCount;
                seg.RealCount = _curRealScansCount;
                // The writer is cleared before disposal, so the next scan opens a new segment.
                SetBinWriter(null);
                binWriter.Dispose();
                _buffer.Dispose();
                _buffer = null;
            }
        }

        private void CheckForEndSegment()
        {
            // The last slot never closes early, because the slot count is fixed. With 6 slots,
            // slots 2 to 4 split at the limit and slot 5 takes the rest.
            if (_curSegementSize >= _table.UncompressedSegmentLimit && (_curSegmentNumber < _table.Segments.Length - 1))
                FinishDataSegment();
        }

        protected override void OnFinished()
        {
            FinishDataSegment();
            // The output must be seekable, because the table is rewritten with the final
            // positions, times and counts.
            _outStream.Position = 0;
            _table.SaveToBinStream(_outStream);
            _outStream.Dispose();
            _outStream = null;
        }

        public void BeginSave(Stream stream)
        {
            WriteHeaderTo(stream);
        }

        public void AppendCentroidScan(float time, ushort numSegment, ushort numScanInGroup, float[] values,
            float[] masses)
        {
            if (!IsCentroid)
                throw WrongTypeRegistartion();
            // A segment is opened before CheckData, so any empty closing scan lands in an open
            // segment.
            ChekForStart(time);
            var className = CheckData(time, numSegment, numScanInGroup);
            BinWriter.WriteScanInfo(time, numSegment, numScanInGroup, className);
            BinWriter.WriteCentroidData(values, masses);
            FinishScan();
            _curRawScansCount++;
            // Only this scan's size is added; empty closing scans are not counted.
            _curSegementSize += CentroidScan.Size((uint)values.Length);
            // Scans numbered zero or below are not counted as real and never close a segment, so a
            // negative group and its closing scan stay in one segment.
            if (className <= 0)
                return;
            
            _curRealScansCount++;
            CheckForEndSegment();
        }
        
        public void AppendProfileScan(float time, float samplesPerMass, float startMass, ushort numSegment, ushort numScanInGroup, float[] values)
        {
            if (IsCentroid)
                throw WrongTypeRegistartion();
            ChekForStart(time);
            var className = CheckData(time, numSegment, numScanInGroup);
            BinWriter.WriteScanInfo(time, numSegment, numScanInGroup, className);
            BinWriter.WriteProfileData(samplesPerMass, startMass, values);
            FinishScan();
            _curRawScansCount++;
            _curSegementSize += ProfileScan.Size((uint)values.Length);
            if (className <= 0)
                return;
            
            _curRealScansCount++;
            CheckForEndSegment();
        }
    }
}
