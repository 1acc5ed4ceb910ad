/*
 * Tracks one numbered start channel of an instrument aggregator: it picks the instruments that
 * serve the channel, passes a start or stop reported by any start or stop source on to the other
 * instruments, and merges their stages into a single Stage. The constructor subscribes to
 * instrument events and Dispose detaches them. A 500 ms timer advances the channel's own stage
 * time. With no instruments at all, the channel simulates its stages through _internalStage. The
 * analysis time is mirrored to every stop source and to profile storage under a key built from the
 * channel number, and the _isStarted flag keeps Started from firing twice during one run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Helpers;

namespace Rennodex.Panel.Instrument.Aggregator
{
    public class StartChannel: NotifyPropertyChanged, IDisposable
    {
        private readonly PanelStorage _storage;
        private readonly AggregatorProfile _profile;

        /// <summary>
        /// Period of _timer in milliseconds, and also the step added to Time on each tick.
        /// </summary>
        private const int TimerInterval = 500;

        private readonly object _syncStart = new object();
        /// <summary>
        /// Instruments bound to this channel, fixed at construction: single-channel ones whose
        /// zero-based StartChannel matches, plus every multi-start instrument.
        /// </summary>
        private readonly KeyValuePair<InstrumentInfo, IInstrument>[] _instruments;

        /// <summary>
        /// Instruments that StartAll has started, used to skip a repeated start. The list is
        /// emptied by _startedTimer 3 s after the last StartAll, by RaiseStopped, and entry by
        /// entry on stop or on a change in connection state.
        /// </summary>
        private readonly List<KeyValuePair<InstrumentInfo, IInstrument>> _startedInstruments =
            new List<KeyValuePair<InstrumentInfo, IInstrument>>();

        private readonly ISingleStartSource[] _singleStartSource;
        private readonly ISingleStopSource[] _singleStopSource;
        private readonly IMultipleStartSource[] _multipleStartSource;
        private readonly IMultipleStopSource[] _multipleStopSource;
        private Action<double> _analysisTimeSetter;
        private Func<double> _analysisTimeGetter;

        private Func<TimeSpan> _stageTimeGetter;

        /// <summary>
        /// Simulated stage, used by MergeStages only when no connected instrument reports a stage,
        /// and set through VirtualSetStage.
        /// </summary>
        private InstrumentStage _internalStage;

        private readonly Timer _timer;
        /// <summary>
        /// True between RaiseStarted and RaiseStopped, and read and set under _syncStart in
        /// RaiseStarted.
        /// </summary>
        private bool _isStarted;

        /// <summary>
        /// One-shot timer that runs ClearStarted; StartAll arms it with Change(3000, 0).
        /// </summary>
        private readonly Timer _startedTimer;

        private int _number;
        private InstrumentStage _stage;
        private TimeSpan _time;

        public Action<StartChannel> SequenceStarted;
        public Action<StartChannel> SequenceStopped;

        public StartChannel(int number, IEnumerable<KeyValuePair<InstrumentInfo, IInstrument>> instruments,
            AggregatorProfile profile)
        {
            _storage = profile.CommonSettings;
            _profile = profile;
            _startedTimer = new Timer(ClearStarted);
            // Number is one-based and InstrumentInfo.StartChannel is zero-based: channel 2 takes
            // instruments with StartChannel 1. A multi-start instrument is kept whatever its
            // StartChannel.
            _instruments = instruments.Where(i => i.Key.StartChannel + 1 == number || i.Value is IMultipleStartInstrument).ToArray();
            _timer = new Timer(TimerTick);
            // The timer starts right away, so TimerTick can run before the rest of the constructor
            // finishes.
            _timer.Change(0, TimerInterval);
            Number = number;
            _singleStartSource = _instruments.ToInstruments<ISingleStartSource>().Select(i => i.Value).ToArray();
            _singleStartSource.ProcessAll(source =>
            {
                source.Started += SingleStartSourceStarted;
                source.StageChanged += InstrumentStageChanged;
            });
            _singleStopSource = _instruments.ToInstruments<ISingleStopSource>().Select(i => i.Value).ToArray();
            _singleStopSource.ProcessAll(source =>
            {
                source.Stopped += SingleStopSourceStopped;
                source.StageTimeChanged += InstrumentStageTimeChanged;
            });
            _multipleStartSource = _instruments.ToInstruments<IMultipleStartSource>().Select(i => i.Value).ToArray();
            // Only the first multi-start source gets these handlers, so a start or sequence start
            // from any other multi-start source reaches this channel only through the StageChanged
            // subscription below.
            _multipleStartSource.Take(1).ProcessAll(source =>
            {
                source.Started += MultipleStartSourceStarted;
                source.StageChanged += InstrumentStageChanged;
                source.SequenceStarted += MultipleStartSourceSequenceStarted;
            });
            _multipleStopSource = _instruments.ToInstruments<IMultipleStopSource>().Select(i => i.Value).ToArray();
            _multipleStopSource.Take(1).ProcessAll(source =>
            {
                source.Stopped += MultipleStopSourceStopped;
                source.StageTimeChanged += InstrumentStageTimeChanged;
                source.AnalysisTimeChanged += InstrumentAnalysisTimeChanged;
                source.SequenceStopped += MultipleStopSourceSequenceStopped;
            });
            // Every multi-stop source, not only the first, can change the channel count, and each
            // change rebuilds the getters.
            _multipleStopSource.ProcessAll(mss => mss.StartChannelsCountChanged += StartChannelCountChanged);
            _instruments.Select(i => i.Value).OfType<ISingleStartInstrument>()
                .ProcessAll(i =>
                {
                    // Removing the handler before adding it leaves at most one copy on the event,
                    // even if an instrument already had it attached as a start source above.
                    i.StageChanged -= InstrumentStageChanged;
                    i.StageChanged += InstrumentStageChanged;
                });
            _instruments.Select(i => i.Value).OfType<IMultipleStartInstrument>()
                .ProcessAll(i =>
                {
                    i.StageChanged -= InstrumentStageChanged;
                    i.StageChanged += InstrumentStageChanged;
                });
            _instruments.ProcessAll(i => i.Value.ConnectedStateChanged += InstrumentConnectedStateChanged);
            // Must run after all source arrays are filled, because the getters close over them.
            AssignGetters();
        }

        private void ClearStarted(object state)
        {
            // Callback of _startedTimer: after 3 s the guard against repeated starts is dropped,
            // so a later StartAll starts the same instruments again.
            _startedInstruments.Clear();
        }

        private void MultipleStopSourceSequenceStopped(object instrument, InstrumentMultiStartEventArgs e)
        {
            // Sources report sequence events for all their channels, so only events for this
            // channel number are passed on.
            if (e.StartChannel != Number)
            {
                return;
            }

            SequenceStopped?.Invoke(this);
        }

        private void MultipleStartSourceSequenceStarted(object instrument, InstrumentMultiStartEventArgs e)
        {
            if (e.StartChannel != Number)
            {
                return;
            }

            SequenceStarted?.Invoke(this);
        }

        /// <summary>
        /// Recomputed on each read: only instruments that are connected and marked active in their
        /// info.
        /// </summary>
        private KeyValuePair<InstrumentInfo, IInstrument>[] ActualInstruments =>
            _instruments.Where(i => i.Value.IsConnected && i.Key.IsActive).ToArray();

        private void StartChannelCountChanged(IMultipleStopSource obj)
        {
            AssignGetters();
        }

        private void AssignGetters()
        {
            // The setter writes the value to every stop source, with this channel's number for
            // multi-stop ones, and persists it as an invariant-culture string.
            _analysisTimeSetter = d =>
            {
                _singleStopSource.ProcessAll(s => s.SetAnalysisTime(d));
                _multipleStopSource.ProcessAll(s => s.SetAnalysisTime(Number, d));
                _storage[AnalysisTimeStorageKey] = d.ToString(CultureInfo.InvariantCulture);
            };
            _analysisTimeGetter = () =>
            {
                // With no stop source the stored value is used, and 1.0 when it is missing or
                // cannot be parsed.
                if (_singleStopSource.Length == 0 && _multipleStopSource.Length == 0)
                {
                    return !double.TryParse(_storage[AnalysisTimeStorageKey],
                        NumberStyles.Any,
                        CultureInfo.InvariantCulture,
                        out var a)
                        ? 1.0
                        : a;
                }

                // double.MinValue stands in for an empty group so that Max picks the other group:
                // single sources reporting 3 and 5 with no multi-stop source give Max(5, MinValue)
                // = 5.
                return Math.Max(
                    _singleStopSource.Any() ? _singleStopSource.Max(s => s.GetAnalysisTime()) : double.MinValue,
                    _multipleStopSource.Any() ? _multipleStopSource.Max(s => s.GetAnalysisTime(Number)) : double.MinValue);
            };

            // Instruments of type IMSDInstrument are left out when counting the sources that can
            // supply the stage time.
            var singleStopSource = _singleStopSource.Where(sss => !(sss is IMSDInstrument)).ToArray();
            // Only with exactly one time source does Time come from an instrument. Otherwise
            // _stageTimeGetter keeps its earlier value, which is null unless an earlier call set
            // it, and Time then reads _time.
            if (singleStopSource.Length + _multipleStopSource.Length == 1)
            {
                _stageTimeGetter = () =>
                {
                    var instrument = singleStopSource.FirstOrDefault(i => i.IsConnected);
                    var multipleInstrument = _multipleStopSource.FirstOrDefault(i => i.IsConnected);
                    if (instrument == null)
                    {
                        // Multi-stop instruments keep one time per channel, indexed by Number - 1.
                        // With nothing connected, the channel's own counter is used.
                        return multipleInstrument == null ? _time : multipleInstrument.Time[Number - 1];
                    }

                    return instrument.InstrumentTime;
                };
                return;
            }
        }

        private InstrumentStage GetStage()
        {
            // Disconnected instruments are ignored. Single-start instruments report one stage, and
            // multi-start ones report a stage per channel at index Number - 1.
            var stageFromSingle = _instruments.Select(i => i.Value).Where(i => i.IsConnected).OfType<ISingleStartInstrument>()
                .Select(i => i.InstrumentStage);

            var stageFromMultiple = _instruments.Select(i => i.Value).Where(i => i.IsConnected).OfType<IMultipleStartInstrument>()
                .Select(i => i.Stage[Number - 1]);
            var all = stageFromSingle.Concat(stageFromMultiple).ToArray();
            return MergeStages(all);
        }

        /// <summary>
        /// Order sets priority: Start wins over everything, then InProgress (shown as Analysis); Done only if every stage is Done; then
        /// Error, Wait, all Stop, Pulse, Prepare, WarmUp, PreStop, and Ready if nothing else
        /// matches. With no connected instrument the simulated stage is returned.
        /// </summary>
        private InstrumentStage MergeStages(InstrumentStage[] stages)
        {
            if (stages.Length < 1)
            {
                return _internalStage;
            }

            if (stages.Any(s => s == InstrumentStage.Start))
            {
                return InstrumentStage.Start;
            }

            // A chromatograph that reports its own run (InProgress) puts the channel in Analysis,
            // the stage the scheduler's tasks wait for.
            if (stages.Any(s => s == InstrumentStage.InProgress))
            {
                return InstrumentStage.Analysis;
            }

            // Example: {Done, Done} gives Done, while {Done, Ready} goes on through the checks and
            // gives Ready. {Done, Error} gives Error because the all-Done check fails first.
            if (stages.All(s => s == InstrumentStage.Done))
            {
                return InstrumentStage.Done;
            }

            if (stages.Any(s => s == InstrumentStage.Error))
            {
                return InstrumentStage.Error;
            }

            if (stages.Any(s => s == InstrumentStage.Wait))
            {
                return InstrumentStage.Wait;
            }

            if (stages.All(s => s == InstrumentStage.Stop))
            {
                return InstrumentStage.Stop;
            }

            if (stages.Any(s => s == InstrumentStage.Pulse))
            {
                return InstrumentStage.Pulse;
            }

            if (stages.Any(s => s == InstrumentStage.Prepare))
            {
                return InstrumentStage.Prepare;
            }

            if (stages.Any(s => s == InstrumentStage.WarmUp))
            {
                return InstrumentStage.WarmUp;
            }

            if (stages.Any(s => s == InstrumentStage.PreStop))
            {
                return InstrumentStage.PreStop;
            }

            return InstrumentStage.Ready;
        }

        private void InstrumentAnalysisTimeChanged(IInstrument instrument, int channel, double time)
        {
            // Multi-stop sources raise this for every channel, so other channels' times are
            // ignored.
            if (channel != Number)
            {
                return;
            }

            // The instrument that reported the change is skipped, so the value is not written back
            // to where it came from.
            foreach (var multipleStopSource in _multipleStopSource.Where(s => s != instrument))
            {
                multipleStopSource.SetAnalysisTime(channel, time);
            }

            foreach (var singleStopSource in _singleStopSource.Where(s => s != instrument))
            {
                singleStopSource.SetAnalysisTime(time);
            }

            RaisePropertyChanged("AnalysisTime");
        }

        private void InstrumentStageChanged(IInstrument sender, StageChangedEventArgs e)
        {
            // VirtualSetStage sends events with Number, so simulated stages always pass this
            // filter.
            if (e.StartChannel != Number)
            {
                return;
            }

            // The merged stage is recomputed from every connected instrument rather than taken
            // from e.NewStage. The Stage setter resets Time when the value changes.
            Stage = GetStage();
            if (e.OldStage != InstrumentStage.Start && e.NewStage == InstrumentStage.Start)
            {
                // When every instrument is a start source, the channel start is raised by the
                // source handlers. Otherwise the channel raises it itself on the move into Start.
                if (!IsAnyStartSource())
                {
                    RaiseStarted(this);
                }
            }

            if (e.OldStage == InstrumentStage.Start && e.NewStage != InstrumentStage.Start)
            {
                if (!IsAnyStartSource())
                {
                    // Leaving Start ends the channel's run only once no single-start instrument is
                    // still in Start.
                    if (_instruments.Select(i => i.Value).OfType<ISingleStartInstrument>().All(i => i.InstrumentStage != InstrumentStage.Start))
                    {
                        RaiseStopped(this);
                    }
                }
            }

            RaisePropertyChanged("Stage");
        }

        private void TimerTick(object state)
        {
            // Reading Time may return an instrument's time, so with an instrument as time source
            // the value added to here is that time plus 500 ms.
            Time = Time.Add(TimeSpan.FromMilliseconds(TimerInterval));
            if (Stage == InstrumentStage.Start)
            {
                // AnalysisTime is in minutes. With AnalysisTime 1.0 the check passes once Time
                // exceeds 61 s, which is the 123rd tick of 0.5 s counted from zero.
                if ((Time - TimeSpan.FromSeconds(1.0)).TotalMinutes > AnalysisTime)
                {
                    // Because _instruments must be empty, only a channel with no instruments ends
                    // its simulated run here.
                    if (!_instruments.Any(i => i.Value is ISingleStopSource || i.Value is IMultipleStopSource) && (_instruments.Length == 0))
                    {
                        VirtualSetStage(InstrumentStage.Done);
                    }
                }
            }

            StageTimeChanged?.Invoke(this);
            var raspberryTemperature = CommandLine.Raspberry;
        }

        private bool IsAnyStartSource()
        {
            // An empty channel counts as having no start source, so its simulated stage changes
            // raise Started and Stopped from InstrumentStageChanged.
            if (_instruments.Length == 0)
            {
                return false;
            }

            // True only when every instrument is a single or multi start source.
            return _instruments.All(i => i.Value is ISingleStartSource || i.Value is IMultipleStartSource);
        }


        /// <summary>
        /// Overload for single stop sources, which report no channel.
        /// </summary>
        private void InstrumentStageTimeChanged(TimeSpan timeSpan)
        {
            RaisePropertyChanged("Time");
            StageTimeChanged?.Invoke(this);
        }

        /// <summary>
        /// Overload for multi-stop sources. The channel argument is not checked, so a time change
        /// on any channel notifies this one.
        /// </summary>
        private void InstrumentStageTimeChanged(int channel, TimeSpan timeSpan)
        {
            RaisePropertyChanged("Time");
            StageTimeChanged?.Invoke(this);
        }
        public event Action<StartChannel> StageTimeChanged;

        private void MultipleStopSourceStopped(object instrument, InstrumentMultiStartEventArgs e)
        {
            if (e.StartChannel != Number)
            {
                return;
            }

            // Every instrument except the one that already stopped is stopped, then the channel
            // stop is raised.
            StopAll(_instruments, (info, ins) => ins != instrument);
            RaiseStopped(this);
        }

        private void MultipleStartSourceStarted(object instrument, InstrumentMultiStartEventArgs e)
        {
            if (e.StartChannel != Number)
            {
                return;
            }

            // The source that raised the start is already running, so it is excluded, and
            // StartAll's checks skip instruments that are already analysing or were recently
            // started.
            StartAll(_instruments, (info, ins) => ins != instrument);
            RaiseStarted(this);
        }

        private void SingleStartSourceStarted(IInstrument instrument)
        {
            StartAll(_instruments, (info, ins) => ins != instrument);
            RaiseStarted(this);
        }

        private void SingleStopSourceStopped(IInstrument instrument)
        {
            // The stopping source is removed from the started list before the others are stopped.
            RemoveStarted(instrument);
            StopAll(_instruments, (info, ins) => ins != instrument);
            RaiseStopped(this);
        }

        private void RemoveStarted(IInstrument instrument)
        {
            // KeyValuePair is a struct, so a miss gives a default pair whose Value is null, and
            // that is how a miss is detected.
            var item = _startedInstruments.FirstOrDefault(i => i.Value == instrument);
            if (item.Value == null)
            {
                return;
            }

            _startedInstruments.Remove(item);
        }

        public int Number
        {
            get => _number;
            private set =>
                    SetProperty(ref _number, value, nameof(Number));
        }

        public double AnalysisTime
        {
            // The getter is assigned in the constructor, so the storage fallback is used only if
            // it is null. That fallback parses the stored string and gives 1.0 on failure.
            get => _analysisTimeGetter?.Invoke() ?? (!double.TryParse(_storage[AnalysisTimeStorageKey],
                NumberStyles.Any,
                CultureInfo.InvariantCulture,
                out var d)
                ? 1.0
                : d);
            set
            {
                // The setter closure writes storage as well, and StoreManager then persists the
                // profile with the new value.
                _analysisTimeSetter(value);
                _storage[AnalysisTimeStorageKey] = value.ToString(CultureInfo.InvariantCulture);
                StoreManager.StoreSettings(this, _profile);
                RaisePropertyChanged("AnalysisTime");
            }
        }

        /// <summary>
        /// For example, channel 2 uses the key "StartChannel_2_AnalysisTime", so each channel keeps
        /// its own analysis time in the shared storage.
        /// </summary>
        private string AnalysisTimeStorageKey => $"StartChannel_{Number}_AnalysisTime";

        public InstrumentStage Stage
        {
            get => _stage;
            set
            {
                // Time restarts from zero only when the stage actually changes, so a repeated
                // value keeps the elapsed time.
                if (SetProperty(ref _stage, value, nameof(Stage)))
                {
                    Time = default(TimeSpan);
                }
            }
        }

        public TimeSpan Time
        {
            // An instrument-supplied time takes precedence over the local counter, which the
            // setter still updates.
            get => _stageTimeGetter?.Invoke() ?? _time;
            set
            {
                SetProperty(ref _time, value, nameof(Time));
                StageTimeChanged?.Invoke(this);
            }
        }

        public void Start(Func<InstrumentInfo, IInstrument, bool> predicate = null)
        {
            // Without a predicate every instrument is a candidate, subject to StartAll's own
            // checks.
            predicate = predicate ?? ((inf, ins) => true);
            StartAll(_instruments, predicate);
            // The backing field is reset directly, so no Time change notification is raised here.
            _time = new TimeSpan();
            if (_instruments.Length == 0)
            {
                // A channel with no instruments enters a simulated Start, and TimerTick ends it
                // with Done after the analysis time.
                VirtualSetStage(InstrumentStage.Start);
            }
        }

        public void Stop()
        {
            EventsLogger.Debug(this, $"StartChannel {Number} Stop +");
            _time = new TimeSpan();
            if (_instruments.Length == 0)
            {
                VirtualSetStage(InstrumentStage.Done);
            }

            // Stopped is raised before the instruments receive Stop, and it also clears
            // _startedInstruments.
            RaiseStopped(this);
            StopAll(_instruments, (info, ins) => true);
            EventsLogger.Debug(this, $"StartChannel {Number} Stop -");
        }

        public CountdownEvent RunMethod()
        {
            Time = new TimeSpan();
            KeyValuePair<InstrumentInfo, IInstrument>[] source = ActualInstruments;
            // The counter is sized from connected, active instruments only, while the
            // `_instruments.Length` check below looks at all bound instruments.
            CountdownEvent counter = new CountdownEvent(source.Length);
            if (_instruments.Length == 0)
            {
                VirtualRunMethod();
            }

            counter.Reset();
            // Each instrument's RunMethod returns a wait handle: for multi-start instruments this
            // is one per channel, indexed by Number - 1. Each body waits up to 10,000 ms for its
            // handle, or not at all when it is null, then signals once. ForEach returns only after
            // every body has finished.
            Parallel.ForEach(
                source.ToInstruments<IMultipleStartInstrument>().Select(i => i.Value.RunMethod(Number)[Number - 1])
                    .Concat(source.ToInstruments<ISingleStartInstrument>().Select(i => i.Value.RunMethod()))
                    .ToArray(), (e, l) =>
                {
                    e?.WaitOne(10000);
                    counter.Signal();
                });
            return counter;
        }

        private void VirtualRunMethod()
        {
            // On a worker thread the simulated run goes Prepare, then Done after 3 s, through the
            // same handler as real stage events.
            PanelThreadHelper.QueueUserWorkItem(() =>
            {
                VirtualSetStage(InstrumentStage.Prepare);
                Thread.Sleep(3000);
                VirtualSetStage(InstrumentStage.Done);
            });
        }

        private void VirtualSetStage(InstrumentStage stage)
        {
            // The old stage is captured so that InstrumentStageChanged can detect moves into and
            // out of Start.
            var oldStage = _internalStage;
            _internalStage = stage;
            // With a null sender the event follows the same path as a real instrument's. GetStage
            // finds no connected instrument and returns _internalStage.
            InstrumentStageChanged(null,
                new StageChangedEventArgs(Number, oldStage, stage));
        }

        public event Action<StartChannel> Started;

        protected virtual void RaiseStarted(StartChannel channel)
        {
            // The lock makes the check and set of _isStarted atomic, so two starts arriving
            // together invoke Started once. A later start during the run is only logged.
            lock (_syncStart)
            {
                if (_isStarted)
                {
                    EventsLogger.Info(this,
                        $"Пришёл дополнительный старт по каналу {Number}. Канал находится в анализе. Этап {Stage}");
                    return;
                }

                _isStarted = true;
                Started?.Invoke(channel);
            }
        }

        public event Action<StartChannel> Stopped;

        protected virtual void RaiseStopped(StartChannel channel)
        {
            // RaiseStopped does not take _syncStart. It clears the flag so the next start is
            // reported again.
            _isStarted = false;
            _startedInstruments.Clear();
            Stopped?.Invoke(channel);
        }

        #region IDisposable

        public void Dispose()
        {
            _timer.Dispose();
            _instruments.ProcessAll(i => i.Value.ConnectedStateChanged -= InstrumentConnectedStateChanged);
            _singleStartSource?.ProcessAll(s => s.Started -= SingleStartSourceStarted);
            _singleStopSource?.ProcessAll(s =>
            {
                s.Stopped -= SingleStopSourceStopped;
                s.StageTimeChanged -= InstrumentStageTimeChanged;
            });
            _multipleStartSource?.ProcessAll(s =>
            {
                s.Started -= MultipleStartSourceStarted;
                s.StageChanged -= InstrumentStageChanged;
                s.SequenceStarted -= MultipleStartSourceSequenceStarted;
            });
            // The handlers added to multi-stop sources, and those on single- and multi-start
            // instruments, are removed only when this array is not null.
            if (_multipleStopSource == null)
                return;
            _multipleStopSource.ProcessAll(s =>
            {
                s.Stopped -= MultipleStopSourceStopped;
                s.StageTimeChanged -= InstrumentStageTimeChanged;
                s.AnalysisTimeChanged -= InstrumentAnalysisTimeChanged;
                s.SequenceStopped -= MultipleStopSourceSequenceStopped;
            });
            _multipleStopSource.ProcessAll(s => s.StageTimeChanged -= InstrumentStageTimeChanged);
            _multipleStopSource.ProcessAll(mss => mss.StartChannelsCountChanged -= StartChannelCountChanged);
            _instruments.Select(i => i.Value).OfType<ISingleStartInstrument>()
                .ProcessAll(i => i.StageChanged -= InstrumentStageChanged);
            _instruments.Select(i => i.Value).OfType<IMultipleStartInstrument>()
                .ProcessAll(i => i.StageChanged -= InstrumentStageChanged);
        }

        #endregion

        private void InstrumentConnectedStateChanged(object sender, EventArgs e)
        {
            // The handler acts only on senders that are IInstrument.
            var instrument = sender as IInstrument;
            if (instrument == null)
            {
                return;
            }

            // A connection change drops the instrument from the started list, so it can be started
            // again at once, and the merged stage is recomputed without it.
            RemoveStarted(instrument);
            Stage = GetStage();
        }

        private void StartAll(ICollection<KeyValuePair<InstrumentInfo, IInstrument>> source,
            Func<InstrumentInfo, IInstrument, bool> predicate)
        {
            source.ToInstruments<ISingleStartInstrument>()
                .Where(instrument =>
                    predicate(instrument.Key, instrument.Value) &&
                    instrument.Key.StartChannel == Number - 1)
                .ProcessAll(i =>
                {
                    // An instrument already analysing this channel is not sent Start again.
                    if (i.Value.IsOnAnalysis(Number))
                    {
                        return;
                    }

                    // A recently started instrument is skipped unless it is in WarmUp. A WarmUp
                    // start is never recorded, so it can be repeated.
                    if (_startedInstruments.Any(i1 => i1.Value == i.Value) && i.Value.InstrumentStage != InstrumentStage.WarmUp)
                    {
                        return;
                    }

                    if (i.Value.InstrumentStage != InstrumentStage.WarmUp)
                    {
                        _startedInstruments.Add(new KeyValuePair<InstrumentInfo, IInstrument>(i.Key, i.Value));
                    }

                    i.Value.Start();
                });
            // Multi-start instruments are not filtered by channel. Their stage for this channel is
            // read at Number - 1 and they are started with this channel's number.
            source.ToInstruments<IMultipleStartInstrument>()
                .Where(instrument =>
                    predicate(instrument.Key, instrument.Value))
                .ProcessAll(inst =>
                {
                    if (inst.Value.IsOnAnalysis(Number))
                    {
                        return;
                    }

                    if (_startedInstruments.Any(i => i.Value == inst.Value) && inst.Value.Stage[Number - 1] != InstrumentStage.WarmUp)
                    {
                        return;
                    }

                    if (inst.Value.Stage[Number - 1] != InstrumentStage.WarmUp)
                    {
                        _startedInstruments.Add(new KeyValuePair<InstrumentInfo, IInstrument>(inst.Key, inst.Value));
                    }
                    inst.Value.Start(Number);
                });

            // The one-shot timer clears the started list 3 s after the last StartAll, and each
            // StartAll reschedules it.
            _startedTimer.Change(3000, 0);
        }

        private void StopAll(ICollection<KeyValuePair<InstrumentInfo, IInstrument>> source,
            Func<InstrumentInfo, IInstrument, bool> predicate)
        {
            source.ToInstruments<ISingleStartInstrument>()
                .Where(instrument => predicate(instrument.Key, instrument.Value)).ProcessAll(i =>
                {
                    // Each stopped instrument leaves the started list, so a later StartAll starts
                    // it again.
                    i.Value.Stop();
                    RemoveStarted(i.Value);
                });
            source.ToInstruments<IMultipleStartInstrument>()
                .Where(instrument => predicate(instrument.Key, instrument.Value)).ProcessAll(i =>
                    {
                        // Multi-start instruments are stopped only for this channel's number.
                        i.Value.Stop(Number);
                        RemoveStarted(i.Value);
                    }
                );
        }
    }
}
