/*
 * Reads scan files written in an older layout. The constructor reads settings from the start of
 * the file, steps past an optional text-method block to find where scan data begins, and builds a
 * map for grouping scans. On first access, Scans opens the file again and decompresses the data
 * with gzip. It reads profile or centroid records until a read fails, then merges consecutive
 * records into combined scans: by the grouping map, or by the TSimChina rule. The lookup and
 * enumeration methods all work on that cached array through MSDataBase's static helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Rennodex.A4MSD.Data.Scans;
using Rennodex.A4MSD.Data.StoreUtils;
using Rennodex.A4MSD.Model.Classes;
using Rennodex.A4MSD.Model.Classes.Modes;
using Rennodex.A4MSD.Model.Utils;

namespace Rennodex.A4MSD.Data
{
    public class MSDataOld : IMSData
    {
        /// <summary>
        /// Maps the id of each elementary-scan position to the id of the classic scan it belongs
        /// to. It stays null in TSimChina mode, which does not use it.
        /// </summary>
        private Dictionary<uint, uint> _group;
        /// <summary>
        /// Capacity of the merge buffer; a group must fit in it.
        /// </summary>
        private int _maxGroupSize;

        private readonly long _startScanPosition;

        private IScan[] _scans;
        private readonly A4MSDSettings _settings;
        private readonly DeviceMethod _deviceMethod;
        private DeviceScan[] _deviceScans;

        public MSDataOld(string fileName)
        {
            Provider = fileName;
            // Opened with FileShare.ReadWrite, so reading works while another handle has the file
            // open for writing.
            using var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            _settings = MSDSettingsUtilsOld.LoadFromStream(stream);
            // Must follow the settings load, because it starts from where that read left the
            // stream.
            _startScanPosition = ScipTextMethod(stream);
            _deviceMethod = _settings.ToDeviceMethod();
            CreateDictionary();
        }

        private void CreateDictionary()
        {
            if (_settings.ModeType == ModeType.TSimChina)
            {
                _maxGroupSize = _settings.TSimChinaMode.Scans.Length + 1;
                return;
            }

            _maxGroupSize = 0;
            _group = new Dictionary<uint, uint>();
            var segments = ModeConverter.GetClassicSegments(_settings, double.MaxValue, null);
            for (uint i = 0; i < segments.Length; i++)
            {
                var segment = segments[i];
                // Counts elementary scans across the whole segment. If scan 0 has 2 elementary
                // scans and scan 1 has 3, positions 0–1 map to scan 0 and positions 2–4 map to
                // scan 1.
                uint numScanInGroup = 0;
                for (uint j = 0; j < segment.Scans.Length; j++)
                {
                    var scan = segment.Scans[j];
                    var scanId = MSDHelper.GetScanId(i, j);
                    // Sets the buffer capacity from the largest elementary-scan count found.
                    _maxGroupSize = Math.Max(scan.ElementaryScans.Length, _maxGroupSize);
                    for (uint k = 0; k < scan.ElementaryScans.Length; k++)
                    {
                        _group[MSDHelper.GetScanId(i, numScanInGroup++)] = scanId;
                    }
                }
            }
        }

        public static bool CheckTextMethodHeader(Stream stream)
        {
            // All stops at the first mismatch, so the stream may be partly advanced afterwards;
            // ScipTextMethod resets it.
            return TextMethodHeader.All(b => stream.ReadUByte() == b);
        }

        /// <summary>
        /// Returns where scan data starts. This is the current position if no header is present, or
        /// the end of the text block if one is. The stream is not moved past the block.
        /// </summary>
        private long ScipTextMethod(Stream stream)
        {
            var pos = stream.Position;
            if (!CheckTextMethodHeader(stream))
            {
                stream.Position = pos;
                return pos;
            }

            var numBytes = stream.ReadInt();
            // The stored count is doubled, so each counted unit takes two bytes; 100 gives 200
            // bytes.
            return stream.Position + (numBytes << 1);
        }

        private IScan[] LoadScans()
        {
            using var stream = new FileStream(Provider, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            // A file that ends before the data start yields no scans.
            if (stream.Length < _startScanPosition)
            {
                return new IScan[] { };
            }

            stream.Position = _startScanPosition;

            using var zipStream = new GZipStream(stream, CompressionMode.Decompress);
            using var buffer = zipStream.GetBuffer();
            using var reader = new BinaryReader(buffer);
            reader.ReadInt32(); //reserved
            // Both readers are lazy. The ToArray below drives the reading, and it happens while
            // the streams are still open.
            var scans = _deviceMethod.IsCentroid ? LoadCentroidScans(reader) : LoadProfileScans(reader);
            // The number handed to CompileChinaScans is 1 with UseTik and 0 without. It is how
            // many leading scans of each group pass through unmerged.
            return (Settings.ModeType == ModeType.TSimChina
                ? CompileChinaScans(scans, Settings.TSimChinaMode.UseTik ? 1 : 0)
                : CompileScans(scans)).ToArray();
        }

        private IEnumerable<IScan> CompileChinaScans(IEnumerable<IScan> scans, int simNumber)
        {
            var buf = new IScan[_maxGroupSize];
            var bufSize = 0;
            var totalCount = 0;
            uint lastSegment = 0;
            uint lastNumScan = 0;
            var numScan = 0;
            var comparer = new ScanComparer();
            var beginTime = float.MaxValue;
            foreach (var scan in scans)
            {
                // A group ends when the segment changes or NumScanInGroup stops increasing, which
                // means a new cycle has begun.
                if (scan.NumSegment != lastSegment || lastNumScan >= scan.NumScanInGroup)
                {
                    if (bufSize > 0)
                    {
                        // The buffered scans are ordered by their first mass before merging. The
                        // first one is then marked with the classic-mode number simNumber + 1.
                        Array.Sort(buf, 0, bufSize, comparer);
                        buf[0].NumScanInClassicMode = (short)(simNumber + 1);
                        yield return StoredSegment.Merge(buf, bufSize, totalCount, numScan++, beginTime);
                        beginTime = float.MaxValue;
                        bufSize = 0;
                        totalCount = 0;
                    }
                }

                // With UseTik, scan 0 of each group is yielded on its own and numbered first. Its
                // group's remaining scans are merged once the next group begins, and take the next
                // number.
                if (scan.NumScanInGroup < simNumber)
                {
                    scan.Number = numScan++;
                    scan.NumScanInClassicMode = (short)(scan.NumScanInGroup + 1);
                    yield return scan;
                }
                else
                {
                    buf[bufSize++] = scan;
                    // Starting at float.MaxValue lets Min keep the earliest begin time in the
                    // buffer.
                    beginTime = Math.Min(beginTime, scan.BeginTime);
                    totalCount += scan.Count;
                }

                lastNumScan = scan.NumScanInGroup;
                lastSegment = scan.NumSegment;
            }

            if (bufSize > 0)
            {
                Array.Sort(buf, 0, bufSize, comparer);
                buf[0].NumScanInClassicMode = (short)(simNumber + 1);
                // The last group is flushed after the loop, since no later scan closes it.
                yield return StoredSegment.Merge(buf, bufSize, totalCount, numScan, beginTime);
            }
        }

        private IEnumerable<IScan> CompileScans(IEnumerable<IScan> scans)
        {
            var buf = new IScan[_maxGroupSize];
            var bufSize = 0;
            var totalCount = 0;
            uint curGroupId = 0;
            var lastScan = 0u;
            var numScan = 0;
            foreach (var scan in scans)
            {
                var scanId = scan.GetScanId();
                // The Dictionary indexer throws KeyNotFoundException for an id that is not in the
                // map.
                var groupId = _group[scanId];
                // A group ends when the group id changes or the scan id does not rise. On the
                // first scan bufSize is still 0, so nothing is yielded.
                if (groupId != curGroupId || lastScan >= scanId)
                {
                    if (bufSize > 0)
                    {
                        // A merged scan takes the begin time of its first buffered record.
                        yield return StoredSegment.Merge(buf, bufSize, totalCount, numScan++, buf[0].BeginTime);
                        bufSize = 0;
                        totalCount = 0;
                    }
                }

                curGroupId = groupId;
                lastScan = scanId;
                buf[bufSize++] = scan;
                totalCount += scan.Count;
            }

            if (bufSize > 0)
            {
                yield return StoredSegment.Merge(buf, bufSize, totalCount, numScan, buf[0].BeginTime);
            }
        }

        private IEnumerable<IScan> LoadProfileScans(BinaryReader reader)
        {
            var number = 0;
            while (true)
            {
                var scan = new ProfileScan();
                try
                {
                    // Profile record layout: time, position in group, segment, start mass, mass
                    // step, value count, then that many floats.
                    scan.BeginTime = reader.ReadSingle();
                    scan.NumScanInGroup = reader.ReadUInt16();
                    scan.NumSegment = reader.ReadUInt16();
                    scan.StartMass = reader.ReadSingle();
                    // The file stores the mass per sample, and its reciprocal is samples per mass;
                    // 0.1 gives 10.
                    var step = 1 / reader.ReadDouble();
                    // Для моделей V и A step может немного отличаться от целого числа
                    // например, 3.0000001039418005.
                    scan.SamplesPerMass = (float)Math.Round(step);
                    var size = reader.ReadInt32();
                    scan.ArY = new float[size];
                    for (var j = 0; j < size; j++)
                    {
                        scan.ArY[j] = reader.ReadSingle();
                    }

                    // The number is assigned only after the whole record has been read.
                    scan.Number = number++;
                }
                catch (Exception)
                {
                    // Any read failure ends the stream of scans, including running past the end. A
                    // record cut short at the end is dropped.
                    break;
                }

                yield return scan;
            }
        }

        private IEnumerable<IScan> LoadCentroidScans(BinaryReader reader)
        {
            var number = 0;
            while (true)
            {
                var scan = new CentroidScan();
                try
                {
                    // Centroid record layout: time, position in group, segment, two unused floats,
                    // a point count, then one value and one mass per point.
                    scan.BeginTime = reader.ReadSingle();

                    scan.NumScanInGroup = reader.ReadUInt16();
                    scan.NumSegment = reader.ReadUInt16();
                    scan.Number = number++;

                    // StartMass & EndMass - не используется, т.к как спектральный шаг не обязательно равен 1
                    reader.ReadSingle();
                    reader.ReadSingle();

                    scan.Count = reader.ReadInt32();
                    scan.ArX = new float[scan.Count];
                    scan.ArY = new float[scan.Count];
                    for (var j = 0; j < scan.Count; j++)
                    {
                        scan.ArY[j] = reader.ReadSingle();
                        scan.ArX[j] = reader.ReadSingle();
                    }

                    // Для чесности сразу подсчитаем StartMass и EndMass
                    scan.CalcStartEndMass();
                }
                catch (Exception)
                {
                    break;
                }

                yield return scan;
            }
        }

        #region Readonly Props

        /// <summary>
        /// Loaded on first use and then reused for every query.
        /// </summary>
        protected IScan[] Scans => _scans ?? (_scans = LoadScans());

        public A4MSDSettings Settings => _settings;

        public DeviceMethod DeviceMethod => _deviceMethod;

        /// <summary>
        /// Device scans of all segments, in segment order, flattened into one array.
        /// </summary>
        public DeviceScan[] DeviceScans => _deviceScans ?? (_deviceScans =
            DeviceMethod.Segments.SelectMany(a => a.Scans).ToArray());

        public bool OldVersion => true;

        public uint TotalRealCount => (uint)Scans.Length;

        public string Provider { get; private set; }

        public IScan GetScanByTime(float time)
        {
            var dummy = 0;
            return MSDataBase.GetScanByTime(Scans, time, out dummy);
        }

        public IScan GetScanByIndex(int index)
        {
            // An index outside the array gives null.
            return Validation.InArrayRange(index, Scans.Length) ? Scans[index] : null;
        }

        public IScan GetScanByTime(float time, IList<uint> scanIds)
        {
            var dummy = 0;
            return MSDataBase.GetScanByTime(Scans, time, scanIds, out dummy);
        }

        /// <param name="endTime">Exclusive</param>
        /// <param name="startTime">Inclusive</param>
        /// <returns>Собранный скан</returns>
        public MidScan GetMidScan(float startTime, float endTime)
        {
            return DeviceMethod.IsCentroid
                ? MSDataBase.GetMidCentroidScan(EnumerateScansByTime(startTime, endTime))
                : MSDataBase.GetMidProfileScan(EnumerateScansByTime(startTime, endTime));
        }

        /// <returns>Перечислитель сканов</returns>
        // ReSharper disable once ReturnTypeCanBeEnumerable.Global
        public IEnumerable<IScan> EnumerateAllScans()
        {
            return Scans;
        }

        /// <param name="endTime">Exclusive</param>
        /// <param name="startTime">Inclusive</param>
        /// <returns>Перечислитель сканов</returns>
        public IEnumerable<IScan> EnumerateScansByTime(float startTime, float endTime)
        {
            var scans = Scans;
            var dummy = 0;
            // The helper's out value is the index of the scan found for startTime, and enumeration
            // begins there.
            MSDataBase.GetScanByTime(Scans, startTime, out dummy);
            var storedDelta = float.MaxValue;
            for (var i = dummy; i < scans.Length; i++)
            {
                var delta = Math.Abs(endTime - scans[i].BeginTime);
                // Stops once the distance from endTime starts to grow. With endTime 10 and begin
                // times 8, 9.5, 10.4, 11, it yields the first three and stops at 11.
                if (delta > storedDelta)
                {
                    yield break;
                }

                storedDelta = delta;
                yield return scans[i];
            }
        }

        /// <summary>
        /// Bytes that CheckTextMethodHeader matches in order at the current stream position.
        /// </summary>
        private static readonly byte[] TextMethodHeader = { 77, 65, 45, 83, 70, 73 };

        #endregion
    }

    internal class BufScan
    {
        public IScan Scan { get; private set; }
        public uint ScanId { get; private set; }

        public BufScan(uint scanId, IScan scan)
        {
            ScanId = scanId;
            Scan = scan;
        }
    }

    internal class GroupInfo
    {
        public uint GroupId { get; private set; }
        public int GroupSize { get; private set; }

        public GroupInfo(uint groupId, int groupSize)
        {
            GroupId = groupId;
            GroupSize = groupSize;
        }
    }

    #region ScanComparer

    /// <summary>
    /// Sorts scans by their first mass; scans with no points come first. Array.Sort uses it on the
    /// TSimChina merge buffer.
    /// </summary>
    internal class ScanComparer : System.Collections.IComparer
    {
        public int Compare(object x, object y)
        {
            var sx = (IScan)x;
            var sy = (IScan)y;
            if (sx.Count == 0)
            {
                return sy.Count == 0 ? 0 : -1;
            }

            if (sy.Count == 0)
            {
                return 1;
            }

            return sx.ArX[0].CompareTo(sy.ArX[0]);
        }
    }

    #endregion
}
