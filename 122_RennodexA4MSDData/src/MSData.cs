using System.IO;
using System.IO.Compression;
using Rennodex.A4MSD.Data.StoreUtils;
using Rennodex.A4MSD.Model.Classes;

namespace Rennodex.A4MSD.Data
{
    /// <summary>
    ///     Класс для загрузки данных из файлов с масс-спектрами
    /// </summary>
    public class MSData : MSDataBase
    {
        /// <summary>
        /// Loaded lazily on first access and kept for the lifetime of the object.
        /// </summary>
        private A4MSDSettings _settings;
        private DeviceMethod _deviceMethod;

        /// <summary>
        ///     Класс для чтения файлов, подготовленных с помощью библиотеки Data
        /// </summary>
        /// <param name="fileName">Имя файла</param>
        /// <param name="cacheSize">Размер кэша с масс-спектрами</param>
        public MSData(string fileName, int cacheSize = 40) : base(fileName)
        {
            // The table must be read before the cache is sized, because the segment list it builds
            // is what the cache later holds.
            LoadTable();
            SetCacheSize(cacheSize);
        }

        private void LoadTable()
        {
            lock (LockObject)
            {
                var stream = GetStream();
                // The table is stored at the very start of the file. Settings, method and segments
                // are found through positions recorded in it.
                stream.Position = 0;
                var table = MSTableUtils.LoadFromBinStream(stream);
                FreeStream(stream);
                InitTable(table);
            }
        }

        protected override BinaryReader GetBinaryReader(Stream stream)
        {
            // The GZip stream leaves the underlying stream open, so a shared long-work stream
            // survives after each segment is decoded.
            var zipStream = new GZipStream(stream, CompressionMode.Decompress, true);
            var buffer = MSUtilsCommon.GetBuffer(zipStream);
            return new BinaryReader(buffer);
        }

        private A4MSDSettings LoadSettings()
        {
            lock (LockObject)
            {
                // Double check under the lock, since the property reads the field outside it.
                if (_settings == null)
                {
                    var stream = GetStream();
                    stream.Position = Table.SettingsPosition;
                    _settings = MSDSettingsUtils.LoadFromBinStream(stream);
                    FreeStream(stream);
                }
                return _settings;
            }
        }

        /// <inheritdoc/>
        public override A4MSDSettings Settings => _settings ?? LoadSettings();

        private DeviceMethod LoadDeviceMethod()
        {
            lock (LockObject)
            {
                if (_deviceMethod == null)
                {
                    var stream = GetStream();
                    stream.Position = Table.DeviceMethodPosition;
                    _deviceMethod = MSMethodUtils.LoadFromBinStream(stream);
                    FreeStream(stream);
                }
                return _deviceMethod;
            }
        }

        public override DeviceMethod DeviceMethod => _deviceMethod ?? LoadDeviceMethod();

        /// <summary>
        /// Быстрая загрузка методики и настроек.
        /// Если первый вызов был быстрым, то будет медленным только потоковый анализ всей методики, при заборе МС по времени или по номеру будет считыватьться только таблица с сегментами.
        /// </summary>
        public void PreloadSettingsAndMethods()
        {
            // Long-work mode makes both loads share one opened file stream, which EndLongWork
            // closes.
            lock (LockObject)
            {
                BeginLongWork();
                var _ = Settings;
                var _1 = DeviceMethod;
                EndLongWork();
            }
        }
    }
}
