/*
 * Ties an analysis run to a start channel. When the channel starts, a chromatogram writer is
 * created, along with an MSD writer if any instrument is an IMSDInstrument, and the chromatogram
 * writer's start is queued to the panel thread. When the channel stops, the writers are disposed
 * and AnalysisCompleted is raised. A lock and the _isAnalysis flag make repeated start or stop
 * events harmless. While the channel stands by past the passport analysis time, over-time updates
 * are counted, and enough of them trigger a stop request. Start and Stop only forward to the
 * channel.
 */
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Nc;
using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.Panel.Instrument.Aggregator
{
    public class SessionEngine : IDisposable
    {
        /// <summary>
        /// Uses the "N" format, 32 hex digits without hyphens, and tags this engine's log messages.
        /// </summary>
        public string Id { get; } = Guid.NewGuid().ToString("N");
        private readonly AggregatorSession _session;
        private readonly StartChannel _startChannel;
        private readonly IEnumerable<Param> _params;
        private readonly IAnalysisSampleInfo _samlpeInfo;
        private readonly IAnalysisPackage _package;
        private readonly IEnumerable<KeyValuePair<InstrumentInfo, IInstrument>> _instruments;
        private Helpers.FrequencyCorrector _frequencyCorrector;
        private ChromatogramWriter _chromatogramWriter;
        internal ChromatogramWriter ChromatogramWriter => _chromatogramWriter;
        private MsdWriter _msdWriter;
        private readonly object _startStopSync = new object();
        private bool _isAnalysis;
        /// <summary>
        /// Counts StandBy stage-time updates that exceed the passport time. It is checked in
        /// StageTimeChanged.
        /// </summary>
        private int _stopCount;
        public SessionEngine(AggregatorSession session, StartChannel startChannel, IEnumerable<KeyValuePair<InstrumentInfo, IInstrument>> instruments, IEnumerable<Param> @params, IAnalysisSampleInfo samlpeInfo, IAnalysisPackage package)
        {
            EventsLogger.Debug(this, "Создаю SessionEngine " + Id + " +");

            _session = session;
            _startChannel = startChannel;
            _params = @params;
            _samlpeInfo = samlpeInfo;
            _package = package;
            // Copied once, so every writer created at a start sees the same instrument set.
            _instruments = instruments.ToArray();
            // A channel already started (an engine made by the channel's Started event) is treated as
            // running. This happens before the event subscriptions, so the run starts once.
            if (startChannel.Stage == InstrumentStage.Start)
                AnalysisStarted(startChannel);
            _startChannel.Started += AnalysisStarted;
            _startChannel.Stopped += AnalysisStopped;
            _startChannel.StageTimeChanged += StageTimeChanged;

            EventsLogger.Debug(this, "Создаю SessionEngine " + Id + " -");
        }

        private void StageTimeChanged(StartChannel channel)
        {
            if (channel.Stage == InstrumentStage.StandBy)
            {
                // TotalMinutes is compared directly with the passport's analysis_time, so that
                // value is taken as minutes.
                var analysisTime = channel.Time.TotalMinutes;
                var passprtTime = _samlpeInfo.Passport.analysis_time;
                if (analysisTime > passprtTime)
                {
                    // Post-increment compares the old value. Updates 1 to 31 see 0 to 30 and pass;
                    // the 32nd sees 31 and requests a stop. Every later over-time update queues
                    // another stop.
                    if (_stopCount++ > 30)
                    {
                        EventsLogger.Info(this, $"SessionEngine {Id}; Останавливаю анализ на канале {_startChannel.Number}. Время этапа {_startChannel.Time.TotalMinutes} > времени анализа {_samlpeInfo.Passport.analysis_time}");
                        // The stop is queued to the panel thread instead of being called inside
                        // the event handler.
                        PanelThreadHelper.QueueUserWorkItem(() =>
                        {
                            _startChannel.Stop();
                        });
                    }
                }
            }
        }

        private void AnalysisStopped(StartChannel startChannel)
        {
            lock (_startStopSync)
            {
                if (!_isAnalysis)
                    return;

                _frequencyCorrector?.Dispose();
                _msdWriter?.Dispose();
                _chromatogramWriter?.Dispose();
                // Cleared before the event, so a handler that disposes this engine does not
                // dispose the writers again.
                _isAnalysis = false;
                // The event is raised while the lock is held. A handler on the same thread that
                // calls Dispose re-enters the lock and finds _isAnalysis already false.
                AnalysisCompleted?.Invoke(this);

                EventsLogger.Warning("", $"▲▲▲▲▲▲▲▲▲▲ СТОП АНАЛИЗА НА КАНАЛЕ {startChannel.Number} ▲▲▲▲▲▲▲▲▲▲");
            }
        }

        private void AnalysisStarted(StartChannel startChannel)
        {
            lock (_startStopSync)
            {
                if (_isAnalysis)
                    return;

                EventsLogger.Warning("", $"▼▼▼▼▼▼▼▼▼▼ СТАРТ АНАЛИЗА НА КАНАЛЕ {startChannel.Number} ▼▼▼▼▼▼▼▼▼▼");

                // Each start builds a fresh writer from the current parameters, package and
                // instruments.
                _chromatogramWriter = new ChromatogramWriter(_params, _session, _package, startChannel, _instruments);

                var devices = _instruments.Select(i => i.Value).OfType<IMSDInstrument>().ToArray();
                if (devices.Any())
                {
                    // The MSD writer is handed the chromatogram writer of the same run.
                    _msdWriter = new MsdWriter(devices, _chromatogramWriter);
                }

                // The writer's Start runs later on the panel thread. _isAnalysis becomes true
                // right after queuing, before the writer has actually started.
                PanelThreadHelper.QueueUserWorkItem(() =>
                {
                    _chromatogramWriter.Start();
                });
                _isAnalysis = true;
            }
        }

        public bool IsAnalysis => _isAnalysis;
        public AggregatorSession Session => _session;

        public MsdWriter MsdWriter => _msdWriter;

        public event Action<SessionEngine> AnalysisCompleted;

        /// <summary>
        /// Detaches from the start channel and disposes the writers of a run still in progress.
        /// </summary>
        public void Dispose()
        {
            EventsLogger.Debug(this, "Уничтожаю SessionEngine " + Id + " +");

            // Handlers are detached before taking the lock, so no new start or stop can begin a
            // run after the check below.
            _startChannel.Started -= AnalysisStarted;
            _startChannel.Stopped -= AnalysisStopped;
            _startChannel.StageTimeChanged -= StageTimeChanged;

            lock (_startStopSync)
            {
                if (_isAnalysis)
                {
                    _frequencyCorrector?.Dispose();
                    _msdWriter?.Dispose();
                    _chromatogramWriter?.Dispose();
                    _isAnalysis = false;
                }
            }

            EventsLogger.Debug(this, "Уничтожаю SessionEngine " + Id + " -");
        }

        /// <summary>
        /// Passes null to the channel. The engine's own run begins only when the channel raises
        /// Started.
        /// </summary>
        public void Start(bool force)
        {
            _startChannel.Start(null);
        }

        /// <summary>
        /// The run ends, and its writers are disposed, only when the channel raises Stopped.
        /// </summary>
        public void Stop()
        {
            _startChannel.Stop();
        }
    }
}
