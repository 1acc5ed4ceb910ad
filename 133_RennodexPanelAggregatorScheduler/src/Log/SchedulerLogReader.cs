using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Aggregator.Scheduler.Log
{
    /// <summary>
    /// Top-level view over the log root folder. It keeps one SchedulerLogPlace for each subfolder
    /// found at start or created later.
    /// </summary>
    public class SchedulerLogReader : NotifyPropertyChanged, IDisposable
    {
        private readonly FileSystemWatcher _watcher;
        private readonly SynchronizationContext _syncContext;
        private readonly ObservableCollection<SchedulerLogPlace> _logPlaces = new ObservableCollection<SchedulerLogPlace>();

        public SchedulerLogReader()
        {
            _syncContext = SynchronizationContext.Current ?? new SynchronizationContext();
            string fullName = PathHelper.GetLogFolder();
            if (!Directory.Exists(fullName))
            {
                Directory.CreateDirectory(fullName);
            }
            foreach (var dir in Directory.GetDirectories(fullName))
            {
                var tmpdir = dir;
                _syncContext.Send(state =>
                {
                    LogPlaces.Add(new SchedulerLogPlace(tmpdir));
                }, null);
            }
            // This watcher reports subfolders created in or deleted from the log root folder.
            _watcher = new FileSystemWatcher(fullName) { NotifyFilter = NotifyFilters.DirectoryName };
            _watcher.Created += Changed;
            _watcher.Deleted += Changed;
            _watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Adds a place for each created folder and drops the place for each deleted one.
        /// The path match on delete is case-sensitive, unlike the file matching in
        /// SchedulerLogPlace.
        /// </summary>
        private void Changed(object sender, FileSystemEventArgs e)
        {
            switch (e.ChangeType)
            {
                case WatcherChangeTypes.Created:
                    _syncContext.Send(state =>
                    {
                        LogPlaces.Add(new SchedulerLogPlace(e.FullPath));
                    }, null);
                    break;
                case WatcherChangeTypes.Deleted:
                    foreach (var lp in LogPlaces.Where(lp => string.Equals(lp.Path, e.FullPath)).ToArray())
                    {
                        var tmpPlace = lp;
                        _syncContext.Send(state =>
                        {
                            LogPlaces.Remove(tmpPlace);
                        }, null);
                    }
                    break;
                case WatcherChangeTypes.Changed:
                case WatcherChangeTypes.Renamed:
                case WatcherChangeTypes.All:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public ObservableCollection<SchedulerLogPlace> LogPlaces => _logPlaces;

        private readonly ObservableCollection<SchedulerLog> _logs = new ObservableCollection<SchedulerLog>();
        public ObservableCollection<SchedulerLog> Logs => _logs;

        public void Dispose()
        {
            _watcher.Dispose();
        }
    }
}
