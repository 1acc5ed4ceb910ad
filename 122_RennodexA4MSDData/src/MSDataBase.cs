/*
 * Reads a mass-spectrum file whose table lists segments of scans; InitTable keeps only the
 * segments that have scans, gives each a running start scan number and derives the overall time
 * range and scan count. The scans of a segment are decoded on demand by GetScans through the
 * subclass's GetBinaryReader, stored on the StoredSegment and registered in a CacheQueue whose
 * eviction clears them again, so SetCacheSize must run before any scan is read. Every read takes a
 * stream from GetStream and returns it through FreeStream. Between BeginLongWork and EndLongWork,
 * the thread that holds the lock reuses one shared stream. Time, index and range queries, plus
 * averaging into a MidScan, are built on these steps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Rennodex.A4MSD.Data.Scans;
using Rennodex.A4MSD.Data.StoreUtils;
using Rennodex.A4MSD.Model.Classes;
using Rennodex.A4MSD.Model.Utils;

namespace Rennodex.A4MSD.Data
{
    /// <summary>
    ///     Базовый класс для чтения и разборки файлов с масс-спектрами
    /// </summary>
    public abstract class MSDataBase : IMSData
    {
        /// <summary>
        /// Таблица
        /// </summary>
        protected MSTable Table;

        /// <summary>
        /// Guards table setup, lazy loading and long-work mode; Monitor.IsEntered on it decides
        /// whether a thread may use the shared stream.
        /// </summary>
        private readonly object _lockObject = new object();

        /// <summary>
        /// Объект для блокировки загрузки
        /// </summary>
        protected object LockObject => _lockObject;

        private string _fileName;
        /// <summary>
        /// Non-null only in long-work mode; it is the one stream shared by the reads of the thread
        /// holding the lock until EndLongWork closes it.
        /// </summary>
        private Stream _tmpStream;
        /// <summary>
        /// A single flag for the whole object rather than one per thread, so GetStream also checks
        /// that the lock is held.
        /// </summary>
        private bool _isLongWork;
        /// <summary>
        /// Only segments with a non-zero RealCount, in table order; positions in this list are the
        /// segment indexes used by the time queries.
        /// </summary>
        private IList<StoredSegment> _storedSegments;
        /// <summary>
        /// Tracks which segments currently hold decoded scans; eviction sets a segment's Scans to
        /// null so that it is read again on the next access.
        /// </summary>
        private CacheQueue<StoredSegment> _cache;
        private DeviceScan[] _deviceScans;

        /// <summary>
        /// Конструктор
        /// </summary>
        protected MSDataBase(string fileName)
        {
            _fileName = fileName;
        }

        /// <summary>
        /// Время начала (мин)
        /// </summary>
        public float StartTime { get; private set; }

        /// <summary>
        /// Время окончания (мин)
        /// </summary>
        public float EndTime { get; private set; }

        /// <summary>
        /// Служебный параметр анализа
        /// </summary>
        public bool OldVersion => false;

        /// <summary>
        /// Сумма считанных сканов
        /// </summary>
        public virtual uint TotalRealCount { get; private set; }

        /// <summary>
        /// Источник данных
        /// </summary>
        public string Provider => _fileName;

        protected IList<StoredSegment> StoredSegments => _storedSegments;

        /// <summary>
        /// Задаёт размер кэша с обработанными масс-спектрами
        /// </summary>
        /// <param name="cacheSize">Кол-во элементов в кэше</param>
        public void SetCacheSize(int cacheSize)
        {
            if (_cache == null)
            {
                // Dropping the scan array is the only thing eviction does; the StoredSegment
                // itself stays in the segment list.
                _cache = new CacheQueue<StoredSegment>(a => { a.Scans = null; });
            }

            // Calling this again with a new size releases every cached segment, so all of them are
            // decoded again later.
            _cache.Init(cacheSize);
        }

        /// <summary>
        /// Преобразует данные таблицы во внутренние значения
        /// </summary>
        protected void InitTable(MSTable table)
        {
            Table = table;
            var segments = table.Segments;

            // Чтобы не появлялись рассинхронизации
            lock (_lockObject)
            {
                // Example: RealCount values 5, 0, 3 give two stored segments with start numbers 0
                // and 5, TotalRealCount 8, StartTime from the first of them and EndTime from the
                // last.
                var emptyStart = true;
                StartTime = EndTime = 0;
                var segList = new List<StoredSegment>(segments.Length);
                uint totalScans = 0;

                // Позиция в файле масс-спектров
                float maxEnd = 0;
                int pos = 0;
                foreach (var seg in segments)
                {
                    if (seg.RealCount != 0)
                    {
                        segList.Add(new StoredSegment(seg, pos));
                        pos += (int) seg.RealCount;

                        if (emptyStart)
                        {
                            emptyStart = false;
                            StartTime = seg.StartTime;
                        }

                        // This takes the end of the last non-empty segment rather than the largest
                        // end, so it assumes the segments are in time order; if every segment is
                        // empty, both times stay 0.
                        maxEnd = seg.EndTime;
                        totalScans += seg.RealCount;
                    }
                }
                TotalRealCount = totalScans;
                EndTime = maxEnd;

                _storedSegments = segList;
            }
        }

        /// <summary>
        /// Linear search over segments assumed to be ordered by time. The distance is the gap to
        /// the nearer edge, and the search stops once it no longer shrinks. Example: segments
        /// [0,1], [1,2], [2,3] and time 1.8 give distances 0.8, 0.2 and 0.2; the tie stops the
        /// loop, so the second segment is chosen.
        /// </summary>
        private StoredSegment GetSegmentByTime(float time, out int num)
        {
            num = -1;
            var minDelta = double.MaxValue;
            for (var i = 0; i < _storedSegments.Count; i++)
            {
                var segment = _storedSegments[i];
                float delta = Math.Abs(time - segment.StartTime);
                delta = Math.Min(delta, Math.Abs(time - segment.EndTime));
                if (!(delta < minDelta))
                {
                    break;
                }

                num = i;
                minDelta = delta;
            }

            return _storedSegments[num];
        }

        private IScan[] GetScansBySegmentIndex(int index)
        {
            // Returns null outside the list, which lets callers probe neighbouring segments
            // without first checking the bounds.
            return Validation.InArrayRange(index, _storedSegments.Count) ? GetScans(_storedSegments[index]) : null;
        }

        /// <summary>
        /// Флаг работы с данными за раз
        /// </summary>
        protected void BeginLongWork()
        {
            _isLongWork = true;
        }

        /// <summary>
        /// Флаг работы по отдельности
        /// </summary>
        protected void EndLongWork()
        {
            _isLongWork = false;

            // Only the shared stream is closed here; streams opened outside long-work mode have
            // already been closed by FreeStream.
            if (_tmpStream != null)
            {
                _tmpStream.Close();
                _tmpStream = null;
            }
        }

        /// <summary>
        /// Вернуть делегат с алгоритмом считывания данных
        /// </summary>
        protected Func<BinaryReader, IScan> GetScanReader(bool isCentroid)
        {
            // The format of each record depends on the device method, so the reader is chosen once
            // per segment load.
            return isCentroid ? new Func<BinaryReader, IScan>(MSRecordUtils.ReadCentroid) : MSRecordUtils.ReadProfile;
        }

        /// <summary>
        /// Закрывает используемый поток. Вызывается после завершения работ с потоком
        /// </summary>
        protected void FreeStream(Stream stream)
        {
            // Если открыт общий поток, то ничего не делаем
            if (_tmpStream != stream && stream != null)
            {
                // The shared stream is skipped here and stays open until EndLongWork.
                stream.Close();
            }
        }

        /// <summary>
        ///     Получить поток для файла в режиме чтения
        /// </summary>
        /// <returns>Поток</returns>
        protected Stream GetStream()
        {
            // Long work runs under the lock, so a thread that does not hold it reads its own stream.
            if (!_isLongWork || !Monitor.IsEntered(_lockObject))
            {
                return CreateFileStream();
            }

            // The shared stream is created lazily by the first read in long-work mode.
            return _tmpStream ?? (_tmpStream = CreateFileStream());
        }

        /// <summary>
        /// Вернуть новый поток для чтения
        /// </summary>
        protected virtual Stream CreateFileStream()
        {
            // FileShare.ReadWrite allows the file to stay open for writing elsewhere while it is
            // being read.
            return new FileStream(_fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        /// <summary>
        ///     Задать новый файл для считывания скана
        /// </summary>
        /// <param name="fileName">Имя файла</param>
        protected void SetNewFileName(string fileName)
        {
            // Only streams created after this call use the new name; an open shared stream keeps
            // its file.
            _fileName = fileName;
        }

        #region Методы доступа к данным - низкий уровень

        /// <summary>
        /// Assumes BeginTime rises through the array and stops at the first distance that does not
        /// shrink; on a tie the earlier scan wins. Example: times 1.0, 1.1, 1.2 and time 1.14 give
        /// distances 0.14, 0.04 and 0.06, so num becomes 1.
        /// </summary>
        public static IScan GetScanByTime(IScan[] scans, float time, out int num)
        {
            num = -1;
            var minDelta = float.MaxValue;
            for (var i = 0; i < scans.Length; i++)
            {
                var delta = Math.Abs(time - scans[i].BeginTime);
                if (!(delta < minDelta))
                {
                    break;
                }

                num = i;
                minDelta = delta;
            }

            return scans[num];
        }

        private static IScan GetScanByTimeSafe(IScan[] scans, float time, IList<uint> scanIds)
        {
            return scans == null ? null : GetScanByTime(scans, time, scanIds, out _);
        }

        /// <summary>
        /// Scans whose id is not in scanIds are skipped without ending the search, and null is
        /// returned when none match. Example: ids matching only the scans at 1.0 and 1.2, with time
        /// 1.14, return the scan at 1.2.
        /// </summary>
        public static IScan GetScanByTime(IScan[] scans, float time, IList<uint> scanIds, out int num)
        {
            num = -1;
            var minDelta = float.MaxValue;
            for (var i = 0; i < scans.Length; i++)
            {
                if (!scanIds.Contains(MSDHelper.GetScanId(scans[i])))
                {
                    continue;
                }

                var delta = Math.Abs(time - scans[i].BeginTime);
                if (!(delta < minDelta))
                {
                    break;
                }

                num = i;
                minDelta = delta;
            }

            return num > -1 ? scans[num] : null;
        }

        private IScan[] GetScans(StoredSegment storedSegment)
        {
            Stream stream;
            // Locking on the segment keeps two threads from decoding the same segment at once. A
            // stream is taken even when the scans are already cached.
            lock (storedSegment)
            {
                stream = GetStream();
                var scans = storedSegment.Scans ?? (storedSegment.Scans = LoadScans(storedSegment, stream, GetScanReader(DeviceMethod.IsCentroid)));
                // Adding to the cache refreshes the segment's position or may evict another
                // segment; the local array returned here stays valid after an eviction.
                _cache.Add(storedSegment);
                FreeStream(stream);
                return scans;
            }
        }

        private IScan[] LoadScans(StoredSegment segment, Stream stream, Func<BinaryReader, IScan> readScan)
        {
            stream.Position = segment.Position;
            using (var binReader = GetBinaryReader(stream))
            {
                // Count must equal the number of records that close a group; more such records
                // would overflow this array, and fewer would leave null entries at the end.
                var allScans = new IScan[segment.Count];
                var rawScans = new IScan[segment.RawCount];
                int cntScans = 0, totalArr = 0, cntRaw = 0;
                for (var i = 0; i < segment.RawCount; i++)
                {
                    IScan scan = readScan(binReader);
                    rawScans[cntRaw++] = scan;
                    totalArr += scan.Count;
                    // A record with a positive NumScanInClassicMode closes a group. Example: flags
                    // 0, 2, 1 merge the first two records into scan StartScanNumber and pass the
                    // third through as StartScanNumber + 1. The rawScans slots are reused after
                    // each group.
                    if (scan.NumScanInClassicMode > 0)
                    {
                        allScans[cntScans] = StoredSegment.Merge(rawScans, cntRaw, totalArr, segment.StartScanNumber + cntScans, rawScans[0].BeginTime);
                        cntScans++;
                        totalArr = 0;
                        cntRaw = 0;
                    }
                }
                return allScans;
            }
        }

        #endregion

        #region Высокоуровневый доступ к данным

        /// <summary>
        /// The lock and the long-work stream are held across the yields, so the enumerator must be
        /// run to the end and disposed on the thread that started it.
        /// </summary>
        public virtual IEnumerable<IScan> EnumerateAllScans()
        {
            lock (_lockObject)
            {
                BeginLongWork();
                foreach (var segment in _storedSegments)
                {
                    var scans = GetScans(segment);
                    foreach (var scan in scans)
                    {
                        yield return scan;
                    }

                }
                EndLongWork();
            }
        }

        public virtual IEnumerable<IScan> EnumerateScansByTime(float startTime, float endTime)
        {
            // Nothing is yielded when the requested range does not overlap the file's range.
            if (Validation.IsIntersect(StartTime, EndTime, startTime, endTime))
            {
                lock (_lockObject)
                {
                    BeginLongWork();
                    var startIndex = -1;
                    GetSegmentByTime(startTime, out startIndex);
                    var storedDelta = float.MaxValue;
                    for (int i = startIndex; i < _storedSegments.Count; i++)
                    {
                        var segment = _storedSegments[i];
                        var scans = GetScans(segment);
                        var firstPos = 0;
                        if (i == startIndex)
                        {
                            // Only the first segment starts at the scan nearest startTime; later
                            // segments are read from their beginning.
                            GetScanByTime(scans, startTime, out firstPos);
                        }
                        for (int j = firstPos; j < scans.Length; j++)
                        {
                            var delta = Math.Abs(endTime - scans[j].BeginTime);
                            // Scans are yielded while their distance to endTime does not grow, so
                            // the scan nearest endTime is the last one. Example: times 1.0, 1.1,
                            // 1.2, 1.3 with endTime 1.15 give distances 0.15, 0.05, 0.05, 0.15;
                            // the tie lets 1.2 through, and 1.3 ends the sequence.
                            if (delta > storedDelta)
                            {
                                EndLongWork();
                                yield break;
                            }

                            storedDelta = delta;
                            yield return scans[j];
                        }
                    }
                    EndLongWork();
                }
            }
        }

        public virtual IScan GetScanByTime(float time)
        {
            // Times outside the file's range give null instead of clamping to the first or last
            // scan.
            if (!Validation.InRange(time, StartTime, EndTime))
            {
                return null;
            }

            var scans = GetScans(GetSegmentByTime(time, out var _));
            return GetScanByTime(scans, time, out var _);
        }

        public virtual IScan GetScanByIndex(int index)
        {
            if (!Validation.InArrayRange(index, (int)TotalRealCount))
            {
                return null;
            }

            // The global index is reduced segment by segment. Example: counts 5 and 3 with index 6
            // select the second segment at local index 1.
            foreach (var segment in StoredSegments)
            {
                if (Validation.InArrayRange(index, (int)segment.Count))
                {
                    return GetScans(segment)[index];
                }

                index -= (int)segment.Count;
            }

            return null;
        }

        public virtual IScan GetScanByTime(float time, IList<uint> scanIds)
        {
            // Here the out value is a segment index, which is used below to reach the neighbouring
            // segments.
            var scans = GetScans(GetSegmentByTime(time, out var scanIndex));
            var scan = GetScanByTime(scans, time, scanIds, out var scanExIndex);
            if (scan == null)
            {
                // The nearest segment has no scan with a wanted id, so the closer match from the
                // two adjacent segments is returned, or null if neither has one.
                var scansPrev = GetScansBySegmentIndex(scanIndex - 1);
                var scansNext = GetScansBySegmentIndex(scanIndex + 1);
                return SelectMin(time,
                        GetScanByTimeSafe(scansPrev, time, scanIds),
                        GetScanByTimeSafe(scansNext, time, scanIds));
            }

            // A match at either edge of the segment may have a closer match just across the
            // boundary, so the adjacent segment is checked as well.
            if (scanExIndex == 0)
            {
                return SelectMin(time, scan,
                    GetScanByTimeSafe(GetScansBySegmentIndex(scanIndex - 1), time, scanIds));
            }

            if (scanExIndex == scans.Length - 1)
            {
                return SelectMin(time, scan,
                    GetScanByTimeSafe(GetScansBySegmentIndex(scanIndex + 1), time, scanIds));
            }

            return scan;
        }

        /// <summary>
        /// Null candidates are ignored and a tie keeps the earlier argument; if every candidate is
        /// null, the result is null.
        /// </summary>
        private IScan SelectMin(float time, params IScan[] scans)
        {
            var store = float.MaxValue;
            IScan result = null;
            foreach (var scan in scans.Where(a => a != null))
            {
                var delta = Math.Abs(scan.BeginTime - time);
                if (delta < store)
                {
                    store = delta;
                    result = scan;
                }
            }

            return result;
        }

        public virtual MidScan GetMidScan(float startTime, float endTime)
        {
            if (Validation.IsIntersect(StartTime, EndTime, startTime, endTime))
            {
                // Centroid data is binned by whole mass and profile data by mass rounded to three
                // decimals.
                return DeviceMethod.IsCentroid
                    ? GetMidCentroidScan(EnumerateScansByTime(startTime, endTime))
                    : GetMidProfileScan(EnumerateScansByTime(startTime, endTime));
            }

            return null;
        }

        /// <summary>
        /// Uses the mass list of the first scan as the grid. For each grid mass, a later scan is
        /// walked forward from the last match while the mass gap shrinks, and a point within 0.001
        /// adds its intensity. Every scan counts in the divisor, so a missing point acts as zero.
        /// Returns null for an empty sequence.
        /// </summary>
        public static MidScan GetMidProfileScanHomogen(IEnumerable<IScan> scans)
        {
            int count = 0, endScanNumber = 0;
            float endTime = 0;
            float[] arrX = null;
            double[] arrY = null;
            var first = true;
            IScan tmp = null;
            foreach (var t in scans)
            {
                endScanNumber = t.Number;
                endTime = t.BeginTime;

                if (first)
                {
                    tmp = t;
                    arrX = t.ArX.ToArray();
                    arrY = Array.ConvertAll<float, double>(t.ArY, a => a);
                    first = false;
                }
                else
                {
                    int k = 0;
                    for (int i = 0; i < arrX.Length; i++)
                    {
                        var mass = arrX[i];
                        double tmpMem = double.NaN;
                        float tmpMaxY = float.NaN;
                        var fff = true;
                        for (int j = k; j < t.Count; j++)
                        {
                            var def = t.X(j);
                            var tmpDef = Math.Abs(def - mass);
                            if (fff)
                            {
                                tmpMem = tmpDef;
                                fff = false;
                            }
                            else
                            {
                                if (!(tmpDef < tmpMem))
                                {
                                    break;
                                }

                                tmpMem = tmpDef;
                            }

                            if (Math.Abs(mass - def) < 0.001)
                            {
                                tmpMaxY = t.ArY[j];
                                // Later grid masses search only after this point, which assumes X
                                // rises in both scans.
                                k = j + 1;
                                break;
                            }
                        }

                        if (!float.IsNaN(tmpMaxY))
                        {
                            arrY[i] += tmpMaxY;
                        }
                    }
                }

                ++count;
            }
            if (arrY != null)
            {
                var mids = new MidScan
                {
                    EndScanNumber = endScanNumber,
                    EndTime = endTime,
                    Scan = new CentroidScan
                    {
                        ArX = arrX,
                        ArY = Array.ConvertAll(arrY, a => (float)(a / count)),
                        BeginTime = tmp.BeginTime,
                        Number = tmp.Number,
                        Count = arrX.Length,
                        NumSegment = tmp.NumSegment,
                        NumScanInGroup = tmp.NumScanInGroup
                    }
                };
                ((CentroidScan)mids.Scan).CalcStartEndMass();
                return mids;
            }

            return null;
        }

        public static MidScan GetMidProfileScan(IEnumerable<IScan> scans)
        {
            return GetMidCentroid(scans, mass => Math.Round(mass, 3, MidpointRounding.AwayFromZero), val => (float)val);
        }

        public static MidScan GetMidCentroidScan(IEnumerable<IScan> scans)
        {
            return GetMidCentroid(scans, mass => (int)Math.Round(mass, MidpointRounding.AwayFromZero), val => val);
        }

        /// <summary>
        /// Points from all scans are grouped by the converted mass. Example: with whole-mass bins,
        /// 42.6 and 43.4 both fall into key 43, and a profile mass of 100.0004 falls into 100.0.
        /// Bins are output in ascending key order. The scan number, time and segment data come from
        /// the first scan, and the end values come from the last scan.
        /// </summary>
        private static MidScan GetMidCentroid<T>(IEnumerable<IScan> scans, Func<float, T> massConverter, Func<T, float> reverseConverter)
        {
            var spectrs = new Dictionary<T, SpectrMidle>();
            var start = 0;
            IScan lastScan = null;
            var finishScan = 0;
            var finishScanBegTime = 0.0f;
            foreach (var scan in scans)
            {
                if (start == 0)
                {
                    lastScan = scan;
                }

                finishScan = scan.Number;
                finishScanBegTime = scan.BeginTime;
                start++;
                for (var i = 0; i < scan.Count; i++)
                {
                    var mass = scan.X(i);
                    var newMass = massConverter(mass);
                    // Creates a bin the first time a converted mass appears.
                    if (!spectrs.TryGetValue(newMass, out var spectr)) spectrs[newMass] = spectr = new SpectrMidle();
                    spectr.AddPoint(mass, scan.Y(i));
                }
            }

            if (lastScan != null)
            {
                var mids = new MidScan {EndScanNumber = finishScan, EndTime = finishScanBegTime};

                var finalX = new float[spectrs.Values.Count];
                var finalY = new float[spectrs.Values.Count];
                var nf = 0;
                foreach (var spectr in spectrs.OrderBy(a => a.Key))
                {
                    // If the bin reports no X value, the key converted back to a float is used as
                    // the mass.
                    finalX[nf] = double.IsNaN(spectr.Value.X) ? reverseConverter(spectr.Key) : (float)spectr.Value.X;
                    // start holds the number of scans that were read and is passed on with each
                    // bin.
                    finalY[nf] = (float)spectr.Value.SumResponce(start);
                    nf++;
                }

                mids.Scan = new CentroidScan
                {
                    ArX = finalX,
                    ArY = finalY,
                    BeginTime = lastScan.BeginTime,
                    Count = finalY.Length,
                    Number = lastScan.Number,
                    NumSegment = lastScan.NumSegment,
                    NumScanInGroup = lastScan.NumScanInGroup
                };
                ((CentroidScan)mids.Scan).CalcStartEndMass();
                return mids;
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Возвращает методику прибора
        /// </summary>
        /// <returns>Методика</returns>
        public abstract DeviceMethod DeviceMethod { get; }

        /// <summary>
        /// Возвращает таблицу с параметрами
        /// </summary>
        /// <returns>Таблица</returns>
        public abstract A4MSDSettings Settings { get; }

        /// <summary>
        /// A flat list of the scans from every segment of the device method, built on first access
        /// and then reused.
        /// </summary>
        public DeviceScan[] DeviceScans => _deviceScans ?? (_deviceScans = DeviceMethod.Segments.SelectMany(a => a.Scans).ToArray());
        protected abstract BinaryReader GetBinaryReader(Stream stream);
    }
}
