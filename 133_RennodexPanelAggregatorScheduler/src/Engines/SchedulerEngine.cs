/*
 * Runs a plan of scheduler events on a background thread. Start checks the plan before a run: the
 * instruments, peripheral stages, projects, methods, channels and instrument methods. It can also
 * run a method before the start, or wait for an analysis that is already running. StartInternal
 * resets the events and launches SchedulerWork, whose loop picks the next event with GetNextEvent
 * or GetNextEventEx and starts its engine. The loop ends when it is stopped, when nothing is left
 * to run, or on an error. Stop, Pause and the worker share the _stopPending flag and the IsBusy
 * and IsPaused flags of the scheduler model.
 */
using System.Text.RegularExpressions;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Aggregator.Scheduler.Helpers;
using Rennodex.Panel.Aggregator.Scheduler.Model;
using Rennodex.Panel.Aggregator.Scheduler.Properties;
using Rennodex.Panel.Aggregator.Scheduler.Tasks.Analysis;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Common.Services;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Instrument.Aggregator.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Nc;
using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;
using Rennodex.PeripheryPlugin.Common;
using Rennodex.Panel.Peripheral.Common.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace Rennodex.Panel.Aggregator.Scheduler.Engines
{
    public class SchedulerEngine
    {
        /// <summary>
        /// The plan model this engine drives; its Events, Settings and busy/paused flags are read
        /// and written from the caller's thread and from worker threads.
        /// </summary>
        private readonly Model.Scheduler _scheduler;
        /// <summary>
        /// Raised by Stop and read during preparation, in the sample wait and in the main loop, so
        /// a stop request ends whichever of these is running; StartInternal clears it again.
        /// </summary>
        private bool _stopPending;
        /// <summary>
        /// True only while Start's preparation block runs, so that Pause is ignored until the run
        /// has really begun.
        /// </summary>
        private bool _isPreparation;
        /// <summary>
        /// Serialises the checks at the top of Start, so two callers cannot both see the scheduler
        /// as idle and both queue a run.
        /// </summary>
        private readonly object _syncStart = new object();

        public SchedulerEngine(Model.Scheduler scheduler)
        {
            _scheduler = scheduler;
        }

        /// <summary>
        /// True when at least one active event holds at least one active task; inactive tasks
        /// inside inactive events do not count.
        /// </summary>
        private bool IsAnyActiveTasks()
        {
            return _scheduler.Events.Where(e => e.IsActive).SelectMany(e => e.Tasks).Where(t => t.IsActive).Any();
        }

        /// <summary>
        /// Has three outcomes: a warning when a run is already going, a resume of the current event
        /// when paused, or a fresh start. A fresh start sets IsBusy at once and does its checks on
        /// a pool thread. A second Start during those checks therefore hits the warning branch.
        /// forceStart skips the loop question, the pre-start method and the wait for a running
        /// analysis.
        /// </summary>
        public void Start(bool resetEvents = true, bool forceStart = false)
        {
            lock (_syncStart)
            {
                if (_scheduler.IsBusy && !_scheduler.IsPaused)
                {
                    EventsLogger.Warning(this, "Попытка запустить второй планировщик!!!");
                    return;
                }
                // A paused scheduler is resumed by restarting only the current event's engine; the
                // preparation below is skipped.
                if (_scheduler.IsPaused)
                {
                    _scheduler.IsPaused = false;
                    _scheduler.CurrentEvent?.Engine.Start();
                    return;
                }
                // A start is refused while any MSD instrument is running a tune; the user only
                // gets an OK message and IsBusy stays false.
                if (SchedulerElementHelper.GetParent<Scheduler.Model.SchedulerManager>(_scheduler).Aggregator.Instruments.Values.OfType<IMSDInstrument>().ToArray().Any(i => i.IsTuneRunning))
                {
                    MessageHelper.Interaction(new Interactivity
                    {
                        Id = "MessageInteractivity",
                        IsReadOnly = true,
                        Commands = new InteractivityCommand[]
                        {
                            new InteractivityCommand
                            {
                                Id = "OK",
                                Name = "OK",
                            }
                        },
                        Header = "MSD is busy. Scheduler cannot start.",
                        AuditAction = AuditAction.Unknown
                    });
                    return;
                }
                // Set before the work item is queued, so the busy check above already rejects a
                // second start during preparation; the finally block clears it again if
                // preparation fails.
                _scheduler.IsBusy = true;
                PanelThreadHelper.QueueUserWorkItem(() =>
                {
                    bool canStart = false;
                    bool waitingForStart = false;
                    _isPreparation = true;
                    try
                    {
                        // Time events only fire in a cycled plan. With forceStart this is only
                        // logged; otherwise the user is asked, and the yes answer sets IsCycled.
                        if (_scheduler.Events.Any(e => e.EventType == SchedulerEventType.Time) && !_scheduler.IsCycled)
                        {
                            if (forceStart)
                            {
                                EventsLogger.Warning(this, "В плане есть события по времени, но план не зациклен: они не выполнятся");
                            }
                            else
                            {
                                MessageHelper.Confirm("For events to work correctly in time, you need to loop the plan. Loop the plan?", Ph.P(), () => { _scheduler.IsCycled = true; }, () => { });
                            }
                        }
                        _stopPending = false;
                        var manager = SchedulerElementHelper.GetParent<Scheduler.Model.SchedulerManager>(_scheduler);
                        if (_stopPending)
                        {
                            return;
                        }
                        // Unlocks the passports of every instrument for each start channel number;
                        // SchedulerWork locks them again when the run ends.
                        manager.Aggregator.StartChannels.ProcessAll(sch => manager.Aggregator.Instruments.Values.OfType<IPassportPermition>().ProcessAll(i => i.Unlock(sch.Number)));

                        // allTasks includes tasks of inactive events, while analysesTasks holds
                        // only active analysis tasks of active events; the checks below apply to
                        // the second set only.
                        var allTasks = _scheduler.Events.SelectMany(e => e.Tasks).ToArray();
                        var analysesTasks = _scheduler.Events.Where(e => e.IsActive).SelectMany(e => e.Tasks).OfType<AnalysisTask>().Where(t => t.IsActive).ToArray();
                        allTasks.ProcessAll(t => t.Runned = false);
                        analysesTasks.ProcessAll(t => t.SampleInfos.ProcessAll(si =>
                        {
                            si.LocalPacketId = null;
                            si.LocalPacketName = null;
                        }));

                        // Persists the profile, including the cycled flag the user may just have
                        // set, before any further check can abort the start.
                        StoreManager.StoreSettings(this, manager.Aggregator.Profile);

                        EventsLogger.Info(this, "Старт планировщика.");
                        PanelLog.InfoMessage(Resources.SchedulerEngine_Start);
                        if (!IsAnyActiveTasks())
                        {
                            MessageHelper.ShowMessage(Resources.NoActiveTasks, Ph.P());
                            return;
                        }

                        var checkList = new List<string>();
                        // Adds one exception's text to the error list. A PeripheryException with
                        // parameters is split on placeholders of the form {0} to {9}, and each
                        // text piece is followed by its parameter. Example: message "Vial {0} not
                        // in tray {1}" with parameters [5, 2] adds "Vial ", "5", " not in tray ",
                        // "2"; an empty trailing piece is dropped.
                        Action<Exception> addError = ex =>
                        {
                            if (ex is PeripheryException periphery && periphery.Parameters != null && periphery.Parameters.Length > 0)
                            {
                                var props = Regex.Split(periphery.Message, @"\{\d\}").Where(p => !string.IsNullOrEmpty(p)).ToArray();
                                for (int i = 0; i < props.Length; i++)
                                {
                                    checkList.Add(props[i]);
                                    if (periphery.Parameters.Length > i && periphery.Parameters[i] != null)
                                    {
                                        checkList.Add(periphery.Parameters[i].ToString());
                                    }
                                }
                            }
                            else
                            {
                                checkList.Add(ex.Message);
                            }
                        };

                        // Asks each active analysis task's peripheral device for its stages, once
                        // per compiled vial or once without a vial. An error is recorded only when
                        // its message is not already in the list.
                        foreach (AnalysisTask task in analysesTasks)
                        {
                            var vials = Vial.Compile(task.Vials);
                            if (vials.Count > 0)
                            {
                                foreach (var vial in vials)
                                {
                                    try
                                    {
                                        task.PeripheralSettings.VialNumber = vial.Number;
                                        task.PeripheralDevice.GetStages(task.PeripheralSettings);
                                    }
                                    catch (Exception ex)
                                    {
                                        if (!checkList.Contains(ex.Message)) addError.Invoke(ex);
                                        // Stops checking the task's remaining vials after its
                                        // first failing vial, so one bad setting does not repeat
                                        // for every vial.
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                try
                                {
                                    task.PeripheralDevice.GetStages(task.PeripheralSettings);
                                }
                                catch (Exception ex)
                                {
                                    if (!checkList.Contains(ex.Message)) addError.Invoke(ex);
                                }
                            }
                        }

                        // Shows every collected error in one message. Each body line is a numbered
                        // placeholder, and it is paired by index with the entry of the same number
                        // in the array passed with it. Example: three entries give the body "{0}",
                        // "{1}", "{2}" on separate lines.
                        if (checkList.Count > 0)
                        {
                            checkList.Insert(0, Resources.ErrorsDetected);
                            checkList.Add(Resources.PlanExecutionIsImpossible);
                            var header = new List<string>();
                            var body = new System.Text.StringBuilder();
                            for (int i = 0; i < checkList.Count; i++)
                            {
                                body.AppendLine($"{{{i}}}");
                                header.Add(checkList[i]);
                            }
                            MessageHelper.ShowMessage(body.ToString(), header.ToArray());
                            return;
                        }

                        // Service samples are exempt from the project, method and channel checks;
                        // any other sample missing one of them aborts the start.
                        if (analysesTasks.Any(t => t.SampleInfos.Any(si => string.IsNullOrEmpty(si.Project) && si.Purpose != AnalysisChromatogramPurpose.Service)))
                        {
                            MessageHelper.ShowMessage(Resources.AnalysesWithoutProject, Ph.P());
                            return;
                        }
                        if (analysesTasks.Any(t => t.SampleInfos.Any(si => string.IsNullOrEmpty(si.Method) && si.Purpose != AnalysisChromatogramPurpose.Service)))
                        {
                            MessageHelper.ShowMessage(Resources.AnalysesWithoutMethod, Ph.P());
                            return;
                        }
                        // Channels are only required when no active MSD instrument is connected.
                        if (!manager.Aggregator.Instruments.Any(i => i.Key.IsActive && i.Value is IMSDInstrument))
                        {
                            if (analysesTasks.Any(t => t.SampleInfos.Any(si => string.IsNullOrEmpty(si.Channels) && si.Purpose != AnalysisChromatogramPurpose.Service)))
                            {
                                MessageHelper.ShowMessage(Resources.AnalysesWithoutChannels, Ph.P());
                                return;
                            }
                        }
                        // Clears the first sample's instrument method on every analysis task,
                        // active or not, whose method is not among the aggregator's stored
                        // methods. The check that follows then rejects active tasks left without
                        // one.
                        foreach (AnalysisTask t in allTasks.OfType<AnalysisTask>().Where(t => InstrumentMethodStorage.GetStoredMethods(manager.Aggregator.Aggregator).All(m => m != t.SampleInfos[0].InstrumentMethod)).ToArray())
                        {//  в таймерных план остатся старые методы, но их всё равно нельзя стартовать
                            t.SampleInfos[0].InstrumentMethod = null;
                        }
                        if (analysesTasks.Any(t => string.IsNullOrEmpty(t.SampleInfos[0].InstrumentMethod)))
                        {
                            MessageHelper.ShowMessage("Analyses without instrument method detected", Ph.P());
                            return;
                        }
                        // Opens a new run log. The "PreRun Mode" sequence records whatever the
                        // pre-start method does, before the first real event creates its own
                        // sequence.
                        manager.CreateNewLog();

                        manager.Log.NewSequence("PreRun Mode");
                        manager.Log.NewEvent();
                        _scheduler.Events.ProcessAll(e => e.Reset());
                        allTasks.OfType<AnalysisTask>().ProcessAll(t => t.ResetMethodRunning());

                        if (forceStart == false)
                        {
                            // Without forceStart, and only when no channel is running a sample,
                            // the first event's pre-start method is run; a false result aborts the
                            // start.
                            if (manager.Aggregator.StartChannels.All(s => s.Stage != InstrumentStage.Sample) && !RunMethodBeforeStart())
                            {
                                return;
                            }
                        }
                        if (_stopPending)
                        {
                            return;
                        }
                        // Remembered so the run can wait for, or stop, the analysis that is still
                        // running on a channel.
                        waitingForStart = manager.Aggregator.StartChannels.Any(s => s.Stage == InstrumentStage.Sample);
                        canStart = true;
                    }
                    finally
                    {
                        // Releases the busy flag on every early return or failure; after a
                        // successful preparation it stays set for the worker.
                        if (_stopPending || !canStart)
                        {
                            _scheduler.IsBusy = false;
                        }
                        _isPreparation = false;
                    }
                    foreach (var all in _scheduler.Events.SelectMany(e => e.Tasks).OfType<AnalysisTask>().SelectMany(t => t.SampleInfos).ToArray().GroupBy(a => a.Id))
                    {
                        // Example: two sample infos in the plan with Id "A" both get a null Id,
                        // while an Id used by a single sample is kept.
                        var samples = all.ToArray();
                        // проверяем, одни ли из выполняемых анализов имеют одинаковые идентификаторы проб, удаляем такие идентификаторы; 
                        if (samples.Length != 1)
                        {
                            samples.ProcessAll(i => i.Id = null);
                        }
                    }
                    // With a sample still running and no forceStart, the user decides whether to
                    // wait for it or to stop it; otherwise StartInternal runs on a fresh pool
                    // item.
                    if (waitingForStart && forceStart == false)
                    {
                        StartAfterRunningAnalysis(resetEvents);
                    }
                    else
                    {
                        PanelThreadHelper.QueueUserWorkItem(() =>
                        {
                            StartInternal(resetEvents);
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Asks whether to wait for the running analysis, and answers for the user after a timeout.
        /// The timeout is the longest remaining analysis time of the channels in the Sample stage,
        /// converted to seconds, and at least 10. Example: AnalysisTime 30 with Time at 12 minutes
        /// leaves 18 minutes, so the timeout is 1080 seconds. With no sample running it is 10
        /// seconds.
        /// </summary>
        private void StartAfterRunningAnalysis(bool resetEvents)
        {
            Scheduler.Model.SchedulerManager manager = SchedulerElementHelper.GetParent<Scheduler.Model.SchedulerManager>(_scheduler);
            double max = 0;
            foreach (StartChannel startChannel in manager.Aggregator.StartChannels)
            {
                if (startChannel.Stage == InstrumentStage.Sample)
                {
                    var delta = startChannel.AnalysisTime - startChannel.Time.TotalMinutes;
                    if (delta > max)
                    {
                        max = delta;
                    }
                }
            }
            int autoAnswerTime = Convert.ToInt32(Math.Max(max * 60, 10));
            int decided = 0;
            ManualResetEvent answered = new ManualResetEvent(false);

            // Acts only on its first call, through the Interlocked exchange on decided. The dialog
            // callbacks and the fallback call after the wait can all reach it, but only one of
            // them starts the plan. A stop requested in the meantime clears IsBusy instead.
            void Decide(bool stopAnalysis)
            {
                if (Interlocked.Exchange(ref decided, 1) == 1)
                {
                    return;
                }

                PanelThreadHelper.QueueUserWorkItem(() =>
                {
                    if (_stopPending)
                    {
                        _scheduler.IsBusy = false;
                        return;
                    }
                    // Stopping aborts every channel still in the Sample stage before the plan
                    // starts; waiting only shows a popup, and SchedulerWork then waits for the
                    // samples to leave.
                    if (stopAnalysis)
                    {
                        manager.Aggregator.StartChannels.Where(sch => sch.Stage == InstrumentStage.Sample).ProcessAll(sch => sch.Stop());
                    }
                    else
                    {
                        MessageHelper.PopupMessage(Resources.SchedulerEngine_PlanAfterAnalysisFinished);
                    }
                    StartInternal(resetEvents);
                });
            }

            PanelThreadHelper.QueueUserWorkItem(() =>
            {
                try
                {
                    // The confirm handler waits for the running analysis and the cancel handler
                    // stops it; autoAnswerTime is passed on as the dialog's auto-answer time.
                    MessageHelper.Confirm(
                        Resources.WaitForCurrentAnalysisFinish,
                        Ph.P(),
                        () => Decide(false),
                        () => Decide(true),
                        null,
                        autoAnswerTime);
                }
                catch (Exception ex)
                {
                    EventsLogger.Error(this, ex, "{3F6C1A2E-8B47-4D59-A0E1-7C2B9D4E5F63}");
                }
                finally
                {
                    // Set once the Confirm call returns or throws, so the wait below ends early in
                    // either case.
                    answered.Set();
                }
            });
            if (!answered.WaitOne(TimeSpan.FromSeconds(autoAnswerTime)))
            {
                EventsLogger.Info(this, "Нет ответа, ждать ли окончания анализа: план начнётся после его окончания");
            }

            // Runs after an answer or after the timeout; if an answer already decided, this call
            // does nothing, and otherwise the plan starts once the analysis is done.
            Decide(false);
        }

        /// <summary>
        /// Uses the event that would run first; if none qualifies, it uses the plan's first event;
        /// with an empty plan it returns false and the start is abandoned.
        /// </summary>
        private bool RunMethodBeforeStart()
        {
            var firstEvent = SelectNextEvent();
            if (firstEvent == null)
            {
                firstEvent = _scheduler.Events.FirstOrDefault(); // ну хоть какое-то событие надо взять
            }
            if (firstEvent == null)
            {
                return false;
            }

            return firstEvent.Engine.RunMethodBeforeStart();
        }

        /// <summary>
        /// When paused with a current event, it only resumes that event. Otherwise it starts the
        /// connected devices and resets the events, then starts the worker thread. With resetEvents
        /// set, every event is reset and the calibration analyses are cleared. Without it, only
        /// events left in Processing are reset, so finished events are not run again.
        /// </summary>
        private void StartInternal(bool resetEvents = true)
        {
            var manager = SchedulerElementHelper.GetParent<Scheduler.Model.SchedulerManager>(_scheduler);
            var paused = _scheduler.IsPaused;
            _scheduler.IsPaused = false;
            _stopPending = false;
            if (paused && _scheduler.CurrentEvent != null)
            {
                if (_scheduler.CurrentEvent != null)
                {
                    _scheduler.CurrentEvent.Engine.Start();
                }

                return;
            }
            manager.ConnectedDevices.ProcessAll(d => d.Key.Start());

            if (resetEvents)
            {
                _scheduler.Calibrations.Items.ProcessAll(c => c.Analyses.Clear());
                _scheduler.Events.ProcessAll(e => e.Reset());
            }
            else
            {
                _scheduler.Events.Where(e => e.Status == SchedulerEventStatus.Processing).ProcessAll(e => e.Reset());
            }

            // Outside ordered mode, active time events whose time of day has already passed are
            // marked Finished, so the run does not fire them late.
            if (!_scheduler.Settings.OrderedMode)
            {
                _scheduler.Events.Where(e => e.IsActive && e.EventType == SchedulerEventType.Time && e.TimeOfDay < System.DateTime.Now.TimeOfDay).ProcessAll(e => e.Status = SchedulerEventStatus.Finished);
            }
            PanelThreadHelper.StartThread(SchedulerWork, "SchedulerEngine");
        }

        /// <summary>
        /// Sets the stop flag for the preparation, the waits and the main loop. An emergency stop
        /// pauses the event engines instead of stopping them; a normal stop calls Stop on every
        /// event engine.
        /// </summary>
        public void Stop(bool emegencyStop = false)
        {
            EventsLogger.Info(this, "Принудительная остановка планировщика");
            PanelLog.InfoMessage(Resources.SchedulerEngine_Stop);
            _stopPending = true;
            _scheduler.IsPaused = false;
            if (emegencyStop)
            {
                Pause();
            }
            else
            {
                _scheduler.Events.ProcessAll(e => e.Engine.Stop());
            }
        }

        /// <summary>
        /// Ignored during Start's preparation. When the scheduler is not busy it only logs;
        /// otherwise it marks the plan paused and pauses every event engine, and Start later
        /// resumes the current event.
        /// </summary>
        public void Pause()
        {
            if (_isPreparation)
            {
                return;
            }
            EventsLogger.Info(this, "Пауза планировщика");
            PanelLog.InfoMessage(Resources.SchedulerEngine_Pause);

            if (!_scheduler.IsBusy)
            {
                return;
            }

            _scheduler.IsPaused = true;
            _scheduler.Events.ProcessAll(e => e.Engine.Pause());
        }

        public void Abort()
        {

        }

        /// <summary>
        /// The worker thread. It waits until no channel is in the Sample stage, with a poll
        /// interval of 1000 that a stop can cancel. Then it clears the session processor and loops,
        /// picking an event and starting its engine Cycles times. The loop ends on a stop, when no
        /// event is left in a plan that is not cycled, or when no active task remains.
        /// </summary>
        private void SchedulerWork()
        {
            try
            {
                EventsLogger.Info(this, "Запуск потока планировщика");
                EventsLogger.Warning("", "▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼ SCHEDULER STARTED ▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼");
                _scheduler.IsBusy = true;
                Scheduler.Model.SchedulerManager manager = SchedulerElementHelper.GetParent<Scheduler.Model.SchedulerManager>(_scheduler);

                if (manager == null)
                {
                    return;
                }

                if (manager.Aggregator.StartChannels.Any(s => s.Stage == InstrumentStage.Sample))
                {//ждём пока все пробы выйдут из хроматографа
                    if (!WaitHelper.Wait(() => manager.Aggregator.StartChannels.All(s => s.Stage != InstrumentStage.Sample), 1000, () => _stopPending))
                    {
                        return;
                    }
                }

                TakeProcessors();

                while (!_stopPending)
                {//главный цикл планировщика
                    _scheduler.CurrentEvent = SelectNextEvent();
                    // A cycled plan with nothing due yet polls again every second; a plan that is
                    // not cycled ends here.
                    if (_scheduler.CurrentEvent == null)
                    {
                        if (!_scheduler.IsCycled)
                        {
                            return;
                        }
                        Thread.Sleep(1000);
                        continue;
                    }
                    if (!IsAnyActiveTasks())
                    {
                        return;
                    }
                    manager.Log.NewSequence(_scheduler.CurrentEvent.Name);
                    for (int i = 0; i < _scheduler.CurrentEvent.Cycles; i++)
                    {
                        // LastExecutingDate is stamped on each cycle; the selection methods use
                        // its date to decide which time events have already run today.
                        _scheduler.CurrentEvent.LastExecutingDate = System.DateTime.Now;
                        _scheduler.CurrentEvent.Engine.Start();
                    }

                }//планировщик работает циклически

            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{5D2D027E-69A0-49A1-817A-0A6BDAC9E0C8}");
            }
            finally
            {
                // Cleanup runs on every exit, including errors. It resets the sync points, clears
                // IsBusy, disposes the log, resets the events and relocks the passports. The
                // sample cache is cleared only for channels that are no longer in the Sample
                // stage.
                SchedulerWorkFinished();
                _scheduler.IsBusy = false;
                EventsLogger.Warning("", "▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲ SCHEDULER STOPPED ▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲");
                ReleaseProcessors();
                var manager = SchedulerElementHelper.GetParent<Scheduler.Model.SchedulerManager>(_scheduler);
                if (manager != null)
                {
                    manager.Log.Dispose();
                    for (int i = 0; i < manager.Aggregator.StartChannels.Count; i++)
                    {
                        if (manager.Aggregator.StartChannels[i].Stage != InstrumentStage.Sample)
                        {
                            SampleInfoCache.SetSampleInfo(i, null);
                        }
                    }
                }
                _scheduler.Events.ProcessAll(e => e.Reset());
                // Power-off settings apply only when the run was not stopped. Both flags are
                // cleared and saved before acting, so the next run does not switch off again.
                if (!_stopPending)
                {
                    var swithcComputerOff = _scheduler.Settings.SwitchOffComputer;
                    var swithcChromatografOff = _scheduler.Settings.SwitchOffChromatograph;
                    _scheduler.Settings.SwitchOffChromatograph = false;
                    _scheduler.Settings.SwitchOffComputer = false;
                    StoreManager.StoreSettings(this, manager.Aggregator.Profile);
                    if (swithcChromatografOff)
                    {
                        TurnOffChromatograph();
                    }
                    if (swithcComputerOff)
                    {
                        TurnOffComputer();
                    }
                }
                manager?.Aggregator.StartChannels.ProcessAll(sch =>
                {
                    // Passports are relocked for each start channel only when not running on the
                    // Raspberry command-line mode.
                    if (!CommandLine.Raspberry)
                    {
                        manager.Aggregator.Instruments.Values.OfType<IPassportPermition>().ProcessAll(i => i.Lock(sch.Number));
                    }
                });

                EventsLogger.Info(this, "планировщик завершил работу");
                PanelLog.InfoMessage(Resources.SchedulerEngine_SchedulerWorkFinished);
            }
        }

        /// <summary>
        /// Calls SwitchOff(false) on every instrument with power support, and stops the MSD of each
        /// MSD-capable instrument; any exception is logged rather than thrown out of the worker's
        /// cleanup.
        /// </summary>
        private void TurnOffChromatograph()
        {
            try
            {
                var manager = SchedulerElementHelper.GetParent<Scheduler.Model.SchedulerManager>(_scheduler);
                if (manager == null)
                {
                    return;
                }
                EventsLogger.Info(this, "Выключаем хроматограф согласно настроек планировщика");
                foreach (var instrument in manager.Aggregator.Instruments)
                {
                    (instrument.Value as IPowerSupport)?.SwitchOff(false);
                    if (instrument.Value is not IMsdSupport msd)
                    {
                        continue;
                    }
                    msd.MsdProcessor.StopMsd();
                }
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{8136534D-FBB1-4483-8FD9-BCF58E866B71}");
            }
        }

        private void TurnOffComputer()
        {
            try
            {
                EventsLogger.Info(this, "Выключаем компьютер согласно настроек планировщика");
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    // Команда 'shutdown' для Windows
                    try
                    {
                        // -s shuts down, -f forces running applications to close and -t 00 gives
                        // no delay; a failure to launch the process is ignored.
                        System.Diagnostics.Process.Start("cmd", "/c shutdown -s -f -t 00");
                    }
                    catch
                    { }
                }
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    // Команда 'shutdown' для Linux
                    try
                    {
                        System.Diagnostics.Process.Start("shutdown", "now");
                    }
                    catch
                    { }
                }
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{26439CC1-B693-4AE8-9DB6-92AD86F18B58}");
            }
        }

        /// <summary>
        /// Clears the manager's session processor before the main loop starts.
        /// </summary>
        private void TakeProcessors()
        {
            var manager = SchedulerElementHelper.GetParent<Scheduler.Model.SchedulerManager>(_scheduler);
            manager.SessionProcessor.Clear();
        }

        private void ReleaseProcessors()
        {

        }

        /// <summary>
        /// Resets every sync point of every task in every event, active or not, so that tasks which
        /// wait on each other start from a clean state.
        /// </summary>
        private void SchedulerWorkFinished()
        {
            _scheduler.Events.SelectMany(ch => ch.Tasks).SelectMany(t => t.SyncPoints).ProcessAll(sp => sp.Reset());
        }


        /// <summary>
        /// Selection outside ordered mode. When cycled, it first rearms finished ready events, and
        /// then the time events due today that have not yet run today, in both cases except RunOnce
        /// events. Then it returns the first time event that is due. Failing that, it returns the
        /// first waiting ready event, or else the earliest upcoming time event. With no ready
        /// events, All is true, so the sync points are reset on every pass.
        /// </summary>
        private SchedulerEvent GetNextEvent()
        {
            try
            {
                if (_scheduler.IsCycled)
                {
                    var readyEvents = _scheduler.Events.Where(e => e.EventType == SchedulerEventType.Ready).ToArray();
                    if (readyEvents.All(re => re.Status == SchedulerEventStatus.Finished || re.Status == SchedulerEventStatus.Disabled))
                    {
                        SchedulerWorkFinished();
                        readyEvents.Where(e => e.RunOnce == false).ProcessAll(re => re.Reset());
                    }
                    var timeEvents = _scheduler.Events.Where(e => e.EventType == SchedulerEventType.Time && e.LastExecutingDate.Date < System.DateTime.Now.Date && DayOfWeekHelper.IsToday(e.DayOfWeek)).ToArray();
                    if (timeEvents.All(e => e.Status == SchedulerEventStatus.Finished || e.Status == SchedulerEventStatus.Disabled))
                    {
                        SchedulerWorkFinished();
                        timeEvents.Where(e => e.RunOnce == false).ProcessAll(te => te.Reset());
                    }
                }
                // Truncates the current time to whole seconds before comparing it with each
                // event's time of day.
                TimeSpan time = System.DateTime.Now.TimeOfDay;
                TimeSpan currentTime = new TimeSpan(time.Hours, time.Minutes, time.Seconds);
                var allEvents = _scheduler.Events.Where(e => e.IsActive && e.Status == SchedulerEventStatus.Waiting).ToArray();
                var cyclicEvents = allEvents.Where(e => _scheduler.IsCycled && e.EventType == SchedulerEventType.Time && DayOfWeekHelper.IsToday(e.DayOfWeek)).OrderBy(e => e.TimeOfDay).ToArray();
                var waitingReadyEvents = allEvents.Where(e => e.EventType == SchedulerEventType.Ready).ToArray();
                var readyEvent = waitingReadyEvents.FirstOrDefault();
                // With TimeEventPriority, a time event is also taken early when the ready event's
                // work would overrun it. That work is the sum of analysis_time times Cycles over
                // its analysis tasks, with a missing time counted as 0. Example: 20×2 + 15×1 = 55
                // minutes, against an event at 10:30 when the clock reads 10:00, which is 30
                // minutes away; 55 > 30, so the time event is chosen.
                var currentEvent = cyclicEvents.FirstOrDefault(e => e.TimeOfDay <= currentTime || (_scheduler.Settings.TimeEventPriority && readyEvent != null && readyEvent.Tasks.OfType<AnalysisTask>().Sum(t => t.SampleInfos[0].Passport.analysis_time.GetValueOrDefault() * t.Cycles) > (e.TimeOfDay.TotalMinutes - currentTime.TotalMinutes)));
                if (currentEvent != null)
                {
                    return currentEvent;
                }
                return readyEvent ?? cyclicEvents.FirstOrDefault();
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{1e1b78dd-ec5a-4427-989e-874512950885}");
                return null;
            }
        }

        /// <summary>
        /// OrderedMode switches to the selection that respects the events' order in the plan.
        /// </summary>
        private SchedulerEvent SelectNextEvent()
        {
            if (!_scheduler.Settings.OrderedMode)
            {
                return GetNextEvent();
            }
            else
            {
                return GetNextEventEx();
            }
        }

        /// <summary>
        /// Ordered-mode selection. Ready events are rearmed only if no time event due today has
        /// been missed. A due time event wins only when no ready event is waiting, or when the
        /// ready event comes later in GetOrderedEvents' order. Example: with the order [R1,
        /// T09:00], R1 runs before the due T09:00.
        /// </summary>
        private SchedulerEvent GetNextEventEx()
        {
            try
            {
                if (_scheduler.IsCycled)
                {
                    var readyEvents = _scheduler.Events.Where(e => e.EventType == SchedulerEventType.Ready).ToArray();
                    if (readyEvents.All(re => re.Status == SchedulerEventStatus.Finished || re.Status == SchedulerEventStatus.Disabled) && !IsAnyOverdueTimeEvent())
                    {
                        SchedulerWorkFinished();
                        readyEvents.Where(e => e.RunOnce == false).ProcessAll(re => re.Reset());
                    }
                    var timeEvents = _scheduler.Events.Where(e => e.EventType == SchedulerEventType.Time && e.LastExecutingDate.Date < System.DateTime.Now.Date && DayOfWeekHelper.IsToday(e.DayOfWeek)).ToArray();
                    if (timeEvents.All(e => e.Status == SchedulerEventStatus.Finished || e.Status == SchedulerEventStatus.Disabled))
                    {
                        SchedulerWorkFinished();
                        timeEvents.Where(e => e.RunOnce == false).ProcessAll(te => te.Reset());
                    }
                }
                var orderedEvents = GetOrderedEvents();
                TimeSpan time = System.DateTime.Now.TimeOfDay;
                TimeSpan currentTime = new TimeSpan(time.Hours, time.Minutes, time.Seconds);
                var allEvents = _scheduler.Events.Where(e => e.IsActive && e.Status == SchedulerEventStatus.Waiting).ToArray();
                var cyclicEvents = allEvents.Where(e => _scheduler.IsCycled && e.EventType == SchedulerEventType.Time && DayOfWeekHelper.IsToday(e.DayOfWeek)).OrderBy(e => e.TimeOfDay).ToArray();
                var readyEvent = allEvents.FirstOrDefault(e => e.EventType == SchedulerEventType.Ready);
                var currentEvent = cyclicEvents.FirstOrDefault(e => e.TimeOfDay <= currentTime || (_scheduler.Settings.TimeEventPriority && readyEvent != null && readyEvent.Tasks.OfType<AnalysisTask>().Sum(t => t.SampleInfos[0].Passport.analysis_time.GetValueOrDefault() * t.Cycles) > (e.TimeOfDay.TotalMinutes - currentTime.TotalMinutes)));
                if (currentEvent != null)
                {
                    if (readyEvent == null || orderedEvents.IndexOf(readyEvent) > orderedEvents.IndexOf(currentEvent))
                    {
                        return currentEvent;
                    }
                }
                return readyEvent ?? cyclicEvents.FirstOrDefault();
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{884dbd47-4b82-498c-81ae-5482efb31086}");
                return null;
            }
        }

        /// <summary>
        /// Keeps ready events in their plan positions and fills the time event slots in time order.
        /// Example: [R1, T12:00, R2, T09:00] becomes [R1, T09:00, R2, T12:00].
        /// </summary>
        private List<SchedulerEvent> GetOrderedEvents()
        {
            var allEvents = _scheduler.Events.ToArray();
            var timeEvents = new Queue<SchedulerEvent>(allEvents.Where(e => e.EventType == SchedulerEventType.Time).OrderBy(e => e.TimeOfDay));
            return allEvents.Select(e => e.EventType == SchedulerEventType.Time ? timeEvents.Dequeue() : e).ToList();
        }

        /// <summary>
        /// Есть ли среди событий по времени, на сегодня, пропущенные
        /// </summary>
        private bool IsAnyOverdueTimeEvent()
        {
            // Counts only active, still waiting time events scheduled for today's weekday whose
            // time of day is earlier than now.
            System.TimeSpan now = System.DateTime.Now.TimeOfDay;
            return _scheduler.Events.ToArray().Any(e => e.EventType == SchedulerEventType.Time
                                                        && e.IsActive
                                                        && e.Status == SchedulerEventStatus.Waiting
                                                        && DayOfWeekHelper.IsToday(e.DayOfWeek)
                                                        && e.TimeOfDay < now);
        }
    }
}
