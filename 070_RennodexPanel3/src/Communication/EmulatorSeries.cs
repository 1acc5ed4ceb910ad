/*
 * Runs a bounded series of analyses on the emulated chromatograph in one background thread: Start
 * checks the instrument and clamps the settings, then Work loops waiting for the Ready stage,
 * raises a Start event, waits for InProgress and for its end, counts the run and pauses. Shared
 * state sits behind Sync. _run is a generation number bumped by Start and Stop; each worker
 * compares it with its own copy, so a stopped or superseded worker quits at its next check and
 * cannot overwrite newer state. The stage comes from the Stage parameter of device H1.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel3.Model;
using Rennodex.GCEmulator.VirtualChromatograph;
using Rennodex.GCEmulator.VirtualChromatograph.Helpers;

namespace Rennodex.Panel3.Communication
{
    /// <summary>
    ///     Серия анализов эмулятора: ждём готовности прибора, даём команду Start,
    ///     ждём стадию InProgress (анализ), ждём выхода из неё, паузу – и снова.
    ///     Пишет в журнал событий.
    /// </summary>
    public static class EmulatorSeries
    {
        public const string Waiting = "Waiting";
        public const string Analysis = "Analysis";
        public const string Pause = "Pause";

        /// <summary>
        /// Count is clamped to 1..1000 and pause to 0..3600 seconds; the stage is polled every 200
        /// ms, and InProgress must appear within 5000 ms of Start.
        /// </summary>
        private const int MaxCount = 1000;
        private const int MaxPause = 3600;
        private const int PollInterval = 200;
        private const int StartTimeout = 5000;

        private static readonly object Sync = new object();
        private static bool _running;
        private static int _total;
        private static int _done;
        private static int _pause;
        private static string _state;
        /// <summary>
        /// Generation number compared by IsCurrent, SetState and the finally block in Work.
        /// </summary>
        private static int _run;

        public static bool Start(int count, int pauseSeconds)
        {
            var chromatograph = PanelActivator.Chromatograph;
            // A series never begins without a working connection and a readable H1 stage.
            if (chromatograph == null || !chromatograph.CommunicationManager.IsWorking ||
                GetStage(chromatograph) == null)
                return false;

            int run;
            lock (Sync)
            {
                if (_running)
                    return false;
                _running = true;
                // For example, count 0 becomes 1 and 5000 becomes 1000; pauseSeconds -5 becomes 0
                // and 7200 becomes 3600.
                _total = Math.Max(1, Math.Min(MaxCount, count));
                _pause = Math.Max(0, Math.Min(MaxPause, pauseSeconds));
                _done = 0;
                _state = Waiting;
                // The generation is taken inside the lock so the worker gets exactly this series'
                // number.
                run = ++_run;
            }

            EmulatorJournal.Add(EmulatorJournal.Action, null,
                $"Серия анализов: {_total}, пауза {_pause} с");
            // Start returns true without waiting for Work to run.
            PanelThreadHelper.StartThread(() => Work(run), "EmulatorSeries", true, ApartmentState.Unknown);
            return true;
        }

        public static void Stop()
        {
            lock (Sync)
            {
                if (!_running)
                    return;
                _running = false;
                // Bumping the generation makes IsCurrent false for the running worker, which
                // leaves its current wait within about one poll interval.
                _run++;
            }

            EmulatorJournal.Add(EmulatorJournal.Action, null, "Серия анализов остановлена");
        }

        public static EmulatorSeriesProxy GetState()
        {
            // State is reported as null whenever no series is running.
            lock (Sync)
                return new EmulatorSeriesProxy
                {
                    Running = _running,
                    Total = _total,
                    Done = _done,
                    Pause = _pause,
                    State = _running ? _state : null
                };
        }

        private static void Work(int run)
        {
            try
            {
                while (true)
                {
                    SetState(run, Waiting);
                    // Waits for Ready with no timeout; it returns false only when the series is
                    // stopped.
                    if (!WaitFor(run, () => GetStage(PanelActivator.Chromatograph) == InstrumentStage.Ready))
                        return;

                    EventBus.RaiseEvent(new EventBundle { Name = "Start", Value = 1 });

                    SetState(run, Analysis);
                    // If InProgress does not appear within 5 s, the loop returns to waiting for
                    // Ready and sends Start again without counting a run.
                    var started = WaitFor(run, () => GetStage(PanelActivator.Chromatograph) == InstrumentStage.InProgress,
                        StartTimeout);
                    // WaitFor returns false for both a timeout and a stop, so this check tells the
                    // two apart.
                    if (!IsCurrent(run))
                        return;
                    if (!started)
                        continue;
                    // An unreadable stage (null) also differs from InProgress and ends this wait.
                    if (!WaitFor(run, () => GetStage(PanelActivator.Chromatograph) != InstrumentStage.InProgress))
                        return;

                    // Counts the run only if this worker is still current; with a total of 3 the
                    // series ends after the third analysis and skips the final pause.
                    lock (Sync)
                        if (run != _run)
                            return;
                        else if (++_done >= _total)
                            return;

                    SetState(run, Pause);
                    var pause = ScaledStopwatch.StartNew();
                    // _pause is read on every poll, so a pause of 0 passes at once.
                    if (!WaitFor(run, () => pause.Elapsed.TotalSeconds >= _pause))
                        return;
                }
            }
            catch (Exception e)
            {
                EventsLogger.Error("EmulatorSeries", e, "{3E7A9C04-1D58-4B62-8F0E-6A4C2D9B1E75}");
            }
            finally
            {
                // Clears _running only if no newer Start or Stop changed _run, so a series started
                // meanwhile stays marked as running.
                lock (Sync)
                    if (run == _run)
                        _running = false;
            }
        }

        /// <summary>False – серия остановлена или истёк тайм-аут.</summary>
        private static bool WaitFor(int run, Func<bool> condition, int timeout = -1)
        {
            // i counts nominal milliseconds in 200 ms steps, not real time; with timeout 5000 the
            // condition is tested at i = 0, 200, …, 5000, and false is returned after the 26th
            // failed test. A timeout of -1 means no limit.
            for (var i = 0; IsCurrent(run); i += PollInterval)
            {
                if (condition())
                    return true;
                if (timeout != -1 && i >= timeout)
                    return false;
                Thread.Sleep(PollInterval);
            }

            // Reached only when the generation is no longer current.
            return false;
        }

        private static bool IsCurrent(int run)
        {
            lock (Sync)
                return run == _run && _running;
        }

        private static void SetState(int run, string state)
        {
            // Stale workers cannot change the state shown for a newer series.
            lock (Sync)
                if (run == _run)
                    _state = state;
        }

        /// <summary>
        ///     Стадия прибора по параметру «Stage» устройства H1; null – значения нет.
        /// </summary>
        public static InstrumentStage? GetStage(Chromatograph chromatograph)
        {
            var param = GetStartParam(chromatograph, "Stage");
            var stage = param?.Measured;
            if (stage == null)
                return null;
            try
            {
                // Non-numeric values that fail conversion yield null, but an integer with no
                // matching InstrumentStage member is still cast, not rejected.
                return (InstrumentStage) Convert.ToInt32(stage, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static Param GetStartParam(Chromatograph chromatograph, string paramId)
        {
            // A null chromatograph, no device with id H and number 1, or no parameter with the
            // given id all yield null.
            var device = chromatograph?.Devices.ToArray()
                .FirstOrDefault(d => d.Id.Id == "H" && d.Id.Number == 1);
            return device?.Params.ToArray().FirstOrDefault(p => p.Id.ParamId == paramId);
        }
    }
}
