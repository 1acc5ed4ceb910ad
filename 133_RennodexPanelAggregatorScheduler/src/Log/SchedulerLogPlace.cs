/*
 * Keeps an observable list of SchedulerLog entries for one log subfolder. Existing .schlog files
 * are read at construction, and a file watcher then adds, removes or refreshes entries as files
 * change. Each list change is sent through the synchronization context captured at construction,
 * and each log added gets LogPlace pointing back here until it is removed.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Aggregator.Scheduler.Log
{
    public class SchedulerLogPlace : NotifyPropertyChanged, IDisposable
    {
        private readonly FileSystemWatcher _watcher;
        private readonly SynchronizationContext _syncContext;

        public SchedulerLogPlace(string path)
        {
            // Subscribing before the initial scan ensures the logs found at start also get their
            // LogPlace set.
            _logs.CollectionChanged += LogsCollectionChanged;
            // Captured before any AddLog call, since AddLog sends through it. With no current
            // context, the base context runs the delegate inline on the calling thread.
            _syncContext = SynchronizationContext.Current ?? new SynchronizationContext();
            _path = path;
            if (Directory.Exists(Path))
            {
                foreach (var file in Directory.EnumerateFiles(Path, "*" + PathHelper.LogFileExtension))
                {
                    AddLog(file);
                }
                // The watcher exists only when the folder does, which is why Dispose uses a null
                // check.
                _watcher = new FileSystemWatcher(path);
                _watcher.Changed += Changed;
                _watcher.Created += Changed;
                _watcher.Deleted += Changed;
                _watcher.EnableRaisingEvents = true;
            }
        }

        private void LogsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems.OfType<SchedulerLog>())
                {
                    item.LogPlace = this;
                }
            }
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems.OfType<SchedulerLog>())
                {
                    item.LogPlace = null;
                }
            }
        }

        /// <summary>
        /// Maps each watcher change to an add, a removal or an in-place refresh; the other change
        /// types do nothing.
        /// </summary>
        private void Changed(object sender, FileSystemEventArgs e)
        {
            switch (e.ChangeType)
            {
                case WatcherChangeTypes.Created:
                    AddLog(e.FullPath);
                    break;
                case WatcherChangeTypes.Deleted:
                    RemoveLog(e.FullPath);
                    break;
                case WatcherChangeTypes.Changed:
                    ChangeLog(e.FullPath);
                    break;
                case WatcherChangeTypes.Renamed:
                case WatcherChangeTypes.All:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void AddLog(string path)
        {
            _syncContext.Send(state =>
            {
                Logs.Add(new SchedulerLog(path));
            }, null);
        }

        private void RemoveLog(string path)
        {
            _syncContext.Send(state =>
            {
                // Matches paths ignoring case and snapshots the matches with ToArray before
                // removing them, so the collection is not changed while it is enumerated.
                foreach (var log in Logs.Where(l => string.Equals(l.Path, path, StringComparison.InvariantCultureIgnoreCase)).ToArray())
                {
                    Logs.Remove(log);
                }
            }, null);
        }

        /// <summary>
        /// Reads the file into a new SchedulerLog and copies its plan into the existing entry, so
        /// bindings on that entry stay valid. An unknown path is added as a new entry instead.
        /// </summary>
        private void ChangeLog(string path)
        {
            _syncContext.Send(state =>
            {
                var log = new SchedulerLog(path);
                var old = Logs.FirstOrDefault(l => string.Equals(l.Path, path, StringComparison.InvariantCultureIgnoreCase));
                if (old != null)
                {
                    log.CopyTo(old);
                }
                else
                {
                    Logs.Add(log);
                }
            }, null);
        }

        private readonly string _path;

        public string Path => _path;

        public string Name => !string.IsNullOrEmpty(Path) ? System.IO.Path.GetFileNameWithoutExtension(Path) : null;

        private readonly ObservableCollection<SchedulerLog> _logs = new ObservableCollection<SchedulerLog>();
        public ObservableCollection<SchedulerLog> Logs => _logs;

        public void Dispose()
        {
            _watcher?.Dispose();
        }
    }
}
