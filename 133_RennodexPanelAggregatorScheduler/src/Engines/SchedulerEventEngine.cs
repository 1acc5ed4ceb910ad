/*
 * Runs one scheduler event from start to finish. Start sets up chromatogram groups per project,
 * runs the group actions, resets the tasks and may wait for a time of day. It then starts a
 * background loop that calls ChargeNew once a second and blocks the calling thread until that loop
 * ends. ChargeNew decides which tasks to start: high-priority analysis tasks first, then an
 * in-order non-analysis task, then analysis tasks per start channel along with their device and
 * sync-line parallels. Stop and Pause only set the _stopPending and _isPaused flags, which the
 * loop and waits poll, and forward the request to the task engines.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Analytic4.Model;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Aggregator.Scheduler.Helpers;
using Rennodex.Panel.Aggregator.Scheduler.Model;
using Rennodex.Panel.Aggregator.Scheduler.Tasks.Analysis;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Instrument.Aggregator.Nc;
using Rennodex.Panel.Peripheral.Common;

namespace Rennodex.Panel.Aggregator.Scheduler.Engines
{
    public class SchedulerEventEngine
    {
        private readonly SchedulerEvent _schedulerEvent;
        private SchedulerTask[] _current = new SchedulerTask[0];
        /// <summary>
        /// Set by Stop and polled by the selection loop, the time wait and ChargeNew. Start clears
        /// it again just before the optional time wait.
        /// </summary>
        private bool _stopPending;
        /// <summary>
        /// While true, the loop idles, and the next Start call resumes the run instead of starting
        /// a new one.
        /// </summary>
        private bool _isPaused;
        private AnalysisTask _skippingTask;

        public SchedulerEventEngine(SchedulerEvent schedulerEvent)
        {
            _schedulerEvent = schedulerEvent;
        }

        public void Start()
        {
            _schedulerEvent.UpdateDevices();

            // Resume path. The first Start call is still blocked waiting for its loop, and that
            // loop is waiting for this flag to clear. So only engines of tasks already in
            // Processing are restarted here.
            if (_isPaused)
            {
                _isPaused = false;
                _schedulerEvent.Tasks.Where(t => t.Status == SchedulerTaskStatus.Processing)
                    .ProcessAll(t => t.Engine.Start());
                return;
            }

            // Sample infos of active analysis tasks are grouped by project, and empty project keys
            // are skipped. Two samples in project P get one new group named from the event name,
            // or "Batch" if it has none. A project with a single sample gets a null entry.
            foreach (var chromGroup in _schedulerEvent.Tasks.Where(t => t.IsActive)
                .OfType<AnalysisTask>().SelectMany(t => t.SampleInfos)
                .GroupBy(si => si.Project))
            {
                if (!string.IsNullOrEmpty(chromGroup.Key))
                {
                    if (chromGroup.Count() > 1)
                    {
                        var name = string.IsNullOrEmpty(_schedulerEvent.Name) ? "Batch" : _schedulerEvent.Name;
                        name = ChromatogramGroupHelper.GetNewGroupName(name, chromGroup.Key);
                        GlobalFlagsManager.Instance.CurrentChromatogramGroup[chromGroup.Key] = new A4Group
                        {
                            name = name,
                            date = DBClientWrapper.ToA4TimeStamp(DateTime.Now),
                            extra = new A4Extra()
                        };
                    }
                    else
                    {
                        GlobalFlagsManager.Instance.CurrentChromatogramGroup[chromGroup.Key] = null;
                    }
                }
            }

            var parentScheduler = _schedulerEvent.GetParent<Model.Scheduler>();

            // ToArray takes a snapshot first, so empty sync lines can be removed without changing
            // the collection being enumerated.
            _schedulerEvent.SyncLines.Where(sl => sl.SyncPoints.Count == 0).ToArray().ProcessAll(sl => _schedulerEvent.SyncLines.Remove(sl));
            // Only actions with at least one active task run. This list is also the loop's working
            // set and shrinks as actions succeed.
            var actions = _schedulerEvent.GroupActions
                .Where(a => a.Tasks.Any(t => t.IsActive)).ToList();
            foreach (var action in actions)
            {
                var result = action.Run();
                // A null result stops the whole parent scheduler before any task is reset, and
                // Start returns without raising Finished.
                if (result == null)
                {
                    parentScheduler.Engine.Stop(true);
                    return;
                }
            }

            _schedulerEvent.Reset();
            _schedulerEvent.Status = SchedulerEventStatus.Processing;
            // Each task is reset and then prepared against this event.
            PrepareTasks(_schedulerEvent.Tasks);

            _stopPending = false;
            _isPaused = false;
            if (_schedulerEvent.EventType == SchedulerEventType.Time)
            {
                // Polls once a second until the time of day has passed, so a time earlier than now
                // passes at once. A Stop makes Start return without Finished status or the event.
                if (!WaitHelper.Wait(() => _schedulerEvent.TimeOfDay <= DateTime.Now.TimeOfDay, 1000,
                    () => _stopPending)) return;
                
            }

            // Starts unsignalled. It is set in finally, so the WaitOne below returns however the
            // loop exits: normally, on a Stop result, or on an exception.
            var isBusy = new ManualResetEvent(false);
            PanelThreadHelper.StartThread(() =>
            {
                EventsLogger.Info(this, "Запуск потока выбора задач");
                isBusy.Reset();
                try
                {
                    // The loop continues while some active task is not Finished or Missed. It also
                    // continues while some remaining action has all its active tasks finished, so
                    // the last action still gets confirmed.
                    while (!_stopPending && (_schedulerEvent.Tasks.Where(t => t.IsActive).Any(t => t.Status != SchedulerTaskStatus.Finished && t.Status != SchedulerTaskStatus.Missed) ||
                                             actions.Any(ga => ga.Tasks.Where(t => t.IsActive).All(t => t.Status == SchedulerTaskStatus.Finished))))
                    {
                        // While paused the thread waits here, and a Stop ends it.
                        if (!WaitHelper.Wait(() => !_isPaused, 1000, () => _stopPending)) return;

                        // ToArray is needed because actions is modified inside the loop.
                        foreach (var action in actions.Where(ga => ga.Tasks.Where(t => t.IsActive).All(t => t.Status == SchedulerTaskStatus.Finished)).ToArray())
                        {
                            var tasksCompletionInfo = action.ConfirmCompletion();
                            switch (tasksCompletionInfo.ExecutionResult)
                            {
                                case SchedulerGroupActionResult.Success:
                                    actions.Remove(action);
                                    break;
                                case SchedulerGroupActionResult.Repeat:
                                    // Only the returned tasks are re-prepared. The action stays in
                                    // the list and is confirmed again once they finish.
                                    PrepareTasks(tasksCompletionInfo.TasksToRepeat);
                                    break;
                                case SchedulerGroupActionResult.Stop:
                                    // Passes false, unlike the null-result abort in Start, which
                                    // passes true. Returning still runs finally, so Start goes on
                                    // to Finished.
                                    parentScheduler.Engine.Stop(false);
                                    return;
                                default:
                                    throw new ArgumentOutOfRangeException();
                            }
                        }

                        // The result is ignored; the loop simply tries again after the one-second
                        // sleep.
                        ChargeNew();
                        Thread.Sleep(1000);
                    }
                }
                finally
                {
                    isBusy.Set();
                    EventsLogger.Info(this, "Поток выбора задач завершил работу");
                }
            }, "Scheduler task charger");

            isBusy.WaitOne();

            // Also reached after Stop, because Stop ends the loop rather than Start.
            _schedulerEvent.Status = SchedulerEventStatus.Finished;
            RaiseFinished(this);
            
        }

        public event Action<SchedulerEventEngine> Finished;

        /// <summary>
        /// One selection pass. It returns true only after starting a high-priority task or a
        /// non-analysis task; starts made in the per-channel section return false. Exceptions are
        /// logged and give false.
        /// </summary>
        private bool ChargeNew()
        {
            try
            {
                if (_stopPending) return false;
                // Non-analysis tasks run alone: while one is processing, nothing new starts.
                if (_schedulerEvent.Tasks.ToArray().Where(t => !(t is AnalysisTask)).Any(t => t.Status == SchedulerTaskStatus.Processing)) return false;

                // Ready means active, Waiting, and not a run-once task that has already run.
                var freeActivefTasks = _schedulerEvent.Tasks.ToArray().Where(IsReadyTask).ToArray();

                // A high-priority analysis task starts ahead of list order and channel. Its flag
                // is then cleared, so it jumps the queue only once.
                var analysisTask = freeActivefTasks.OfType<AnalysisTask>().FirstOrDefault(t => t.IsHighPriority);
                if (analysisTask != null)
                {
                    analysisTask.Engine.Start();
                    // Every start clears SkippingTask, which raises the skip-flag event with null.
                    SkippingTask = null;
                    analysisTask.IsHighPriority = false;
                    return true;
                }

                if (freeActivefTasks.Length == 0) return false;

                var tasks = freeActivefTasks.Where(t => !(t is AnalysisTask));
                var task = tasks.FirstOrDefault();
                if (task != null)
                {
                    // The first ready non-analysis task starts only if no earlier active analysis
                    // task is Waiting or Processing. For tasks [A1 waiting, N], N waits for A1.
                    var taskIndex = _schedulerEvent.Tasks.IndexOf(task);
                    if (!_schedulerEvent.Tasks.ToArray().OfType<AnalysisTask>()
                        .Where(t => t.IsActive && (t.Status == SchedulerTaskStatus.Waiting || t.Status == SchedulerTaskStatus.Processing))
                        .Where(t => _schedulerEvent.Tasks.IndexOf(t) < taskIndex).Any())
                    {
                        task.Engine.Start();
                        SkippingTask = null;
                        return true;
                    }
                }

                // Candidates are the ready analysis tasks that come before the first ready
                // non-analysis task, or all of them if there is none. With N at index 3, only
                // indexes 0 to 2 qualify.
                var anlTasks = freeActivefTasks.OfType<AnalysisTask>().Where(t => task == null || _schedulerEvent.Tasks.IndexOf(t) < _schedulerEvent.Tasks.IndexOf(task)).ToArray();
                var busyTasks = GetBusyTasks();
                if (anlTasks.Length == 0) return false;

                foreach (var comChannel in anlTasks.GroupBy(t => t.StartChannel))
                {
                    var parallelTasks = new List<AnalysisTask>();
                    var startTasks = new List<AnalysisTask>();
                    var anlTask = comChannel.FirstOrDefault();
                    if (anlTask != null)
                    {
                        foreach (var schedulerTask in busyTasks)
                            FindDeviceParallelTasks(schedulerTask, anlTasks, busyTasks, startTasks);

                        startTasks.Distinct().ProcessAll(t =>
                        {
                            // A collected task is skipped if any earlier ready task is
                            // non-analysis or on its start channel, which keeps list order within
                            // a channel.
                            if (freeActivefTasks.Any(ft =>
                                (!(ft is AnalysisTask) || t.StartChannel == ((AnalysisTask) ft).StartChannel) &&
                                _schedulerEvent.Tasks.IndexOf(ft) < _schedulerEvent.Tasks.IndexOf(t))) return;

                            t.Engine.Start();
                            SkippingTask = null;
                        });

                        startTasks.Clear();

                        // Only an idle channel gets its first candidate started. The busy list is
                        // refreshed afterwards so the sync-line search sees the new state.
                        if (!busyTasks.Any(bt => bt.StartChannel == anlTask.StartChannel))
                        {
                            anlTask.Engine.Start();
                            SkippingTask = null;
                            busyTasks = GetBusyTasks();
                            FindSynchronizedParallels(anlTask, anlTasks, busyTasks, parallelTasks);
                            // The started task is excluded, and Distinct removes repeats that
                            // FindSynchronizedParallels can add.
                            parallelTasks.Distinct().Where(t => t != anlTask).ProcessAll(t =>
                            {
                                t.Engine.Start();
                                SkippingTask = null;
                            });
                        }
                    }
                }
                
                return false;
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, "{beea786a-d533-42bd-85aa-394bc26afd3e}");
                return false;
            }
        }

        /// <summary>
        /// Every assignment raises a global event carrying the new value, including null.
        /// </summary>
        internal AnalysisTask SkippingTask
        {
            get { return _skippingTask; }
            private set
            {
                _skippingTask = value;
                GlobalEvents.RaiseEvent("SchedulerTaskEngineSkipNextFlag", value);
            }
        }

        /// <summary>
        /// Free slots are MaxParallelsCount minus busy tasks on the device, minus one more if task
        /// is not yet Processing, to reserve its own slot. With max 3 and 1 busy: take 2 if task is
        /// processing, otherwise 1. Devices without IParallelAnalysesDevice add nothing.
        /// </summary>
        private void FindDeviceParallelTasks(AnalysisTask task, AnalysisTask[] freeActiveTasks, AnalysisTask[] busyTasks,
            List<AnalysisTask> result)
        {
            var device = task.PeripheralDevice as IParallelAnalysesDevice;
            if (device == null) return;

            var busyTasksCount = busyTasks.Count(bt => bt.PeripheralDevice == device);
            if (busyTasksCount >= device.MaxParallelsCount) return;

            var tasksToRun = freeActiveTasks.Where(ft => ft != task).Where(ft =>
                ft.PeripheralDevice == device && ft.StartChannel == task.StartChannel);

            result.AddRange(tasksToRun.Take(device.MaxParallelsCount - busyTasksCount - (task.Status == SchedulerTaskStatus.Processing ? 0 : 1)));
        }

        /// <summary>
        /// Includes processing tasks whether or not they are active.
        /// </summary>
        private AnalysisTask[] GetBusyTasks()
        {
            return _schedulerEvent.Tasks.OfType<AnalysisTask>().Where(t => t.Status == SchedulerTaskStatus.Processing)
                .ToArray();
        }

        /// <summary>
        /// Follows shared sync lines transitively. Each partner not yet in result, whose channel is
        /// not held by a busy task other than task, is added and searched from in turn. The
        /// Contains check stops cycles. If no partner's channel is busy, all partners are appended
        /// again, so callers must apply Distinct.
        /// </summary>
        private void FindSynchronizedParallels(AnalysisTask task, AnalysisTask[] freeActiveTasks, AnalysisTask[] busyTasks, List<AnalysisTask> result)
        {
            var syncLines = _schedulerEvent.SyncLines.Where(sl => task.SyncPoints.Any(sp => sp.SyncLine == sl)).ToArray();
            var executionTasks = freeActiveTasks.Where(t => t.SyncPoints.Any(sp => syncLines.Any(sl => sl == sp.SyncLine)))
                .ToArray();
            foreach (var schedulerTask in executionTasks)
            {
                if (result.Contains(schedulerTask)) continue;
                if (schedulerTask != null && busyTasks.Any(bt => bt != task && bt.StartChannel == schedulerTask.StartChannel)) continue;

                result.Add(schedulerTask);
                FindSynchronizedParallels(schedulerTask, freeActiveTasks, busyTasks, result);
            }

            if (!executionTasks.Any(t => busyTasks.Any(bt => bt.StartChannel == t.StartChannel)))
            {
                result.AddRange(executionTasks);
            }
        }

        /// <summary>
        /// Same as IsReadyTask, but without the run-once check.
        /// </summary>
        private bool IsReadeadyTask(SchedulerTask task)
        {
            return task.IsActive && task.Status == SchedulerTaskStatus.Waiting;
        }

        private bool IsReadyTask(SchedulerTask task)
        {
            // A task that has run and is marked run-once is never ready again.
            return task.IsActive && task.Status == SchedulerTaskStatus.Waiting && (!task.Runned || !task.RunOnce);
        }

        private bool IsBusyTask(SchedulerTask task)
        {
            return task.IsActive && task.Status == SchedulerTaskStatus.Processing;
        }

        private void PrepareTasks(IEnumerable<SchedulerTask> tasks)
        {
            tasks.ToArray().ProcessAll(PrepareTask);
        }

        private void PrepareTask(SchedulerTask task)
        {
            task.Reset();
            task.PrepareToNextAnalysis(_schedulerEvent);
        }

        /// <summary>
        /// Like FindSynchronizedParallels, but over any task type, excluding task itself and
        /// without checking busy channels. Partners are appended again after recursion, so result
        /// can hold repeats.
        /// </summary>
        private void FindParallelTasks(ICollection<SchedulerTask> readyTasks, SchedulerTask task,
            List<SchedulerTask> result)
        {
            var syncLines = _schedulerEvent.SyncLines.Where(sl => task.SyncPoints.Any(sp => sp.SyncLine == sl)).ToArray();

            var executionTasks = readyTasks.Where(t => task != t &&
                                                        t.SyncPoints.Any(sp => syncLines.Any(sl => sl == sp.SyncLine))).ToArray();
            foreach (var schedulerTask in executionTasks)
            {
                if (result.Contains(schedulerTask)) continue;

                result.Add(schedulerTask);
                FindParallelTasks(readyTasks, schedulerTask, result);
            }

            result.AddRange(executionTasks);
        }

        /// <summary>
        /// The flag is set first so the loop and waits exit, and pause is cleared so a paused loop
        /// wakes. Then sync lines are aborted, each distinct non-null device is stopped once, and
        /// every task engine is stopped.
        /// </summary>
        public void Stop()
        {
            _stopPending = true;
            _isPaused = false;
            _schedulerEvent.SyncLines.ProcessAll(sl => sl.Abort());

            _schedulerEvent.Tasks.OfType<AnalysisTask>().Select(t => t.PeripheralDevice).Distinct().ToArray()
                .ProcessAll(d =>
                {
                    if (d != null) d.Stop();
                });

            _schedulerEvent.Tasks.ProcessAll(ch => ch.Engine.Stop());
        }

        /// <summary>
        /// Only processing tasks are paused, and the selection loop idles on the flag.
        /// </summary>
        public void Pause()
        {
            _isPaused = true;
            _schedulerEvent.Tasks.Where(t => t.Status == SchedulerTaskStatus.Processing).ProcessAll(t => t.Engine.Pause());
        }

        protected virtual void RaiseFinished(SchedulerEventEngine obj)
        {

            // Copying the delegate to a local keeps an unsubscribe between the check and the call
            // from causing a null call.
            var handler = Finished;
            if (handler != null) handler(obj);
        }

        /// <summary>
        /// Returns false without a SchedulerManager ancestor. Otherwise it calls PreRunMethod on
        /// the first active analysis task of each start channel, passing whether any aggregator
        /// start channel is in Preparation. Every channel is tried even after a failure. The result
        /// is true only if all succeed, and also when there are no analysis tasks.
        /// </summary>
        public bool RunMethodBeforeStart()
        {
            var scheduler = _schedulerEvent.GetParent<SchedulerManager>();
            if (scheduler == null) return false;

            var allIsInit = true;
            var anlTasksByStartChannel = _schedulerEvent.Tasks.OfType<AnalysisTask>()
                .Where(t => t.IsActive)
                .GroupBy(t => t.StartChannel)
                .ToArray();
            foreach (var anlTaskByStartChannel in anlTasksByStartChannel)
            {
                var task = anlTaskByStartChannel.FirstOrDefault();
                if (task == null)
                    continue;
                if (!task.PreRunMethod(scheduler.Aggregator.StartChannels.Any(s => s.Stage == InstrumentStage.Preparation)))
                {
                    allIsInit = false;
                }
            }

            return allIsInit;
        }
    }
}
