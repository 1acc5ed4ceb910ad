using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Logger;

namespace Rennodex.Panel.Common
{
    /// <summary>
    /// Diagnostic log of one instrument's exchange: the text traffic goes to Rx and Tx text logs, and
    /// while WriteBinaryLog is set the raw bytes go to .rx and .tx files and to a player log (.plog)
    /// that the log player finds by plugin id and address. Files are kept under
    /// BinaryLogFolder\profile\title for storageDays days. After a day the log raises Aged, so its
    /// owner closes it and opens a fresh one.
    /// </summary>
    public class DiagnosticLog
    {
        /// <summary>
        /// Lifetime, 24 hours, after which the log raises Aged; checked every AgeCheckPeriod milliseconds.
        /// </summary>
        internal static TimeSpan LogLifeTime = TimeSpan.FromMinutes(1440);
        internal static int AgeCheckPeriod = 10 * 1000;

        private const int DefaultStorageDays = 15;

        public const string RxLogExtension = ".rx";
        public const string TxLogExtension = ".tx";

        private const string FileDateFormat = "yyyy-MM-dd HH-mm-ss";

        private static string _logFolder;

        private readonly object _sync = new object();
        private readonly IDiagnosticLogSupport _instrument;
        private readonly ILogWriter _textRxWriter;
        private readonly ILogWriter _textTxWriter;
        private readonly DateTime _startTime = DateTime.Now;
        private readonly Timer _ageTimer;

        private Stream _rxStream;
        private Stream _txStream;
        private PlayerLogWriter _playerLog;

        public static bool WriteBinaryLog { get; set; }

        public DiagnosticLog(IDiagnosticLogSupport instrument, string profileName, string name)
            : this(instrument, profileName, name, DefaultStorageDays, name, "")
        {
        }

        public DiagnosticLog(IDiagnosticLogSupport instrument, string profileName, string pluginId, int storageDays, string title,
            string connection)
        {
            _instrument = instrument;

            string root = Path.Combine(BinaryLogFolder, CorrectFileName(profileName ?? ""), CorrectFileName(title ?? ""));
            string rxFolder = Path.Combine(root, "Rx");
            string txFolder = Path.Combine(root, "Tx");
            Directory.CreateDirectory(rxFolder);
            Directory.CreateDirectory(txFolder);
            _textRxWriter = LogManager.GetLogWriter(rxFolder);
            _textTxWriter = LogManager.GetLogWriter(txFolder);

            string binaryFolder = Path.Combine(root, "Binary");
            // WriteBinaryLog is read only here, so changing it affects only logs created afterwards.
            if (WriteBinaryLog)
            {
                Directory.CreateDirectory(binaryFolder);
                string fileBase = Path.Combine(binaryFolder, _startTime.ToString(FileDateFormat));
                RxFileName = fileBase + RxLogExtension;
                TxFileName = fileBase + TxLogExtension;
                _rxStream = new FileStream(RxFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                _txStream = new FileStream(TxFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                _playerLog = new PlayerLogWriter(fileBase + PlayerLog.Extension, pluginId, connection, profileName);
            }

            // Cleanup runs on the thread pool so that slow disk scans do not block construction.
            ThreadPool.QueueUserWorkItem(s => ClearOldFiles(binaryFolder, storageDays));
            ClearOldDiagnostics(rxFolder, storageDays);
            ClearOldDiagnostics(txFolder, storageDays);

            _textRxWriter.Info("{0}", title);
            _textTxWriter.Info("{0}", title);

            _instrument.DiagDataRx += InstrumentDiagDataRx;
            _instrument.DiagDataTx += InstrumentDiagDataTx;
            _instrument.DiagDataTextRx += InstrumentDiagDataTextRx;
            _instrument.DiagDataTextTx += InstrumentDiagDataTextTx;

            _ageTimer = new Timer(CheckLogAge);
            // The first check runs at once, then every 10 seconds until the log has aged.
            _ageTimer.Change(0, AgeCheckPeriod);
        }

        /// <summary>
        /// The raw received and sent bytes; null unless WriteBinaryLog was set when the log opened.
        /// </summary>
        public string RxFileName { get; }
        public string TxFileName { get; }

        public bool IsClosed { get; private set; }

        public event Action<DiagnosticLog> Aged;

        /// <summary>
        /// Built lazily as the program's log folder\DiagnosticLog and then cached.
        /// </summary>
        public static string BinaryLogFolder
        {
            get
            {
                if (string.IsNullOrEmpty(_logFolder))
                {
                    _logFolder = Path.Combine(PathHelper.GetAppLogFolder(), "DiagnosticLog");
                }
                return _logFolder;
            }
        }

        /// <summary>
        /// Removes the characters a file name cannot hold.
        /// </summary>
        public static string CorrectFileName(string name)
        {
            return Path.GetInvalidFileNameChars().Aggregate(name, (current, c) => current.Replace(c.ToString(), string.Empty));
        }

        /// <summary>
        /// Packs the file into fileName.gz and returns that name; the source is deleted when
        /// deleteSource is set.
        /// </summary>
        public static string Compress(string fileName, bool deleteSource)
        {
            string gzFileName = fileName + ".gz";
            using (var source = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var target = new FileStream(gzFileName, FileMode.Create, FileAccess.Write, FileShare.None))
            using (var gzip = new GZipStream(target, CompressionLevel.Optimal))
            {
                source.CopyTo(gzip);
            }
            if (deleteSource)
            {
                File.Delete(fileName);
            }
            return gzFileName;
        }

        /// <summary>
        /// Unsubscribes from the instrument and closes the files; a repeated call does nothing.
        /// </summary>
        public void Close()
        {
            lock (_sync)
            {
                if (IsClosed)
                {
                    return;
                }
                IsClosed = true;
                _ageTimer.Dispose();
                _instrument.DiagDataRx -= InstrumentDiagDataRx;
                _instrument.DiagDataTx -= InstrumentDiagDataTx;
                _instrument.DiagDataTextRx -= InstrumentDiagDataTextRx;
                _instrument.DiagDataTextTx -= InstrumentDiagDataTextTx;

                _rxStream?.Dispose();
                _rxStream = null;
                _txStream?.Dispose();
                _txStream = null;
                _playerLog?.Dispose();
                _playerLog = null;
                (_textRxWriter as IDisposable)?.Dispose();
                (_textTxWriter as IDisposable)?.Dispose();
            }
        }

        private void InstrumentDiagDataRx(IDiagnosticLogSupport sender, ArraySegment<byte> data)
        {
            Write(_rxStream, PlayerLog.Rx, data);
        }

        private void InstrumentDiagDataTx(IDiagnosticLogSupport sender, ArraySegment<byte> data)
        {
            Write(_txStream, PlayerLog.Tx, data);
        }

        private void Write(Stream stream, byte direction, ArraySegment<byte> data)
        {
            lock (_sync)
            {
                if (IsClosed || stream == null || data.Array == null)
                {
                    return;
                }
                stream.Write(data.Array, data.Offset, data.Count);
                stream.Flush();
                _playerLog.Write(direction, data);
            }
        }

        private void InstrumentDiagDataTextRx(IDiagnosticLogSupport sender, string text)
        {
            lock (_sync)
            {
                if (!IsClosed)
                {
                    _textRxWriter.Info("<<-- {0}", text);
                }
            }
        }

        private void InstrumentDiagDataTextTx(IDiagnosticLogSupport sender, string text)
        {
            lock (_sync)
            {
                if (!IsClosed)
                {
                    _textTxWriter.Info("-->> {0}", text);
                }
            }
        }

        private void CheckLogAge(object state)
        {
            // Fires once the elapsed time exceeds the lifetime; the timer is then disposed, so Aged
            // is raised at most once.
            if ((DateTime.Now - _startTime).Duration() <= LogLifeTime)
            {
                return;
            }
            _ageTimer.Dispose();
            Aged?.Invoke(this);
        }

        private static void ClearOldDiagnostics(string folder, int days)
        {
            ThreadPool.QueueUserWorkItem(s =>
            {
                try
                {
                    // Failures are swallowed so that a locked or missing folder never breaks logging.
                    LogManager.Sweep(folder, false, days);
                }
                catch
                {
                }
            });
        }

        /// <summary>
        /// Deletes the binary files last written more than storeDays days ago.
        /// </summary>
        internal static void ClearOldFiles(string folder, int storeDays)
        {
            try
            {
                if (!Directory.Exists(folder))
                {
                    return;
                }
                foreach (string fileName in Directory.EnumerateFiles(folder))
                {
                    if ((DateTime.Now - File.GetLastWriteTime(fileName)).TotalDays > storeDays)
                    {
                        File.Delete(fileName);
                    }
                }
            }
            catch
            {
            }
        }
    }
}
