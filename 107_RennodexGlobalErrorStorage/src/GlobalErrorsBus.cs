/*
 * Keeps three 32-bit error words for one numbered channel in a small binary file under the shared
 * application data folder, so every process using this code on that channel sees the same values.
 * Setting a property updates its field, logs the old and new bits and rewrites the whole file. A
 * directory watcher notices changes to the file, this process's own writes included, and after a
 * one-second quiet period reloads all three values and raises change notifications for them.
 * Across processes, file access is serialized by a named mutex derived from the file name; within
 * a process, one static lock shared by all channels does the same.
 */
using System;
using System.IO;
using System.Threading;

using Rennodex.Converter.Logger;
using Rennodex.GlobalError.Storage.Helpers;

namespace Rennodex.GlobalError.Storage
{
    public class GlobalErrorsBus : NotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Order matters: CreateFile makes the directory before FileSystemWatcher is pointed at it,
        /// and the handlers are attached before the first Read so a change arriving during startup
        /// still schedules a reload.
        /// </summary>
        internal GlobalErrorsBus(int channel)
        {
            _channel = channel;
            CreateFile();
            _watcher = new FileSystemWatcher(System.IO.Path.GetDirectoryName(FileName));
            _watcher.EnableRaisingEvents = true;
            _watcher.Changed += FileChanged;
            _watcher.Created += FileChanged;
            // Created disarmed, with no due time or period; only FileChanged arms it, and its
            // callback runs Read on a thread-pool thread.
            _readingTimer = new Timer(state => Read());
            Read();
        }

        public int Channel => _channel;
        private readonly FileSystemWatcher _watcher;
        private readonly int _channel;
        private readonly Timer _readingTimer;

        /// <summary>
        /// One path per channel, e.g. channel 2 gives Rennodex\GlobalErrors\errors_ch2.txt under
        /// CommonApplicationData; the file holds 12 bytes, three uint values.
        /// </summary>
        private string FileName => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Rennodex", "GlobalErrors",
            string.Format("errors_ch{0}.txt", _channel));

        /// <summary>
        /// Writes the current values, zero at construction, only when the file does not exist yet,
        /// so a file already written by another process keeps its values. If the mutex is not
        /// obtained within 10 seconds, nothing is created. Write runs while this thread holds the
        /// mutex and acquires the same named mutex again, which the owning thread may do.
        /// </summary>
        private void CreateFile()
        {
            Mutex mutex = CreateMutex();
            bool owned = false;
            try
            {
                owned = mutex.WaitOne(TimeSpan.FromSeconds(10));
                if (!owned)
                {
                    return;
                }

                if (File.Exists(FileName))
                {
                    return;
                }

                string directoryName = Path.GetDirectoryName(FileName);
                if (!Directory.Exists(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }

                Write();
            }
            catch (Exception ex)
            {
                // An AbandonedMutexException from WaitOne means this thread now owns a mutex left
                // by a holder that ended, so it must still be released; the file is not created in
                // that pass.
                owned |= ex is AbandonedMutexException;
            }
            finally
            {
                // Releases only when this thread owns the mutex: WaitOne succeeded or found it
                // abandoned.
                if (owned)
                {
                    mutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// The watcher covers the whole directory, so events for the other channels' files are
        /// filtered out here. Each matching event restarts a one-shot one-second delay, so a burst
        /// of events gives a single Read after the last of them.
        /// </summary>
        private void FileChanged(object sender, FileSystemEventArgs e)
        {
            if (FileName == e.FullPath)
            {
                _readingTimer.Change(1000, 0);
            }
        }

        /// <summary>
        /// Every instance and process on the same channel uses the same name, e.g. "errors_ch2";
        /// the mutex starts unowned.
        /// </summary>
        private Mutex CreateMutex() => new Mutex(false, Path.GetFileNameWithoutExtension(FileName) ?? "");

        /// <summary>
        /// Loads the values straight into the fields rather than through the setters, so a reload
        /// neither writes the file back nor logs bit changes. It raises notifications for all three
        /// names even when nothing differs. A missing file or a 10-second mutex timeout leaves the
        /// values as they were.
        /// </summary>
        private void Read(Action todo = null)
        {
            Mutex mutex = CreateMutex();
            bool owned = false;
            // Taken before the mutex, in the same order as the setters, so a read cannot come
            // between a setter's change and its Write and bring back the old value.
            Monitor.Enter(_sync);
            try
            {
                owned = mutex.WaitOne(TimeSpan.FromSeconds(10));
                if (!owned)
                {
                    return;
                }

                if (!File.Exists(FileName))
                {
                    return;
                }

                lock (_sync)
                {
                    using (FileStream fs = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (BinaryReader bw = new BinaryReader(fs))
                    {
                        EventsLogger.Debug(this, $"Reading Panel");
                        // Order and size must match Write: three little-endian uint values. A
                        // shorter file makes ReadUInt32 throw, and the catch below logs it.
                        _panel = bw.ReadUInt32();
                        EventsLogger.Debug(this, $"Reading Analytic");
                        _analytic = bw.ReadUInt32();
                        EventsLogger.Debug(this, $"Reading AnalogTransmitter");
                        _analogTransmitter = bw.ReadUInt32();

                        RaisePropertyChanged(PanelPropertyName, AnalyticPropertyName, AnalogTransmitterPropertyName);
                    }
                }

                // The optional callback runs after loading, still holding the mutex and _sync.
                todo?.Invoke();
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{384099F6-199B-40CE-BD14-249C393964A9}");
                owned |= ex is AbandonedMutexException;
            }
            finally
            {
                if (owned)
                {
                    mutex.ReleaseMutex();
                }
                Monitor.Exit(_sync);
            }
        }

        /// <summary>
        /// Rewrites the whole file from the current property values, and FileMode.Create truncates
        /// an existing file. FileShare.ReadWrite lets other processes keep it open. The change
        /// event also reaches this instance's own watcher, so its own write is read back about a
        /// second later.
        /// </summary>
        private void Write()
        {
            Mutex mutex = CreateMutex();
            bool owned = false;
            try
            {
                owned = mutex.WaitOne(TimeSpan.FromSeconds(10));
                if (!owned)
                {
                    return;
                }

                lock (_sync)
                {
                    using (FileStream fs = new FileStream(FileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                    using (BinaryWriter bw = new BinaryWriter(fs))
                    {
                        bw.Write(Panel);
                        bw.Write(Analytic);
                        bw.Write(AnalogTransmitter);
                    }
                }
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{BDAE28B7-A964-4DB8-A177-DA901D8F6FCF}");
                owned |= ex is AbandonedMutexException;
            }
            finally
            {
                if (owned)
                {
                    mutex.ReleaseMutex();
                }
            }
        }

        public const string PanelPropertyName = "Panel";
        private uint _panel;
        public const string AnalyticPropertyName = "Analytic";
        private uint _analytic;
        public const string AnalogTransmitterPropertyName = "AnalogTransmitter";
        private uint _analogTransmitter;

        /// <summary>
        /// method is the running setter, whose name has the form set_Panel, and Substring(4) drops
        /// "set_". Example: Panel going from 5 to 4 logs "Panel GlobalError 0x0005 [...0101] --&gt;
        /// 0x0004 [...0100]", each binary part 32 digits long.
        /// </summary>
        private void LogEntry(System.Reflection.MethodBase method, uint prevValue, uint currentValue)
        {
            EventsLogger.Debug(this, method.Name.Substring(4) + " GlobalError" + 
                " 0x" + prevValue.ToString("X4") + 
                " [" + GetBin(prevValue) + "]" +
                " --> 0x" + currentValue.ToString("X4") + 
                " [" + GetBin(currentValue) + "]");
        }

        public uint Panel
        {
            get => _panel;
            set
            {
                lock (_sync)
                {
                    uint oldValue = _panel;
                    // SetProperty returns false for an unchanged value, so the file is written and
                    // the change logged only when the value really differs.
                    if (SetProperty(ref _panel, value, PanelPropertyName))
                    {
                        LogEntry(System.Reflection.MethodInfo.GetCurrentMethod(), oldValue, value);
                        Write();
                    }
                }
            }
        }

        public uint Analytic
        {
            get => _analytic;
            set
            {
                lock (_sync)
                {
                    uint oldValue = _analytic;
                    if (SetProperty(ref _analytic, value, AnalyticPropertyName))
                    {
                        LogEntry(System.Reflection.MethodInfo.GetCurrentMethod(), oldValue, value);
                        Write();
                    }
                }
            }
        }

        public uint AnalogTransmitter
        {
            get => _analogTransmitter;
            set
            {
                lock (_sync)
                {
                    uint oldValue = _analogTransmitter;
                    if (SetProperty(ref _analogTransmitter, value, AnalogTransmitterPropertyName))
                    {
                        LogEntry(System.Reflection.MethodInfo.GetCurrentMethod(), oldValue, value);
                        Write();
                    }
                }
            }
        }

        /// <summary>
        /// Static, so one lock is shared by every bus instance in the process, not one per channel.
        /// </summary>
        private static readonly object _sync = new object();

        /// <summary>
        /// Releases only the watcher; after this, file events no longer schedule a Read.
        /// </summary>
        public void Dispose()
        {
            _watcher.Dispose();
        }

        /// <summary>
        /// Base-2 text padded to 32 digits, e.g. 5 gives 29 zeros followed by 101.
        /// </summary>
        private string GetBin(uint source)
        {
            return Convert.ToString(source, 2).PadLeft(32, '0');
        }
    }
}
