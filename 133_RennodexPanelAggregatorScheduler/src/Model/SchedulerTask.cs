/*
 * Forms the abstract base for tasks that a scheduler event runs. It keeps cycle settings and
 * progress, an active flag that turns the reported Status into Disabled, a GUID task id, group
 * action ids and a per-task engine. Its SyncPoints list begins with a fixed Start point and ends
 * with a fixed Finish point, and the subclass's InternalSyncPoints are mirrored between them as
 * that collection changes. Mirroring runs on the GUI thread and updates sync line membership
 * through the parent SchedulerEvent. SyncPointsConnections carries each point's sync line id
 * through serialization, and ToProxy and FromProxy copy the task's state to and from a
 * SchedulerTaskProxy.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Rennodex.Panel.Aggregator.Scheduler.Engines;
using Rennodex.Panel.Aggregator.Scheduler.Helpers;
using Rennodex.Panel.Aggregator.Scheduler.Proxy;
using Rennodex.Panel.Aggregator.Scheduler.Tasks.Analysis;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.Panel.Aggregator.Scheduler.Model
{
    [Serializable()]
    public abstract class SchedulerTask : SchedulerElement, IPluginMetadata, IDisposable
    {
        private readonly SchedulerTaskEngine _engine;

        public const string IsExpandedPropertyName = "IsExpanded";
        private bool _isExpanded = true;

        public string CyclesCompletedPropertyName = "CyclesCompleted";
        private int _cyclesCompleted;

        private SchedulerTaskStatus _status;
        [XmlIgnore]
        [Browsable(false)]
        public SchedulerTaskEngine Engine
        {
            get { return _engine; }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { SetProperty(ref _isExpanded, value, IsExpandedPropertyName); }
        }

        private bool _isActive = true;

        public bool IsActive
        {
            get { return _isActive; }
            // Status is derived from IsActive, so its name is passed to SetProperty as well;
            // listeners can then refresh Status when the task is enabled or disabled.
            set { SetProperty(ref _isActive, value, "IsActive", "Status"); }
        }

        private int _cycles = 1;
        public int Cycles
        {
            get { return _cycles; }
            // Fewer than one cycle is not allowed: 0 or -2 is stored as 1.
            set { SetProperty(ref _cycles, Math.Max(value, 1)); }
        }

        [XmlIgnore]
        [Browsable(false)]
        public int CyclesCompleted
        {
            get { return _cyclesCompleted; }
            protected set
            {
                SetProperty(ref _cyclesCompleted, value, CyclesCompletedPropertyName);
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public SchedulerTaskStatus Status
        {
            // An inactive task reports Disabled whatever the stored status is; the stored value
            // shows again once the task is made active.
            get { return IsActive ? _status : SchedulerTaskStatus.Disabled; }
            set { SetProperty(ref _status, value); }
        }

        private SchedulerSyncPoint _currentSyncPoint;
        [XmlIgnore]
        [Browsable(false)]
        public SchedulerSyncPoint CurrentSyncPoint
        {
            get { return _currentSyncPoint; }
            internal set { SetProperty(ref _currentSyncPoint, value); }
        }

        public abstract string Id { get; }

        public abstract string Name { get; }

        public static string TaskIdPropertyName = "TaskId";

        private string _taskId = Guid.NewGuid().ToString("N");

        public string TaskId
        {
            get { return _taskId; }
            // A null id is replaced by a fresh GUID, so TaskId is never null.
            set { SetProperty(ref _taskId, value ?? Guid.NewGuid().ToString("N"), TaskIdPropertyName); }
        }

        private string _groupId;

        [Browsable(false)]
        public string GroupId
        {
            get { return _groupId; }
            set { SetProperty(ref _groupId, value); }
        }

        public const string RunOncePropertyName = "RunOnce";

        private bool _runOnce;

        public bool RunOnce
        {
            get { return _runOnce; }
            set { SetProperty(ref _runOnce, value, RunOncePropertyName); }
        }

        public const string RunnedPropertyName = "Runned";

        private bool _runned;

        /// <summary>
        /// Not serialized, so a task created by deserialization starts with Runned false.
        /// </summary>
        [XmlIgnore]
        public bool Runned
        {
            get { return _runned; }
            set { SetProperty(ref _runned, value, RunnedPropertyName); }
        }

        public abstract bool GetNextCycleStep();

        public abstract void PrepareToNextAnalysis(SchedulerEvent @event);

        public abstract void Initialize();

        [Browsable(false)]
        public Common.Helpers.SerializableDictionary<string, string> SyncPointsConnections
        {
            // Before returning, the map is refreshed from the current points so that serialization
            // writes their present sync line ids; entries for points no longer in SyncPoints stay
            // in the map.
            get
            {
                foreach (var syncPoint in SyncPoints)
                {
                    _syncPointsConnections[syncPoint.Id] = syncPoint.SyncLineId;
                }
                return _syncPointsConnections;
            }

            set
            {
                // Replaces the map and pushes the stored sync line id back onto each current
                // point, looked up by the point's Id.
                _syncPointsConnections = value;
                foreach (var syncPoint in SyncPoints)
                {
                    syncPoint.SyncLineId = _syncPointsConnections[syncPoint.Id];
                }
            }
        }

        private readonly GroupActionIds _groupActions = new GroupActionIds();

        [Browsable(false)]
        public ObservableCollection<string> GroupActions
        {
            get { return _groupActions; }
        }

        /// <summary>
        /// Field initializers have already created StartSyncPoint and FinishSyncPoint when this
        /// body runs, so they can be parented and added first; points added to InternalSyncPoints
        /// afterwards are placed between them by the change handler.
        /// </summary>
        protected SchedulerTask()
        {
            _groupActions.Owner = this;
            _engine = new SchedulerTaskEngine(this);
            StartSyncPoint.Parent = this;
            FinishSyncPoint.Parent = this;
            SyncPoints.Add(StartSyncPoint);
            SyncPoints.Add(FinishSyncPoint);
            // InternalSyncPoints is read here while the subclass is still being constructed; a
            // null collection leaves the task with only the Start and Finish points.
            if (InternalSyncPoints == null) return;

            // Removing the handler before adding it keeps it subscribed exactly once.
            InternalSyncPoints.CollectionChanged -= InternalSyncPointsCollectionChanged;
            InternalSyncPoints.CollectionChanged += InternalSyncPointsCollectionChanged;
        }

        /// <summary>
        /// The Id is a fixed literal, so the start point has the same Id in every task; this is
        /// what lets SyncPointsConnections and FromProxy match it by Id after a reload.
        /// </summary>
        protected SchedulerSyncPoint StartSyncPoint = new SchedulerSyncPoint
        {
            Id = "{dd249ecb-7a74-4c98-b2a4-0551a9a1e639}",
            Name = Properties.Resources.Start
        };

        protected SchedulerSyncPoint FinishSyncPoint = new SchedulerSyncPoint
        {
            Id = "{0d49fe4f-e411-40f2-9b97-6a7100c85a02}",
            Name = Properties.Resources.Finish
        };

        [XmlIgnore]
        [Browsable(false)]
        public ObservableCollection<SchedulerSyncPoint> SyncPoints
        {
            get { return _syncPointsCache; }
        }

        protected abstract ObservableCollection<SchedulerSyncPoint> InternalSyncPoints { get; } 

        private readonly ObservableCollection<SchedulerSyncPoint> _syncPointsCache = new ObservableCollection<SchedulerSyncPoint>();

        private Common.Helpers.SerializableDictionary<string, string> _syncPointsConnections = new Common.Helpers.SerializableDictionary<string, string>();

        private void InternalSyncPointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The parent SchedulerEvent is looked up when the action runs and is used to remove
            // the point from its sync line or add it to one.
            Action action = () =>
            {
                var @event = this.GetParent<SchedulerEvent>();

                if (e.OldItems != null)
                {
                    foreach (var item in e.OldItems.OfType<SchedulerSyncPoint>())
                    {
                        SyncPoints.Remove(item);
                        item.Parent = null;
                        if (!string.IsNullOrEmpty(item.SyncLineId))
                        {
                            @event.UpdateSyncLine(item, (points, point) => points.Remove( point));
                        }
                    }
                }
                if (e.NewItems != null)
                {
                    foreach (var item in e.NewItems.OfType<SchedulerSyncPoint>())
                    {
                        // The offset of one skips the Start point at index 0: an internal point
                        // added at index 0 goes to index 1, right after Start, and one added at
                        // index 2 goes to index 3.
                        SyncPoints.Insert(e.NewStartingIndex + 1, item);
                        item.Parent = this;
                        // The sync line id saved for this point's Id is restored before the point
                        // is joined to that line.
                        item.SyncLineId = _syncPointsConnections[item.Id];
                        if (!string.IsNullOrEmpty(item.SyncLineId))
                        {
                            @event.UpdateSyncLine(item, (points, point) => points.Add(point));
                        }
                    }
                }
            };

            // Changes made off the GUI thread are marshalled onto it, so this handler modifies
            // SyncPoints only on the GUI thread.
            if (!PanelThreadHelper.IsGuiThread())
            {
                PanelThreadHelper.Invoke(action);
            }
            else
            {
                action();
            }

        }

        /// <summary>
        /// Returns Start, the internal points and Finish in that order, and sets this task as the
        /// parent of each one.
        /// </summary>
        private IEnumerable<SchedulerSyncPoint> BuildSyncPointsCache()
        {
            var points = new List<SchedulerSyncPoint> { StartSyncPoint };
            points.AddRange(InternalSyncPoints);
            points.Add(FinishSyncPoint);
            points.ProcessAll(sp => { sp.Parent = this; });
            return points;
        }

        public virtual void Reset()
        {
            Status = SchedulerTaskStatus.Waiting;
        }

        public abstract SchedulerTask CreateInstance();

        public abstract void Dispose();

        public abstract SchedulerTaskProxy GetTaskProxy();

        /// <summary>
        /// Updates this instance in place and returns it. Cycles goes through its setter, so a
        /// proxy value of 0 becomes 1. Group action ids are replaced by those in the proxy. Proxy
        /// points are matched by Id and only their sync line id is copied; proxy points with no
        /// match are ignored.
        /// </summary>
        public virtual SchedulerTask FromProxy(SchedulerTaskProxy task)
        {
            var syncTask = this;
            syncTask.Cycles = task.Cycles;
            syncTask.GroupActions.Clear();
            if (task.GroupActions != null)
            {
                foreach (var groupActionProxy in task.GroupActions)
                {
                    syncTask.GroupActions.Add(groupActionProxy.Id);
                }
            }
            syncTask.GroupId = task.GroupId;
            syncTask.IsActive = task.IsActive;
            if (task.SyncPoints != null)
            {
                foreach (var syncPointProxy in task.SyncPoints)
                {
                    var syncTaskSyncPoint = syncTask.SyncPoints.FirstOrDefault(syncPoint => syncPoint.Id == syncPointProxy.Id);
                    if (syncTaskSyncPoint != null)
                    {
                        syncTaskSyncPoint.SyncLineId = syncPointProxy.SyncLineId;
                    }
                }
            }

            return syncTask;
        }

        public virtual SchedulerTaskProxy ToProxy()
        {
            // If the subclass returns no proxy, the whole conversion returns null.
            var task = GetTaskProxy();
            if (task == null) return null;
            var schedulerTask = this;
            var schedulerEvent = schedulerTask.GetParent<SchedulerEvent>();
            task.Cycles = schedulerTask.Cycles;
            // Group action ids are resolved against the parent event's GroupActions, and ids with
            // no match are dropped, so ids a and b with only a defined produce one proxy.
            task.GroupActions = schedulerTask.GroupActions
                    .Select(gas =>
                    {
                        var groupAction = schedulerEvent.GroupActions.FirstOrDefault(g => g.Id == gas);
                        return groupAction == null ? null : groupAction.ToProxy();
                    })
                    .Where(g => g != null)
                    .ToArray();
            task.CyclesCompleted = schedulerTask.CyclesCompleted;
            task.GroupId = schedulerTask.GroupId;
            task.IsActive = schedulerTask.IsActive;
            task.Id = schedulerTask.Id;
            task.Name = schedulerTask.Name;
            // Read through the getter, so the proxy of an inactive task carries Disabled.
            task.Status = schedulerTask.Status;
            task.SyncPoints = schedulerTask.SyncPoints.Select(sp => sp.ToProxy()).ToArray();
            task.TaskId = schedulerTask.TaskId;
            return task;
        }
    }

    /// <summary>
    /// Holds the group action ids and records the task that owns them; the task's constructor sets
    /// Owner.
    /// </summary>
    public class GroupActionIds : ObservableCollection<string>
    {
        public SchedulerTask Owner { get; internal set; }
    }
}
