/*
 * Keeps a scheduler event's tasks, sync lines and group actions in observable collections and
 * keeps their links consistent through collection-changed handlers. An added task gets this event
 * as parent, is joined to the group actions whose ids it lists, and gets a ChangeTracker watcher.
 * A removed task is unlinked, and any group action left with no tasks is dropped. Task changes and
 * watched task changes call UpdateDevices, which restarts a one-shot 500 ms timer, so a burst of
 * changes becomes one push of analysis settings to parallel peripheral devices. AddCloned copies
 * tasks by a serialize/deserialize round trip and rebuilds sync lines between pairs of cloned sync
 * points.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text.Json.Serialization;
using System.Threading;
using System.Xml.Serialization;
using Rennodex.Panel.Aggregator.Scheduler.Engines;
using Rennodex.Panel.Aggregator.Scheduler.Helpers;
using Rennodex.Panel.Aggregator.Scheduler.Tasks.Analysis;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Peripheral.Common;

namespace Rennodex.Panel.Aggregator.Scheduler.Model
{
    /// <summary>
    /// A scheduler element that owns tasks, sync lines and group actions, and timer-driven device
    /// updates; dispose it to stop the timer and the task watchers.
    /// </summary>
    public class SchedulerEvent : SchedulerElement, IDisposable
    {
        #region FIELDS

        private readonly SchedulerEventEngine _engine;
        private readonly ObservableCollection<SchedulerTask> _tasks
            = new ObservableCollection<SchedulerTask>();
        private readonly ObservableCollection<SchedulerSyncLine> _syncLines
            = new ObservableCollection<SchedulerSyncLine>();
        private readonly ObservableCollection<SchedulerGroupAction> _groupActions
            = new ObservableCollection<SchedulerGroupAction>();
        /// <summary>
        /// Holds one ChangeTracker per task currently in Tasks; StartWatcher overwrites the entry
        /// for a task that is added again.
        /// </summary>
        private readonly ConcurrentDictionary<SchedulerTask, ChangeTracker> _watchers 
            = new ConcurrentDictionary<SchedulerTask, ChangeTracker>();
        /// <summary>
        /// The timer is built without a due time, so it does not fire until UpdateDevices() arms it
        /// with Change.
        /// </summary>
        private readonly Timer _updateTimer;
        /// <summary>
        /// Serializes timer callbacks so two device updates never run at once.
        /// </summary>
        private object _syncUpdate = new object();
        private bool _isActive = true;
        public string IsActivePropertyName = nameof(IsActive);
        private bool _runOnce;
        public string RunOncePropertyName = nameof(RunOnce);
        private SchedulerEventStatus _status;
        public string StatusPropertyName = nameof(Status);
        private int _cycles = 1;
        private string _name;
        private bool _isExpanded = true;
        private TimeSpan _timeOfDay;
        private SchedulerDayOfWeek _dayOfWeek;
        private DateTime _lastExecutingDate;
        private SchedulerEventType _eventType;
        public string EventTypePropertyName = nameof(SchedulerEvent.EventType);
        public const string GeneratedPropertyName = nameof(SchedulerEvent.Generated);
        private bool _generated;
        public static string ProfilePropertyName = nameof(Profile);
        private string _profile;

        #endregion

        #region CTR'S

        /// <summary>
        /// The handlers are attached before anything is added, so every item added later goes
        /// through them and gets its parent and links.
        /// </summary>
        public SchedulerEvent()
        {
            _engine = new SchedulerEventEngine(this);
            _syncLines.CollectionChanged += SyncLinesCollectionChnaged;
            _tasks.CollectionChanged += TasksCollectionChanged;
            _groupActions.CollectionChanged += GroupActionsCollectionChanged;
            _updateTimer = new Timer(UpdateDevices);
        }

        #endregion
        #region METHODS

        /// <summary>
        /// A due time of 500 ms and a period of 0 fire the callback once. Each call restarts the
        /// countdown, so calls made less than 500 ms apart give a single update 500 ms after the
        /// last one.
        /// </summary>
        public void UpdateDevices()
        {
            _updateTimer.Change(500, 0);
        }

        /// <summary>
        /// Timer callback. It does nothing if the event has no Scheduler parent; otherwise the
        /// event's index in Scheduler.Events is passed to each device as its position.
        /// </summary>
        internal void UpdateDevices(object state)
        {
            lock (_syncUpdate)
            {
                var tmpScheduler = this.GetParent<Scheduler>();
                if (tmpScheduler == null) return;
                var tmpPos = tmpScheduler.Events.IndexOf(this);

                var tmpDeviceList = new List<IParallelPeripheralDevice>();
                
                // Loops over an array copy of the tasks. Tasks whose device is not an
                // IParallelPeripheralDevice, or that have no PeripheralSettings, are skipped.
                foreach (var tmpAnalisys in _tasks.OfType<AnalysisTask>().ToArray())
                {
                    var tmpDevice = tmpAnalisys.PeripheralDevice as IParallelPeripheralDevice;
                    if (tmpDevice == null || tmpAnalisys.PeripheralSettings == null)
                        continue;
                    
                    // Takes the run time from the first sample's passport, falling back to 1 when
                    // it has none or when there are no samples.
                    tmpAnalisys.PeripheralSettings.AnalysisTime = tmpAnalisys.SampleInfos.FirstOrDefault()?.Passport.analysis_time ?? 1d;

                    // Only the first vial yielded by Vial.Compile sets VialNumber; when none is
                    // yielded, the previous VialNumber stays.
                    var tmpVial = Vial.Compile(tmpAnalisys.Vials).FirstOrDefault();
                    if (tmpVial != null)
                    {
                        tmpAnalisys.PeripheralSettings.VialNumber = tmpVial.Number;
                    }

                    // Each device is listed once, however many tasks use it.
                    if (!tmpDeviceList.Contains(tmpDevice))
                        tmpDeviceList.Add(tmpDevice);
                }

                // Settings are refreshed for every qualifying task, even on an inactive event, but
                // devices are notified only when the event is active.
                if (IsActive)
                {
                    foreach (var tmpDevice in tmpDeviceList)
                    {
                        // For each device, only the active analysis tasks bound to it are sent, in
                        // task order; inactive tasks are left out even though their settings were
                        // refreshed above.
                        var tmpTasks =
                            _tasks.OfType<AnalysisTask>().ToArray().
                            Where(t => t.PeripheralDevice == tmpDevice && t.IsActive).ToArray();

                        tmpDevice.ProcessVials(tmpTasks.Select(t => t.PeripheralSettings), tmpPos);
                    }
                }
            }
        }

        /// <summary>
        /// New group actions get this event as parent, and every task is matched again against the
        /// group actions by id. The Contains check stops a task that is already linked from being
        /// added twice. Removed actions only lose their parent.
        /// </summary>
        void GroupActionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (SchedulerGroupAction tmpAction in e.NewItems.OfType<SchedulerGroupAction>())
                {
                    tmpAction.Parent = this;
                }
                Tasks.ProcessAll(t => UpdateGroupActionsTasks(t, (tasks, task) =>
                {
                    if (!tasks.Contains(task))
                    {
                        tasks.Add(task);
                    }
                }));
            }

            if (e.OldItems != null)
            {
                foreach (SchedulerGroupAction tmpAction in e.OldItems.OfType<SchedulerGroupAction>())
                {
                    tmpAction.Parent = null;
                }
            }
        }

        /// <summary>
        /// Wires each added task: it sets the parent, links the task to its group actions and
        /// subscribes to the task's id and sync-point collections, then calls Initialize and starts
        /// a watcher. Removal undoes these steps, and removing an emptied group action from
        /// _groupActions in turn runs GroupActionsCollectionChanged, which clears that action's
        /// parent.
        /// </summary>
        void TasksCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var tmpTask in e.NewItems.OfType<SchedulerTask>())
                {
                    tmpTask.Parent = this;
                    UpdateGroupActionsTasks(tmpTask, (tasks, task) => tasks.Add(task));
                    tmpTask.GroupActions.CollectionChanged += TaskGroupActionsCollectionChanged;
                    tmpTask.SyncPoints.CollectionChanged += SyncPointsColelctionChanged;

                    tmpTask.Initialize();
                    StartWatcher(tmpTask);
                }
            }

            if (e.OldItems != null)
            {
                foreach (var tmpTask in e.OldItems.OfType<SchedulerTask>())
                {
                    tmpTask.Parent = null;
                    var tmpEmptyGroupActions = UpdateGroupActionsTasks(tmpTask, (tasks, task) =>
                    {
                        tasks.Remove(task);
                    }).Where(a => a.Tasks.Count == 0);
                    foreach (var tmpGroupAction in tmpEmptyGroupActions)
                    {
                        _groupActions.Remove(tmpGroupAction);
                    }
                    tmpTask.GroupActions.CollectionChanged -= TaskGroupActionsCollectionChanged;
                    tmpTask.SyncPoints.CollectionChanged -= SyncPointsColelctionChanged;
                    
                    StopWatcher(tmpTask);
                }
            }

            // Runs after any change to the task list, including a Reset or Move that has neither
            // new nor old items.
            UpdateDevices();
            RaisePropertyChanged();
        }

        /// <summary>
        /// Stopping first means a task that is added again never keeps two trackers. Removing the
        /// handler before adding it guards against a double subscription. The handler is
        /// WatcherChanged.
        /// </summary>
        void StartWatcher(SchedulerTask task)
        {
            StopWatcher(task);
            var tmpWatcher = new ChangeTracker(task, null, null, 3);
            tmpWatcher.Changed -= WatcherChanged;
            tmpWatcher.Changed += WatcherChanged;
            _watchers[task] = tmpWatcher;
        }
        /// <summary>
        /// Unsubscribes and disposes the tracker but keeps its dictionary entry; StartWatcher
        /// overwrites that entry and Dispose clears the dictionary.
        /// </summary>
        void StopWatcher(SchedulerTask task)
        {
            if (_watchers.TryGetValue(task, out var tmpWatcher))
            {
                tmpWatcher.Changed -= WatcherChanged;
                tmpWatcher.Dispose();
            }
        }

        /// <summary>
        /// Changes reported by an IInstrument or a Param sender do not schedule a device update;
        /// every other change does.
        /// </summary>
        void WatcherChanged(object sender, EventArgs e)
        {
            if (sender is IInstrument || sender is Param) return;
            UpdateDevices();
        }

        /// <summary>
        /// Mirrors a task's sync-point changes into the sync line whose Id matches each point's
        /// SyncLineId.
        /// </summary>
        void SyncPointsColelctionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var tmpSyncPoint in e.NewItems.OfType<SchedulerSyncPoint>().ToArray())
                {
                    UpdateSyncLine(tmpSyncPoint, (points, syncPoint) => points.Add(syncPoint));
                }
            }

            if (e.OldItems != null)
            {
                foreach (var tmpSyncPoint in e.OldItems.OfType<SchedulerSyncPoint>().ToArray())
                {
                    UpdateSyncLine(tmpSyncPoint, (points, syncPoint) => points.Remove(syncPoint));
                }
            }
        }

        /// <summary>
        /// Applies the action to every sync line whose Id equals the point's SyncLineId; nothing
        /// happens when no line matches.
        /// </summary>
        internal void UpdateSyncLine(SchedulerSyncPoint point, Action<ObservableCollection<SchedulerSyncPoint>, SchedulerSyncPoint> action)
        {
            _syncLines.Where(sl => sl.Id == point.SyncLineId).ProcessAll(sl => action(sl.SyncPoints, point));
        }

        /// <summary>
        /// The sender is a task's list of group-action ids, and its Owner is that task. An added id
        /// links the task to the matching group actions. A removed id unlinks it, and a group
        /// action left with no tasks is removed from the event.
        /// </summary>
        private void TaskGroupActionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var tmpTaskActions = sender as GroupActionIds;
            if (tmpTaskActions == null) return;
            var tmpTask = tmpTaskActions.Owner;

            if (e.NewItems != null)
            {
                foreach (var tmpNew in e.NewItems.OfType<string>())
                {
                    // Passing only the actions with the new id keeps the task from being added
                    // again to actions it already belongs to.
                    UpdateGroupActionsTasks(tmpTask, (tasks, task) =>
                    {
                        tasks.Add(task);
                    }, _groupActions.Where(ga => ga.Id == tmpNew).ToArray());
                }
            }

            if (e.OldItems != null)
            {
                foreach (var tmpOld in e.OldItems.OfType<string>())
                {
                    var tmpActions = _groupActions.Where(a => a.Id == tmpOld).ToArray();
                    foreach (var tmpAction in tmpActions)
                    {
                        tmpAction.Tasks.Remove(tmpTask);
                        if (tmpAction.Tasks.Count == 0)
                        {
                            GroupActions.Remove(tmpAction);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves each id in the task's GroupActions to the first action with that Id in
        /// groupActions, which defaults to all of this event's actions, and ignores ids with no
        /// match. It applies the action to each resolved action's Tasks and returns the resolved
        /// actions. For example, a task listing two ids of which only one matches touches, and
        /// returns, one action.
        /// </summary>
        IEnumerable<SchedulerGroupAction> UpdateGroupActionsTasks(SchedulerTask task, 
                Action<ObservableCollection<SchedulerTask>, SchedulerTask> action,
                IEnumerable<SchedulerGroupAction> groupActions = null)
        {
            groupActions = groupActions ?? _groupActions;

            var tmpActions = task.GroupActions
                .Select(ga => groupActions.FirstOrDefault(g => g.Id == ga))
                .Where(g => g != null).ToArray();

            tmpActions.ProcessAll(a => action(a.Tasks, task));
            return tmpActions;
        }

        /// <summary>
        /// A new sync line collects every existing task sync point that carries its Id. For a
        /// removed line, its points are taken off it and their SyncLine and SyncLineId are cleared
        /// so no point refers to it, and then the line is disposed.
        /// </summary>
        void SyncLinesCollectionChnaged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var tmpLine in e.NewItems.OfType<SchedulerSyncLine>())
                {
                    var line = tmpLine;
                    _tasks.SelectMany(t => t.SyncPoints).Where(sp => sp.SyncLineId == line.Id).
                        ToArray().ProcessAll(line.SyncPoints.Add);
                }
            }

            if (e.OldItems != null)
            {
                foreach (var tmpLine in e.OldItems.OfType<SchedulerSyncLine>())
                {
                    var line = tmpLine;
                    _tasks.SelectMany(t => t.SyncPoints).Where(sp => sp.SyncLineId == line.Id).
                        ToArray().ProcessAll(p =>
                        {
                            line.SyncPoints.Remove(p);
                            p.SyncLine = null;
                            p.SyncLineId = null;
                        });

                    tmpLine.Dispose();
                }
            }
        }

        #region SERIALIZABLE PROPERTIES

        [JsonIgnore]
        public SchedulerEventEngine Engine
        {
            get { return _engine; }
        }
        public ObservableCollection<SchedulerGroupAction> GroupActions
        {
            get { return _groupActions; }
        }
        public ObservableCollection<SchedulerTask> Tasks
        {
            get { return _tasks; }
        }
        public ObservableCollection<SchedulerSyncLine> SyncLines
        {
            get { return _syncLines; }
        }

        /// <summary>
        /// The setter reports both IsActive and Status as changed because Status depends on
        /// IsActive; switching to true also resets the event.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (SetProperty(ref _isActive, value, IsActivePropertyName, StatusPropertyName) && value)
                {
                    Reset();
                }
            }
        }

        public bool RunOnce
        {
            get { return _runOnce; }
            set { SetProperty(ref _runOnce, value, RunOncePropertyName); }
        }

        /// <summary>
        /// Reads as Disabled while the event is inactive. A value set during that time is stored
        /// and shows once the event is active again.
        /// </summary>
        public SchedulerEventStatus Status
        {
            get
            {
                if (!IsActive)
                    return SchedulerEventStatus.Disabled;
                return _status;
            }
            set { SetProperty(ref _status, value, StatusPropertyName); }
        }
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { SetProperty(ref _isExpanded, value); }
        }

        #endregion
        #region VIRTUAL METHODS

        /// <summary>
        /// Puts the event back to Waiting and resets every task.
        /// </summary>
        public virtual void Reset()
        {
            Status = SchedulerEventStatus.Waiting;
            _tasks.ProcessAll(t => t.Reset());
        }

        /// <summary>
        /// Deep-copies the given tasks through Serialize/Deserialize and clears their TaskId.
        /// Analysis tasks are also set to Waiting, and each sample's Id, ChromatogramId and PackId
        /// are cleared, so the copies count as new. With index &lt; 0 the copies are appended;
        /// otherwise they are inserted in order starting at index.
        /// </summary>
        public void AddCloned(SchedulerTask[] tasks, int index = -1)
        {
            var tmpDeserializedTasks = tasks.Select(t => t.Serialize()).ToArray().
                Select(SchedulerSerializer.Deserialize<SchedulerTask>).ToArray();

            foreach (var tmpTask in tmpDeserializedTasks)
            {
                tmpTask.TaskId = null;
                var tmpAnalysis = tmpTask as AnalysisTask;
                if (tmpAnalysis != null)
                {
                    tmpAnalysis.Status = SchedulerTaskStatus.Waiting;
                    foreach (var tmpInfo in tmpAnalysis.SampleInfos)
                    {
                        tmpInfo.Id = null;
                        tmpInfo.ChromatogramId = 0;
                        tmpInfo.PackId = 0;
                    }
                }

            }

            if (tmpDeserializedTasks.Length == 0) return;
            for (int i = 0; i < tmpDeserializedTasks.Length; i++)
            {
                var task = tmpDeserializedTasks[i];
                // Connections are cleared and sync-line ids are removed while the copies are
                // inserted; the ids are restored in the next loop.
                task.SyncPointsConnections.Items.Clear();
                task.SyncPoints.ProcessAll(sp => sp.SyncLineId = null);
                if (index < 0)
                {
                    this.Tasks.Add(task);
                }
                else
                {
                    this.Tasks.Insert(index + i, task);
                }
            }

            for (int i = 0; i < tmpDeserializedTasks.Length; i++)
            {
                var tmpOrigin = tasks[i];
                var tmpCloned = tmpDeserializedTasks[i];
                // Ids are copied position by position, and only when the original and the copy
                // have the same number of sync points.
                if (tmpOrigin.SyncPoints.Count == tmpCloned.SyncPoints.Count)
                {
                    for (int j = 0; j < tmpCloned.SyncPoints.Count; j++)
                    {
                        tmpCloned.SyncPoints[j].SyncLineId = tmpOrigin.SyncPoints[j].SyncLineId;
                    }
                }

            }

            // Groups the copies' sync points by restored line id. The event is taken from the
            // first copy's parent, which is the event the copies were just added to.
            var tmpConnectedPoints = tmpDeserializedTasks.SelectMany(ni => ni.SyncPoints)
                .Where(sp => !String.IsNullOrEmpty(sp.SyncLineId)).GroupBy(sp => sp.SyncLineId);
            var tmpEv = tmpDeserializedTasks.FirstOrDefault()?.GetParent<SchedulerEvent>();
            if (tmpEv == null) return;

            foreach (var tmpConnectedGroup in tmpConnectedPoints)
            {
                // A line is rebuilt only when exactly two copied points share an id. For example,
                // copying a single task whose point was linked to a task that was not copied gives
                // a group of one, and its id is cleared; groups of three or more are cleared the
                // same way.
                if (tmpConnectedGroup.Count() != 2)
                {
                    tmpConnectedGroup.ProcessAll(sp => sp.SyncLineId = null);
                    continue;

                }

                // A fresh line is added to the event, and the two copied points are then attached
                // to it.
                var tmpSl = new SchedulerSyncLine();
                tmpEv.SyncLines.Add(tmpSl);

                tmpConnectedGroup.ProcessAll(sp => tmpSl.SyncPoints.Add(sp));
            }
        }

        #endregion

        #region NOT SERIALIZABLE PROPERTIES

        /// <summary>
        /// Not written to XML directly; it goes through TimeOfDayLong as ticks. For example,
        /// 01:00:00 is stored as 36,000,000,000 ticks (100 ns each).
        /// </summary>
        [XmlIgnore]
        public TimeSpan TimeOfDay
        {
            get { return _timeOfDay; }
            set { SetProperty(ref _timeOfDay, value); }
        }

        [Browsable(false)]
        [XmlElement("TimeOfDay")]
        public long TimeOfDayLong
        {
            get { return TimeOfDay.Ticks; }
            set { TimeOfDay = new TimeSpan(value); }
        }

        public SchedulerDayOfWeek DayOfWeek
        {
            get { return _dayOfWeek; }
            set { SetProperty(ref _dayOfWeek, value); }
        }

        /// <summary>
        /// A plain field setter: it raises no change notification and is left out of XML.
        /// </summary>
        [XmlIgnore]
        internal DateTime LastExecutingDate
        {
            get { return _lastExecutingDate; }
            set { _lastExecutingDate = value; }
        }

        public SchedulerEventType EventType
        {
            get { return _eventType; }
            set { SetProperty(ref _eventType, value, EventTypePropertyName); }
        }

        public bool Generated
        {
            get { return _generated; }
            set { SetProperty(ref _generated, value, GeneratedPropertyName); }
        }

        public int Cycles
        {
            get { return _cycles; }
            // Math.Max keeps the value at 1 or above, so any value below 1 is stored as 1.
            set { SetProperty(ref _cycles, Math.Max(value, 1)); }
        }

        public string Profile
        {
            get => _profile;
            set => SetProperty(ref _profile, value, ProfilePropertyName);
        }
        #endregion


        #endregion
    
        #region IDisposable

        /// <summary>
        /// Disposes the timer, then stops each watcher over a copy of the entries and empties the
        /// dictionary.
        /// </summary>
        public void Dispose()
        {
            _updateTimer.Dispose();
            _watchers.ToArray().ProcessAll(w => StopWatcher(w.Key));
            _watchers.Clear();
        }

        #endregion
    }

    /// <summary>
    /// Only fixes EventType to Time when constructed.
    /// </summary>
    [Serializable]
    public class TimeSchedulerEvent : SchedulerEvent
    {
        public TimeSchedulerEvent()
        {
            EventType = SchedulerEventType.Time;
        }
    }

    /// <summary>
    /// Only fixes EventType to Ready when constructed.
    /// </summary>
    [Serializable]
    public class ReadySchedulerEvent : SchedulerEvent
    {
        public ReadySchedulerEvent()
        {
            EventType = SchedulerEventType.Ready;
        }
    }
}
