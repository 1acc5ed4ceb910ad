/*
 * Base for recorders that write scans after an in-memory header. The constructor builds the header
 * (segment table, settings, device method), a map from each scan to its classic-mode number and a
 * data size estimate. WriteHeaderTo must run before any scan, and a subclass supplies BinWriter.
 * CheckData is called for each scan and may first write an empty scan to close the previous group.
 * FinishSave closes the last group, disposes the writer and then calls OnFinished.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rennodex.A4MSD.Data.Scans;
using Rennodex.A4MSD.Data.StoreUtils;
using Rennodex.A4MSD.Model.Classes;
using Rennodex.A4MSD.Model.Utils;

namespace Rennodex.A4MSD.Data
{
    public abstract class MSRecordBase
    {
        protected readonly MSTable _table = new MSTable();
        private readonly MemoryStream _headerStream = new();
        /// <summary>
        /// Key is the id from segment and scan index. A negative value marks a scan followed in the
        /// same segment by a scan with the same number; the last scan of such a run stays positive.
        /// </summary>
        protected readonly Dictionary<uint, short> _dicNumScanInClassicMode = new();

        private float _prevTime;
        private ushort _prevNumSegment;
        private ushort _prevNumScanInGroup;
        private short _prevClassicNumber;
        protected Stream _outStream;
        private const uint SegmentSize = 262144;

        protected MSRecordBase(A4MSDSettings settings, DeviceMethod deviceMethod)
        {
            IsCentroid = deviceMethod.IsCentroid;
            CalcHeaderInfo(settings, deviceMethod);
        }

        protected BinaryWriter BinWriter { get; private set; }

        private void CalcHeaderInfo(A4MSDSettings settings, DeviceMethod deviceMethod)
        {
            if (deviceMethod.Segments.Length == 0)
                return;
            uint dataLen = 0;
            var playerData = new MSDataGenerator(deviceMethod);
            for (var i = 0; i < playerData.Segments.Length; i++)
            {
                var s = playerData.Segments[i];
                var segemntLength = 0u;
                var curClasNum = (short)-1;
                for (var j = 0; j < s.Scans.Length; j++)
                {
                    var scan = s.Scans[j];
                    // The top bit is masked off, so the stored number is in 0..32767.
                    short clasNum = (short)(scan.NumScanInClassicMode & 0x7FFF);
                    _dicNumScanInClassicMode[MSDHelper.GetScanId((uint)i, (uint)j)] = clasNum;
                    if (curClasNum == clasNum)
                        _dicNumScanInClassicMode[MSDHelper.GetScanId((uint)i, (uint)(j - 1))] = (short)-clasNum;
                    curClasNum = clasNum;
                    // SIM scans count one point; the others count one point per mass unit, so
                    // 50..550 gives 500.
                    uint arPointCount = scan.IsSim ? 1u : (uint)Math.Round(scan.MaxMass - scan.MinMass);
                    segemntLength += deviceMethod.IsCentroid
                        ? CentroidScan.Size(arPointCount) //centroid
                        : ProfileScan.Size((uint)Math.Ceiling(arPointCount * deviceMethod.SamplesPerMass)); //profile
                }

                // The per-pass length is multiplied by the segment's repeat count.
                dataLen += segemntLength * s.Count;
            }

            _table.UncompressedSegmentLimit = SegmentSize;
            // The two extra slots hold settings and method; data starts at slot 2. Example:
            // 1,000,000 bytes gives ceil(3.81)=4, plus 2, so 6 slots.
            var segmCount = Math.Max(3u, (uint)Math.Ceiling((dataLen) / (double)_table.UncompressedSegmentLimit) + 2);
            
            _table.Segments = new DataSegment[segmCount];
            for (var i = 0; i < segmCount; i++)
                _table.Segments[i] = new DataSegment();

            DataSegment settingsSegment = _table.Segments[0];
            DataSegment methodSegment = _table.Segments[1];
            DataSegment dataSegment = _table.Segments[2];
            _table.DataType = 1;
            // The table goes first so that the recorded positions come after it; entries 0 to 2
            // are then updated in the stream once the positions are known.
            _table.SaveToBinStream(_headerStream);
            settingsSegment.Position = (uint)_headerStream.Position;
            settings.SaveToBinStream(_headerStream);
            methodSegment.Position = (uint)_headerStream.Position;
            deviceMethod.SaveToBinStream(_headerStream);
            dataSegment.Position = (uint)_headerStream.Position;

            _headerStream.UpdateSegmentInStream(settingsSegment, 0);
            _headerStream.UpdateSegmentInStream(methodSegment, 1);
            _headerStream.UpdateSegmentInStream(dataSegment, 2);
            
            // The estimate is the computed scan data plus the header size.
            EstimatedDataLength = dataLen + (uint)_headerStream.Position;
        }

        internal static MSDException WrongTypeRegistartion()
        {
            return new MSDException("Не соотвествие скана заданному методу");
        }

        /// <summary>
        /// Stores the stream as the output that subclasses use for data segments.
        /// </summary>
        protected void WriteHeaderTo(Stream stream)
        {
            _headerStream.Position = 0;
            _headerStream.WriteTo(stream);
            stream.Flush();
            _outStream = stream;
        }

        protected void SetBinWriter(BinaryWriter binWriter)
        {
            BinWriter = binWriter;
        }

        /// <summary>
        /// If the previous scan was marked negative and this scan has a different classic number or
        /// is in another segment, an empty scan is written first to close the unfinished group. An
        /// id missing from the map makes the indexer throw.
        /// </summary>
        protected short CheckData(float time, ushort numSegment, ushort numScanInGroup)
        {
            var id = MSDHelper.GetScanId(numSegment, numScanInGroup);
            _ = _dicNumScanInClassicMode.ContainsKey(id);
            short clasNumScan = _dicNumScanInClassicMode[id];
            if (_prevClassicNumber < 0 && (Math.Abs(_prevClassicNumber) != Math.Abs(clasNumScan) || numSegment != _prevNumSegment))
                WriteFake();
            _prevTime = time;
            _prevNumSegment = numSegment;
            _prevNumScanInGroup = numScanInGroup;
            _prevClassicNumber = clasNumScan;
            return clasNumScan;
        }

        private void WriteFake()
        {
            // The empty scan repeats the previous scan's time, segment and index, but with a
            // positive number and zero points; the profile layout has one extra float before the
            // count, written as 0.
            BinWriter.WriteScanInfo(_prevTime, _prevNumSegment, _prevNumScanInGroup, Math.Abs(_prevClassicNumber));
            if (!IsCentroid)
                BinWriter.Write(0.0f);
            BinWriter.WriteCount(0);
            FinishScan();
        }

        protected void FinishScan()
        {
            BinWriter.Flush();
            // Count includes the empty closing scans.
            Count++;
        }

        protected virtual void OnFinished()
        {
        }

        public void FinishSave()
        {
            if (BinWriter != null)
            {
                // A recording that ends on a negative scan still gets its closing scan.
                if (_prevClassicNumber < 0)
                    WriteFake();
                BinWriter.Dispose();
            }

            OnFinished();
        }

        public int Count { get; private set; }
        public bool IsCentroid { get; private set; }
        public uint EstimatedDataLength { get; private set; }
        /// <summary>
        /// Needs a writer; after it is cleared, reading this throws.
        /// </summary>
        public uint DataLength => (uint)BinWriter.BaseStream.Position;
    }
}
