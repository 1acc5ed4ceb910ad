using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Rennodex.MSD.Settings;

namespace Rennodex.MSD.SavedData
{
    /// <summary>
    /// Стурктура хранения sr. Либо полного версии. Либо неполного. В зависимости состояния записи
    /// </summary>
    public class MSDData : IDisposable
    {
        /// <summary>
        /// Every cached scan is rebuilt as an MSDCentroidScan, so these arrays never hold the
        /// reader's own objects.
        /// </summary>
        private IMSDScan[] _cacheScans;
        private IMSDScan[] _cacheOriginalScans;

        /// <summary>
        /// Данные запакованые в ZIP архив (SR)
        /// </summary>
        internal Stream Stream { get; set; }
        /// <summary>
        /// Параметры режима
        /// </summary>
        public MSDSettings Settings { get; set; }
        /// <summary>
        /// Метод
        /// </summary>
        public MSDMethod Method { get; set; }
        /// <summary>
        /// Данные измерения
        /// </summary>
        public IEnumerable<IMSDScan> MsdScans { get; set; }

        /// <summary>
        /// Параметры для транслированных данных (эмуляция)
        /// </summary>
        public MSDSettings FakeSettings { get; private set; }
        /// <summary>
        /// Транслированные данные (эмуляция)
        /// </summary>
        public IEnumerable<IMSDScan> FakeMsdScans { get; private set; }

        /// <summary>
        /// Очищает кэшированные сканы
        /// </summary>
        public void ResetCache()
        {
            // Both the converted and the original scan caches are dropped.
            _cacheScans = null;
            _cacheOriginalScans = null;
        }
        /// <summary>
        /// В записи
        /// </summary>
        public bool InRecord { get; set; }

        /// <summary>
        /// Дополнительные данные (не передается)
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// Получить Ненакопленные списки
        /// </summary>
        /// <param name="centroid">Центроид</param>
        public IEnumerable<IMSDScan> GetNonCachedScans(bool centroid)
        {
            // Locks on the instance, the same lock AddReference and GetScanArrayEx take, so a full
            // pass over a file still being written is not interleaved with another one.
            lock (this)
            {
                return centroid ? CacheScansConverter(this).ToArray() : OriginalScansCompressed(this).ToArray();
            }
        }

        /// <summary>
        /// Получить Сканы для добавления в кешируемый список
        /// </summary>
        public IEnumerable<IMSDScan> GetMsdScans(Func<bool> cancel)
        {
            // While recording the file keeps growing, so scans are read fresh each call; the cache
            // is used only for finished data and only when UseCacheScans is set.
            return InRecord ? GetNonCachedScans(true) : (UseCacheScans ? GetCacheScans(cancel) : CacheScansConverter(this));
        }

        public IEnumerable<IMSDScan> GetMsdScans()
        {
            return GetMsdScans(() => false);
        }

        /// <summary>
        /// Получить оригнальные сжатые (не накопленные) сканы
        /// </summary>
        public IEnumerable<IMSDScan> GetOriginalCompressedScans()
        {
            if (InRecord)
            {
                return GetNonCachedScans(false);
            }
            if (UseCacheScans)
                return CacheOriginalScans;
            return OriginalScansCompressed(this);
        }

        /// <summary>
        /// Использовать кешированные сканы
        /// </summary>
        public bool UseCacheScans { get; set; }

        /// <summary>
        /// Static hook shared by all instances; it must be assigned before any scan getter runs or
        /// the call throws on a null delegate.
        /// </summary>
        public static Func<MSDData, IEnumerable<IMSDScan>> CacheScansConverter { get; set; }

        public static Func<MSDData, IEnumerable<IMSDScan>> OriginalScansCompressed { get; set; }

        protected IMSDScan[] GetCacheScans(Func<bool> cancel)
        {
            // A cancelled build returns null, which is not stored, so the next call starts over.
            return _cacheScans ?? (_cacheScans = GetScanArrayEx(CacheScansConverter, cancel));
        }

        public IMSDScan[] GetCacheScans()
        {
            return GetCacheScans(() => false);
        }

        /// <summary>
        /// Возвращает кэшированные исходные (не накопленные) сканы
        /// </summary>
        protected IMSDScan[] CacheOriginalScans
        {
            // For non-TSim data the "original" scans are the same cached converted scans; only
            // TSim reads OriginalScansCompressed separately.
            get { return _cacheOriginalScans ?? (_cacheOriginalScans = Settings.TypeRegistration != TypeRegistration.TSim ? GetCacheScans() : GetScanArrayEx(OriginalScansCompressed, () => false)); }
        }

        /// <summary>
        /// Источник данных
        /// </summary>
        public string Provider { get; set; }

        /// <summary>
        /// Данные закрыты
        /// </summary>
        public bool IsDisposed
        {
            // Closed means only that Stream was released; the scan arrays and settings stay
            // readable.
            get { return ReferenceEquals(Stream, null); }
        }

        /// <summary>
        /// Получить список исходных просканов не централизованных с учетом эмуляции
        /// </summary>
        private IMSDScan[] GetScanArrayEx(Func<MSDData, IEnumerable<IMSDScan>> converter, Func<bool> cancel)
        {
            IMSDScan[] res;
            lock (this)
            {
                var list = new List<IMSDScan>();
                foreach (var scan in converter(this))
                {
                    // Cancelling drops everything collected so far and returns null rather than a
                    // partial array.
                    if (cancel()) return null;
                    var msdCentroidScan = new MSDCentroidScan();
                    msdCentroidScan.Setup(
                        scan.BeginTime,
                        scan.ArY,
                        scan.ArX,
                        scan.NumScanInGroup,
                        scan.NumSegment
                        );
                    list.Add(msdCentroidScan);
                }
                res = list.ToArray();
            }
            return res;
        }

        /// <summary>
        /// Создает фиктивные данные для выбранного зеркала, без дополнительного чтения
        /// </summary>
        public void CreateFakeData(bool flg)
        {
            // Without emulation the fake properties point to the same settings and scan objects,
            // not copies.
            if (!flg)
            {
                FakeSettings = Settings;
                FakeMsdScans = MsdScans;
                return;
            }
            //делает deep копию
            var ms = new MemoryStream();
            Settings.Save(ms);
            ms.Position = 0;
            FakeSettings = MSDSettings.Load(ms);
            _transDic.Clear();
            _filterNumbers.Clear();

            var scans = new List<Scan>();
            ushort numScan = 0;
            var nSegmentFake = FakeSettings.Segments.First();
            // Keys start at segment 1 when the first segment begins after time zero, matching the
            // NumSegment values in the scans.
            var shift = nSegmentFake.BeginTime > 0 ? 1 : 0;
            short numFilter = 1;
            foreach (var segment in FakeSettings.Segments)
            {
                // Key is segment << 16 plus the scan's running index in that segment, e.g. segment
                // 2, index 3 gives 131075.
                int keyFirst = shift << 16;
                int keyOther = 0;
                foreach (var scan in segment.Scans)
                {
                    var fakeScan = scan;
                    scans.Add(fakeScan);
                    // A scan with a list range yields one emulated scan per list value, all
                    // sharing one filter number.
                    var rangeList = fakeScan.Range as ListValue;
                    if (ReferenceEquals(rangeList, null))
                    {
                        _filterNumbers.Add(numScan, numFilter);
                        _transDic.Add(keyFirst + keyOther++, numScan);
                        numScan++;
                    }
                    else
                    {
                        foreach (var value in rangeList.Value)
                        {
                            _filterNumbers.Add(numScan, numFilter);
                            _transDic.Add(keyFirst + keyOther++, numScan);
                            numScan++;
                        }
                    }
                    numFilter++;
                }
                shift++;
            }
            // All scans from every segment are merged into the first segment, so the emulated data
            // has a single segment.
            nSegmentFake.Scans.Clear();
            nSegmentFake.IsCatodeOn = true;
            foreach (var scan in scans)
            {
                var fakeScan = scan;
                nSegmentFake.Scans.Add(fakeScan);
            }
            FakeSettings.Segments.Clear();
            FakeSettings.Segments.Add(nSegmentFake);
            // Lazy iterator: _transDic is read only during enumeration, so a later CreateFakeData
            // call changes results of a sequence already returned.
            FakeMsdScans = GetFakeScans();
        }

        /// <summary>
        ///  Словарь из ключей в номера сканов (для эмуляции Р3000)
        /// </summary>
        private readonly Dictionary<int, ushort> _transDic = new Dictionary<int, ushort>();
        private readonly Dictionary<int, short> _filterNumbers = new Dictionary<int, short>();

        private IEnumerable<IMSDScan> GetFakeScans()
        {
            // ReSharper disable once LoopCanBeConvertedToQuery
            foreach (var scan in MsdScans)
            {
                // A scan whose segment and group pair was not registered by CreateFakeData throws
                // KeyNotFoundException here.
                var key = (scan.NumSegment << 16) + scan.NumScanInGroup;
                var value = _transDic[key];
                var nCatodeOn = (ushort)(FakeSettings.Segments.First().BeginTime > 0 ? 1 : 0);
                if (FakeSettings.TypeRegistration == TypeRegistration.TSim)
                {
                    var scanLin = new MSDScan();
                    scanLin.Setup(
                        scan.StartMass,
                        0.06666666666666667,
                        scan.BeginTime,
                        scan.ArY,
                        value,
                        nCatodeOn);
                    yield return scanLin;
                }
                else
                {
                    var scanCtr = new MSDCentroidScan();
                    scanCtr.Setup(
                        scan.BeginTime,
                        scan.ArY,
                        scan.ArX,
                        value,
                        nCatodeOn
                        );
                    yield return scanCtr;
                }
            }
        }

        /// <summary>
        /// Возвращает номер фильтра для скана
        /// </summary>
        public short FilterNumberByScan(IMSDScan scan)
        {
            // Valid only for emulated scans, whose NumScanInGroup holds the merged scan number
            // used as the key.
            return _filterNumbers[scan.NumScanInGroup];
        }

        private int _countReference = 0;

        /// <summary>
        /// Добавляет ссылку на данный экземляр
        /// </summary>
        public void AddReference()
        {
            lock (this)
                _countReference++;
        }

        /// <summary>
        /// Удаляет одну из ссылок на экземпляр. 
        /// Необходимо, чтобы корректно закрываться в записи во врмя чтения
        /// </summary>
        private void RemoveReference()
        {
            // Each call releases one reference from AddReference; the stream is closed only when
            // no added reference remains.
            lock (this)
            {
                if (_countReference > 0)
                {
                    _countReference--;
                    return;
                }
                if (Stream != null) Stream.Close();
                Stream = null;
            }
        }

        /// <summary>
        /// Errors while closing are swallowed so Dispose never throws.
        /// </summary>
        public void Dispose()
        {
            try
            {
                RemoveReference();
            }
            catch (Exception)
            {
            }
        }
    }
}
