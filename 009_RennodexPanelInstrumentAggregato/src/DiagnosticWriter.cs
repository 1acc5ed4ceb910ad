/*
 * Records all diagnostic-category parameters of an aggregator's engine into one timestamped .diag
 * file per writer. A timer fires every 1000 / Frequency ms. Each tick appends, for every
 * diagnostic param, its stream index as UInt16 followed by its measured value as double, starting
 * at DataOffset. A JSON DiagnosticMetadata header is rewritten at the start of the file whenever a
 * new param appears and again on Dispose. Once an hour has passed, ticks raise LifeTimeExpired;
 * Dispose stops the timer, finalizes the header, closes the file and compresses the profile
 * folder's .diag files, announcing archives through DiagnosticCompressed.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Nc.Channels;

namespace Rennodex.Panel.Instrument.Aggregator
{
    public class DiagnosticWriter: IDisposable
    {
        /// <summary>
        /// Shared by all writers; it is read when a writer is created, for the timer period, and
        /// whenever a param entry is made. A value of 1 gives a 1000 ms period.
        /// </summary>
        public static int Frequency = 1;
        private readonly Aggregator _aggregator;
        public const string DiagnosticFileExtension = ".diag";
        public const string DiagnosticMetaDataFileExtension = ".mdiag";
        private readonly Timer _workTimer;
        private readonly Stream _diagnosticStream;
        private readonly DiagnosticMetadata _diagnosticMetaData;
        private readonly string _fileName;
        /// <summary>
        /// Samples start at this offset so the JSON header at offset 0 can be rewritten in place;
        /// the header has to fit within these bytes.
        /// </summary>
        public const int DataOffset = 1 * 1024 * 1000; // 1Mb
        private bool _isDisposed;
        public event Action<DiagnosticWriter> LifeTimeExpired;
        public event Action<string> DiagnosticCompressed; 

        private readonly TimeSpan _lifeTime = TimeSpan.FromHours(1);
        private readonly Stopwatch _stopWatch = new Stopwatch();
        /// <summary>
        /// Maps each param to its index in the stream; indexes are handed out in first-seen order
        /// and kept for the writer's life.
        /// </summary>
        private readonly ConcurrentDictionary<Param, int> _paramsMap = new ConcurrentDictionary<Param, int>();
        private readonly object _compressSync = new object();

        public DiagnosticWriter(Aggregator aggregator)
        {
            _aggregator = aggregator;
            _diagnosticMetaData = new DiagnosticMetadata { Start = DateTime.Now };
            _fileName = GetDiagnosticFileName(aggregator.Profile.Id);
            // FileShare.Read lets other code read the file while it grows.
            _diagnosticStream = new FileStream(_fileName, FileMode.Create, FileAccess.Write, FileShare.Read);
            _diagnosticStream.Position = DataOffset;
            _workTimer = new Timer(WriteData);
            // A due time of 0 makes the first tick run immediately.
            _workTimer.Change(0, 1000 / Frequency);
            _stopWatch.Start();
        }

        public static string GetDiagnosticsFolder()
        {
            return Path.Combine(StoragePathHelper.TempDataFolder, "Diagnostic");
        }

        public static string GetDiagnosticFolder(string profileId)
        {
            // A null profile id maps to the diagnostics root folder itself.
            return Path.Combine(GetDiagnosticsFolder(), profileId ?? "");
        }
        
        private static string GetDiagnosticFileName(string profileId)
        {
            var dir = GetDiagnosticFolder(profileId);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            // The name is the local time to the second followed by .diag.
            return Path.Combine(dir,
                DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + DiagnosticFileExtension);
        }

        private void WriteData(object state)
        {
            // Locking on this makes ticks and Dispose exclusive of each other; a tick after
            // Dispose returns here without writing or raising events.
            lock (this)
            {
                if (_isDisposed || _aggregator == null || _aggregator.Engine == null)
                {
                    return;
                }

                using (var reader = new SynchronizedObservableCollectionReader<Param>(_aggregator.Engine.Params))
                {
                    var params4Diag = reader.Read()
                        .ToArray()
                        .Where(p => p.Info.Category.HasFlag(ParamCategory.Diagnostic))
                        .ToArray();

                    foreach (var param in params4Diag)
                    {
                        // The factory uses the current count, so the first new param gets 0, the
                        // next 1, and so on.
                        var id = _paramsMap.GetOrAdd(param, p => _paramsMap.Count);
                        StreamHelper.WriteUInt16(_diagnosticStream, (ushort) id, true);

                        // Only a param whose entry still reads as null causes a header rewrite, so
                        // the header is written once per new param rather than on every tick.
                        if (_diagnosticMetaData.ParamsMetadata[id] == null)
                        {
                            _diagnosticMetaData.ParamsMetadata[id] = new DiagnosticParamMetadata
                            {
                                Id = SessionChannelId.GetChannelId(param) ?? "",
                                InstrumentName = (param.Owner?.Tag as InstrumentInfo)?.Name,
                                DeviceName = param.Info.Device.Name,
                                DeviceNumber = param.Id.DeviceNumber,
                                ParamName = param.Info.Name,
                                Frequency = Frequency,
                            };
                            // The header is written at offset 0 and the position is then restored,
                            // so sample writing resumes where it stopped.
                            var oldPosition = _diagnosticStream.Position;
                            _diagnosticStream.Position = 0;
                            Serializer.JsonSerializeToStream(_diagnosticMetaData, _diagnosticStream);
                            _diagnosticStream.Position = oldPosition;
                        }

                        var paramValue = ParamValueHelper.GetValue<double>(param, p => p.Measured);
                        StreamHelper.WriteDouble(_diagnosticStream, paramValue, true);
                    }

                    _diagnosticStream.Flush();
                }
            }

            // Checked outside the lock, this fires on every tick once the hour has passed, until
            // Dispose makes ticks return early.
            if (_stopWatch.Elapsed > _lifeTime)
            {
                LifeTimeExpired?.Invoke(this);
            }
        }

        public void Dispose()
        {
            // A second call returns at the flag check.
            lock (this)
            {
                if (_isDisposed)
                {
                    return;
                }

                _isDisposed = true;
                _workTimer.Dispose();
                _diagnosticMetaData.Stop = DateTime.Now;
                // The final header, now carrying the Stop time, overwrites the one at offset 0.
                _diagnosticStream.Position = 0;
                Serializer.JsonSerializeToStream(_diagnosticMetaData, _diagnosticStream);
                _diagnosticStream.Dispose();
                Compress();
            }
        }

        private void Compress()
        {
            lock (_compressSync)
            {
                // Covers every .diag file in the profile folder, including files from writers that
                // were never disposed, not only this writer's file.
                var files = Directory.EnumerateFiles(GetDiagnosticFolder(_aggregator.Profile.Id), "*.diag");
                foreach (var fileName in files)
                {
                    var gzFileName = Compress(fileName);
                    if (gzFileName != null)
                    {
                        DiagnosticCompressed?.Invoke(gzFileName);
                    }
                }

                // Every .gz in the folder is then announced as well, so archives from earlier runs
                // are reported again.
                var gzFiles = Directory.EnumerateFiles(GetDiagnosticFolder(_aggregator.Profile.Id), "*.gz");
                foreach (var fileName in gzFiles)
                {
                    DiagnosticCompressed?.Invoke(fileName);;
                }
            }
        }

        private string Compress(string fileName)
        {
            try
            {
                using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    try
                    {
                        var md = Serializer.JsonDeserializeFromStream<DiagnosticMetadata>(fileStream);
                        // A header still lacking Stop gets the file's last write time instead.
                        if (md.Stop == DateTime.MinValue)
                        {
                            md.Stop = new FileInfo(fileName).LastWriteTime;
                        }

                        fileStream.Position = 0;
                        Serializer.JsonSerializeToStream(md, fileStream);
                    }
                    catch (Exception)
                    {
                        // A file whose header cannot be read is left uncompressed and logged at
                        // debug level.
                        EventsLogger.Debug(this, "Файл диагностики \"" + fileName + "\" повреждён");
                        return null;
                    }
                }
                return DiagnosticLog.Compress(fileName, true);
            }
            catch (Exception)
            {
                // Any other failure, compression included, returns null, so no event is raised for
                // that file.
                return null;
            }
        }
    }
}
