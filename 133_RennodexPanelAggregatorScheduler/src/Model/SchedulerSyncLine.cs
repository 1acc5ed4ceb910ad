/*
 * Acts as a reusable barrier that joins sync points from different tasks. Points added to
 * SyncPoints are wired to this line and to their Started events, and points that are removed are
 * unwired. When a point starts, the first arrival of a round sizes a CountdownEvent by the number
 * of suitable points. Every arrival signals it once and blocks until the count reaches zero, then
 * waits out its own WaitingTime if that is positive. Abort releases all waiting threads and drops
 * the current round, and Dispose only calls Abort.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Aggregator.Scheduler.Helpers;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Aggregator.Scheduler.Model
{
    public class SchedulerSyncLine : SchedulerElement, IDisposable
    {
        private readonly ObservableCollection<SchedulerSyncPoint> _syncPoints = new ObservableCollection<SchedulerSyncPoint>();

        private bool _isAborted;

        private readonly ManualResetEvent _finishedEvent = new ManualResetEvent(false);

        private CountdownEvent _countdownEvent;

        private string _id = Guid.NewGuid().ToString("N");

        private string _name;

        public SchedulerSyncLine()
        {
            _syncPoints.CollectionChanged += SyncPointsCollectionChanged;
        }

        /// <summary>
        /// Keeps each point's SyncLine and SyncLineId in step with membership, so a point moved out
        /// of this line no longer signals or waits on its barrier.
        /// </summary>
        private void SyncPointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems.OfType<SchedulerSyncPoint>())
                {
                    item.Started += SyncPointStarted;
                    item.SyncLine = this;
                    item.SyncLineId = Id;
                }
            }

            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems.OfType<SchedulerSyncPoint>())
                {
                    item.Started -= SyncPointStarted;
                    item.SyncLine = null;
                    item.SyncLineId = null;
                }
            }
        }

        private void SyncPointStarted(SchedulerSyncPoint syncPoint)
        {
            CountdownEvent countdownEvent;
            lock (this)
            {
                // A new round begins when none exists or the previous one has already reached
                // zero. Example: with three suitable points, the first arrival creates a count of
                // 3 and signals it to 2, the second signals it to 1, and the third to 0, which
                // releases all three; the next arrival then starts a fresh round.
                if (_countdownEvent == null || _countdownEvent.IsSet)
                {
                    // Clearing the abort flag here lets waiting times in the new round run even
                    // after an earlier Abort.
                    _isAborted = false;
                    var curCnt = SyncPoints.Count(SyncPointIsSuitable);
                    EventsLogger.Info(this, "New CountDown Event для точки ({1}) {0}", curCnt, syncPoint.Name);
                    _countdownEvent = new CountdownEvent(SyncPoints.Count(SyncPointIsSuitable));
                }
                countdownEvent = _countdownEvent;
                countdownEvent.Signal(1);
            }
            // Waiting happens outside the lock so later arrivals can still signal. The point waits
            // on its own round's countdown, which a new round does not replace for it; one that
            // Abort released and disposed meanwhile has nothing left to wait for.
            try
            {
                countdownEvent.Wait();
            }
            catch (ObjectDisposedException)
            {
            }
            // Any positive WaitingTime adds a delay after release, and the abort flag is handed to
            // WaitHelper as its stop condition.
            if (syncPoint.WaitingTime >= double.Epsilon)
            {
                WaitHelper.WaitForTime(syncPoint.WaitingTime, () => _isAborted);
            }
        }

        /// <summary>
        /// A point counts toward a round only if it has a parent task, has not finished, and its
        /// task is active and not finished; points of disabled or completed tasks are therefore not
        /// waited for.
        /// </summary>
        private bool SyncPointIsSuitable(SchedulerSyncPoint point)
        {
            var task = point.GetParent<SchedulerTask>();
            if (task == null)
                return false;

            return
                point.Status != SchedulerSyncPointStatus.Finished &&
                task.IsActive &&
                task.Status != SchedulerTaskStatus.Finished;
        }

        /// <summary>
        /// Clears a finished event that was already set, sets it again when every point of an
        /// active task has finished, then blocks until it is set, either here or by Abort.
        /// </summary>
        private void SyncPointFinished(SchedulerSyncPoint syncPoint)
        {
            if (_finishedEvent.WaitOne(1))
            {
                _finishedEvent.Reset();
            }
            if (SyncPoints.Where(sp => sp.GetParent<SchedulerTask>().IsActive)
                .All(sp => sp.Status == SchedulerSyncPointStatus.Finished))
            {
                _finishedEvent.Set();
            }
            _finishedEvent.WaitOne();
        }

        public string Id
        {
            get { return _id; }
            set
            {
                SetProperty(ref _id, value);
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                SetProperty(ref _name, value);
            }
        }

        [XmlIgnore]
        public ObservableCollection<SchedulerSyncPoint> SyncPoints
        {
            get { return _syncPoints; }
        }

        public void Abort()
        {
            // Setting the finished event and the abort flag first releases threads blocked in
            // SyncPointFinished or in a waiting-time delay.
            _finishedEvent.Set();
            _isAborted = true;
            lock (this)
            {
                if (_countdownEvent != null)
                {
                    try
                    {
                        // Signalling the remaining count drives it to zero, which releases every
                        // thread blocked in Wait; exceptions from signalling or disposing are
                        // swallowed, and the field is cleared either way so the next start begins
                        // a new round.
                        _countdownEvent.Signal(_countdownEvent.CurrentCount);
                        _countdownEvent.Dispose();
                    }
                    catch { }
                }

                _countdownEvent = null;
            }
        }

        public void Dispose()
        {
            Abort();
        }
    }
}
