/*
 * Describes one synchronization point within a scheduler task: its identity, its display data, the
 * sync line it belongs to, and a status that only the internal Start, Finish and Reset methods
 * change. Start raises Started between the Synchronizing and Processing states, so a subscribed
 * sync line can hold the calling thread there until its peers arrive. Finish marks the point
 * Finished and then raises Finished. The link to a line is kept both as an object reference, which
 * XML serialization skips, and as SyncLineId, which is serialized.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Aggregator.Scheduler.Model
{
    [Serializable]
    public class SchedulerSyncPoint : SchedulerElement
    {
        /// <summary>
        /// Each new point gets a 32-character hex GUID without hyphens; the setter can replace it
        /// with a stored id.
        /// </summary>
        private string _id = Guid.NewGuid().ToString("N");

        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                SetProperty(ref _name, value);
            }
        }

        public string Id
        {
            get { return _id; }
            set
            {
                SetProperty(ref _id, value);
            }
        }

        private string _icon;

        public string IconPropertyName = "Icon";

        public string Icon
        {
            get { return _icon; }
            set { SetProperty(ref _icon, value, IconPropertyName); }
        }

        private SchedulerSyncLine _syncLine;

        [Browsable(false)]
        [XmlIgnore]
        public SchedulerSyncLine SyncLine
        {
            get { return _syncLine; }
            set { SetProperty(ref _syncLine, value); }
        }

        private string _syncLineId;

        [Browsable(false)]
        public string SyncLineId
        {
            get { return _syncLineId; }
            set { SetProperty(ref _syncLineId, value); }
        }

        public event Action<SchedulerSyncPoint> Finished;

        protected virtual void RaiseFinished()
        {
            var handler = Finished;
            if (handler != null) handler(this);
        }

        private SchedulerSyncPointStatus _status;
        public SchedulerSyncPointStatus Status
        {
            get { return _status; }
            private set { SetProperty(ref _status, value); }
        }

        public event Action<SchedulerSyncPoint> Started;

        protected virtual void RaiseStarted()
        {
            var handler = Started;
            if (handler != null) handler(this);
        }


        internal void Finish()
        {
            Status = SchedulerSyncPointStatus.Finished;
            RaiseFinished();
        }

        internal void Start()
        {
            // Handlers run synchronously on this thread, so Status reads Synchronizing for as long
            // as any handler blocks and becomes Processing only after they all return.
            Status = SchedulerSyncPointStatus.Synchronizing;
            RaiseStarted();
            Status = SchedulerSyncPointStatus.Processing;
        }

        internal void Reset()
        {
            Status = SchedulerSyncPointStatus.Waiting;
        }

        /// <summary>
        /// Defaults to work that returns true; the setter assigns without raising a change
        /// notification.
        /// </summary>
        private Func<bool?> _work = () => true;
        public Func<bool?> Work
        {
            get { return _work; }
            set { _work = value; }
        }

        private double _waitingTime;

        public string WaitingTimePropertyName = "WaitingTime";

        public double WaitingTime
        {
            get { return _waitingTime; }
            set { SetProperty(ref _waitingTime, value, WaitingTimePropertyName); }
        }
    }
}
