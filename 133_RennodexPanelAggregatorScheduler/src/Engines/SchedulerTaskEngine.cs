/*
 * Runs one SchedulerTask on its own worker thread, one cycle step at a time. Start either resumes
 * a paused engine or launches Work under a new run number. Work repeats each step through
 * ProcessSyncPoints while a sync point requests a restart. Stop and Pause only set flags, which
 * the worker polls between sync points. The run number lets only the newest worker clear the busy
 * flag, set the final status and signal Finished. A shared "missed" flag makes later sync points
 * skip their Work once one has failed.
 */
using Rennodex.Converter.Logger;
using Rennodex.Panel.Aggregator.Scheduler.Helpers;
using Rennodex.Panel.Aggregator.Scheduler.Log;
using Rennodex.Panel.Aggregator.Scheduler.Model;
using Rennodex.Panel.Aggregator.Scheduler.Tasks.Analysis;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace Rennodex.Panel.Aggregator.Scheduler.Engines;

public class SchedulerTaskEngine
{
	private readonly SchedulerTask _task;

	private bool _stopPending;

	private bool _isPaused;

	private bool _isBusy;

	private Thread _engineThread;

	/// <summary>
	/// Set by RestartCyceStep while a step runs, cleared when each ProcessSyncPoints pass starts,
	/// and read when it returns; the delay is in minutes.
	/// </summary>
	private bool _restartFlag;

	private double _restartDelay;

	/// <summary>
	/// Incremented by each Start that launches a worker; a worker compares its captured value with
	/// this one to tell whether it has been superseded.
	/// </summary>
	private int _run;

    private static readonly object[] Syncs = new object[]
    {
        new object(), new object(), new object(), new object(), new object(), new object(),
        new object(), new object(), new object(), new object(), new object()
    };

    public event Action<SchedulerTaskEngine> OnStart;

    public event Action<SchedulerTaskEngine> OnStop;

    public event Action<SchedulerTaskEngine> OnPause;

    public event Action<SchedulerTaskEngine> OnResume;

    public event Action<SchedulerTaskEngine> OnFinish;

    private readonly ManualResetEvent _finished = new ManualResetEvent(false);

    public ManualResetEvent Finished => _finished;

    internal bool StopPending => _stopPending;

    public SchedulerTaskEngine(SchedulerTask task)
	{
		_task = task;
	}

    /// <summary>
    /// A paused engine resumes without a new thread, because the existing worker is still polling
    /// on _isPaused. An engine that is busy and not paused returns. Finished is reset inside the
    /// lock, before the thread starts, so waiters block until the new run ends.
    /// </summary>
    public void Start()
    {
        int run;
        lock(this)
        {
            bool isPaused = _isPaused;
            _stopPending = false;
            _isPaused = false;
            _task.Status = SchedulerTaskStatus.Processing;
            _task.Runned = true;
            if (isPaused)
            {
                RaiseOnResume(this);
                return;
            }

            if (_isBusy)
                return;

            _isBusy = true;
            run = ++_run;
            RaiseOnStart(this);
            _finished.Reset();
        }

        // A previous worker can still be alive, for example after Stop has cleared _isBusy.
        // Interrupting it unwinds it through ProcessSyncPoint's rethrow, and its run number no
        // longer matches.
        if (_engineThread != null && _engineThread.IsAlive)
            _engineThread.Interrupt();
        _engineThread = PanelThreadHelper.StartThread(() => Work(run), nameof(SchedulerTaskEngine), true, ApartmentState.Unknown);
    }
	private void Work(int run)
	{
		bool? result = false;
		try
		{
			EventsLogger.Info(this, "Выполняем задачу {0}", _task);
			_task.Status = SchedulerTaskStatus.Processing;
			// Each sample gets one new log event for the whole of this Work call;
			// ProcessSyncPoints refills those events on every pass.
			SchedulerManager parent = _task.GetParent<SchedulerManager>();
			if (parent != null && _task is AnalysisTask)
			{
				foreach (AnalysisSampleInfo info in ((AnalysisTask)_task).SampleInfos)
				{
					info.LogEvent = parent.Log.NewEvent();
				}
			}
			while (_task.GetNextCycleStep() && !_stopPending)
			{
				// A false return means a sync point requested a restart, so the same cycle step is
				// processed again.
				while (!ProcessSyncPoints(_task, out result))
				{
					// Restarts with a delay of 0.1 minutes or more ask the user first, and the
					// dialog's timeout is the delay in seconds: 0.5 becomes 30. A stop, or an
					// answer other than the first callback, breaks out, and the outer loop moves
					// to the next step. Shorter delays repeat the step immediately.
					if (_restartDelay >= 0.1)
					{
						int suspendResult = 0;
						PanelThreadHelper.Invoke(delegate
						{
							MessageHelper.Confirm("The analysis will be repeated.", Ph.P(), () => suspendResult = 1, () => suspendResult = 2, null, (int)TimeSpan.FromMinutes(_restartDelay).TotalSeconds);
						});
						if (!WaitHelper.Wait(() => suspendResult != 0, 1000, () => _stopPending) || suspendResult != 1)
						{
							break;
						}
					}
				}
			}
		}
		finally
		{
			// A worker that a later Start has replaced leaves the busy flag, status and Finished
			// to the new run.
			lock (this)
			{
				if (run == _run)
				{
					_isBusy = false;
					_task.CurrentSyncPoint = null;
					// Interrupted wins over any outcome. Otherwise a null or true "missed" flag gives Missed
					// and only false gives Finished; the flag starts false, so a loop that never runs
					// reports Finished.
					_task.Status = ((!_stopPending) ? ((!result.HasValue) ? SchedulerTaskStatus.Missed : (result.GetValueOrDefault() ? SchedulerTaskStatus.Missed : SchedulerTaskStatus.Finished)) : SchedulerTaskStatus.Interrupted);
					_finished.Set();
				}
			}
			// Raised by every worker, including superseded ones.
			RaiseOnFinish(this);
			EventsLogger.Info(this, "Выполнение задачи {0} завершено", _task);
		}
	}

	/// <summary>
	/// Sync points are reset before and after the pass. They run in a fixed order: leading
	/// non-stage points, then all pre-stage points, then the non-stage points up to the next stage,
	/// then every stage point under a lock on the first stage's channel, then the rest. Example
	/// with X and Y non-stage and S1 and S2 stage points: [X, S1, Y, S2] runs X, S1, S2, Y.
	/// </summary>
	private bool ProcessSyncPoints(SchedulerTask task, out bool? isMissed)
	{
		SchedulerManager parent = _task.GetParent<SchedulerManager>();
		isMissed = false;
		_restartFlag = false;
		_restartDelay = 0.0;
		if (parent != null && _task is AnalysisTask)
		{
			foreach (AnalysisSampleInfo sampleInfo in ((AnalysisTask)_task).SampleInfos)
			{
				FillLogEvent(sampleInfo.LogEvent, sampleInfo, (AnalysisTask)_task);
			}
		}
		task.SyncPoints.ProcessAll(delegate(SchedulerSyncPoint point)
		{
			point.Reset();
		});
        var syncPoints = task.SyncPoints.ToList();

        foreach (var point in syncPoints.TakeWhile(sp => sp is not StageSchedulerSyncPoint).ToArray())
        {
            syncPoints.Remove(point);
            ProcessSyncPoint(point, ref isMissed);
        }

        PreStageSchedulerSyncPoint[] preStages = syncPoints.OfType<PreStageSchedulerSyncPoint>().ToArray();
        if (preStages.Any())
        {
            foreach (PreStageSchedulerSyncPoint pre in preStages)
            {
                syncPoints.Remove(pre);
                ProcessSyncPoint(pre, ref isMissed);
            }
        }
        foreach (var point in syncPoints.TakeWhile(sp =>  sp is not StageSchedulerSyncPoint).ToArray())
        {
            syncPoints.Remove(point);
            ProcessSyncPoint(point, ref isMissed);
        }

        StageSchedulerSyncPoint[] stages = syncPoints.OfType<StageSchedulerSyncPoint>().ToArray();
        if (stages.Any())
        {
            lock (stages[0].PeripheralChannel ?? new object())
            {
                foreach (StageSchedulerSyncPoint ss in stages)
                {
                    syncPoints.Remove(ss);
                    ProcessSyncPoint(ss, ref isMissed);
                }
            }
        }
        foreach (var point in syncPoints.ToArray())
        {
            syncPoints.Remove(point);
            ProcessSyncPoint(point, ref isMissed);
        }


        task.SyncPoints.ProcessAll(delegate (SchedulerSyncPoint point)
		{
			point.Reset();
		});
		return !_restartFlag;
	}

	public void RestartCyceStep(double delay = 0.0)
	{
		_restartFlag = true;
		_restartDelay = delay;
	}

	/// <summary>
	/// Returns early on a stop. CurrentSyncPoint is set before the pause wait, so a paused task
	/// shows the point it is waiting at. Pre-stage and stage points also wait for the device
	/// channel to connect. A null or true missed flag still calls Start and Finish but skips Work.
	/// </summary>
	private void ProcessSyncPoint(SchedulerSyncPoint schedulerSyncPoint, ref bool? isMissed)
	{
		AnalysisTask anl = _task as AnalysisTask;
		string channelName = ((anl != null) ? anl.PeripheralDevice.Communication.Channel?.Name : null);
		EventsLogger.Debug(this, "Выполнение контрольной точки {2} <<{0}>> в режиме {1}", schedulerSyncPoint.Name, isMissed.GetValueOrDefault(true) ? "ПРОПУСК" : "РАБОТА", channelName);
		if (_stopPending)
		{
			return;
		}
		_task.CurrentSyncPoint = schedulerSyncPoint;
		if (!WaitHelper.Wait(() => !_isPaused, 100, () => _stopPending) || _stopPending)
		{
			return;
		}
		if (anl != null && anl.PeripheralDevice.Communication.Channel != null && !anl.PeripheralDevice.Communication.Channel.IsConnected && (schedulerSyncPoint is PreStageSchedulerSyncPoint || schedulerSyncPoint is StageSchedulerSyncPoint))
		{
			EventsLogger.Info(this, "Ожидаем подключения устройства {0}", anl.PeripheralDevice.Communication.Channel);
			if (!WaitHelper.Wait(() => anl.PeripheralDevice.Communication.Channel.IsConnected, 1000, () => _stopPending))
			{
				return;
			}
		}
		schedulerSyncPoint.Start();
		if (!isMissed.GetValueOrDefault(true))
		{
			try
			{
				isMissed = !schedulerSyncPoint.Work();
			}
			catch (ThreadInterruptedException)
			{
				EventsLogger.Info(this, "Поток движка задачи прерван.");
				// Rethrown so that the interrupt from Start ends the worker. Any other exception
				// only marks the rest of the pass as missed.
				throw;
			}
			catch (Exception ex)
			{
				EventsLogger.Error(this, ex, "{da50a816-4ae6-4fe4-9c43-c675c06802cb}");
				isMissed = true;
			}
		}
		schedulerSyncPoint.Finish();
		EventsLogger.Debug(this, "Выполнение контрольной точки {2} <<{0}>> в режиме {1} завершено", schedulerSyncPoint.Name, isMissed.GetValueOrDefault(true) ? "ПРОПУСК" : "РАБОТА", channelName);
	}

	private static void FillLogEvent(Event @event, AnalysisSampleInfo info, AnalysisTask task)
	{
		@event.Analyst = info.Passport.analyst;

		@event.AsMethod = task.GetPeripheralModeText();
		@event.Channels = info.Channels;
		// A missing dilution defaults to 1.0 and a missing analysis time defaults to 0.0.
		@event.Dilution = info.Passport.dilution ?? 1.0;
		@event.IsLastCalibration = info.IsLastDateMethod;
		@event.Project = info.Project;
		@event.Method = info.Method?.ToString();
		@event.IsSequenceSession = true;
		@event.Type = TypeDescriptor.GetConverter(typeof(AnalysisChromatogramPurpose)).ConvertToString(info.Purpose);
		@event.RunTime = info.Passport.analysis_time ?? 0.0;
		@event.Vial = task.CurrentVial.Number.ToString() ?? "";
		@event.SampleName = info.Passport.sample_name;
		@event.SamplingDate = info.Passport.sampling_date;
		@event.SamplingLocation = info.Passport.sampling_place;
		@event.Volume = task.PeripheralSettings.Volume;
		@event.Sampler = task.PeripheralPluginId;
	}

	protected bool WaitConnection()
	{
		// Polls every second until the aggregator connects or a stop is requested. It needs the
		// task to have a SchedulerManager parent.
		return WaitHelper.Wait(() => _task.GetParent<SchedulerManager>().Aggregator.IsConnected, 1000, () => _stopPending);
	}

	/// <summary>
	/// Does not wait for the worker. Clearing _isPaused releases a paused worker so it can see the
	/// stop. Clearing _isBusy lets the next Start launch a new run straight away. The worker sets
	/// the final Interrupted status itself.
	/// </summary>
	public void Stop()
	{
		_isPaused = false;
		if (_task.Status == SchedulerTaskStatus.Processing)
		{
			_task.Status = SchedulerTaskStatus.Interrupting;
		}
		_stopPending = true;
		RaiseOnStop(this);
		_isBusy = false;
	}

	/// <summary>
	/// Takes effect only when the worker reaches its next sync point, because ProcessSyncPoint is
	/// the only place that waits on _isPaused.
	/// </summary>
	public void Pause()
	{
		_isPaused = true;
		RaiseOnPause(this);
	}

	protected virtual void RaiseOnStart(SchedulerTaskEngine obj)
	{
		Action<SchedulerTaskEngine> onStart = this.OnStart;
		if (onStart != null)
		{
			onStart(obj);
		}
	}

	protected virtual void RaiseOnStop(SchedulerTaskEngine obj)
	{
		Action<SchedulerTaskEngine> onStop = this.OnStop;
		if (onStop != null)
		{
			onStop(obj);
		}
	}

	protected virtual void RaiseOnPause(SchedulerTaskEngine obj)
	{
		Action<SchedulerTaskEngine> onPause = this.OnPause;
		if (onPause != null)
		{
			onPause(obj);
		}
	}

	protected virtual void RaiseOnResume(SchedulerTaskEngine obj)
	{
		Action<SchedulerTaskEngine> onResume = this.OnResume;
		if (onResume != null)
		{
			onResume(obj);
		}
	}

	protected virtual void RaiseOnFinish(SchedulerTaskEngine obj)
	{
		Action<SchedulerTaskEngine> onFinish = this.OnFinish;
		if (onFinish != null)
		{
			onFinish(obj);
		}
	}

	internal void ResetStopPending()
	{
		_stopPending = false;
	}
}
