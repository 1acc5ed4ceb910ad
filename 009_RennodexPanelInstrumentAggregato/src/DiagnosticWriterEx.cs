/*
 * Records session channels into a per-profile diagnostic folder on two timers: integrable channels
 * are written every 100 ms, and the others once a second. The constructor creates the folders,
 * builds SessionChannels from the engine's params, creates one writer per channel and starts both
 * timers, all inside the params reader block. Channels added later come in through
 * CollectionChanged. Both timer callbacks and Dispose take _writeLock and check _writersDisposed,
 * so no write starts on a disposed writer. GetChannels is static and reads back the channel.met
 * metadata that is stored under a profile folder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Rennodex.Panel.Instrument.Aggregator.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Nc;
using Rennodex.Panel.Instrument.Aggregator.Nc.Channels;
using Timer = System.Threading.Timer;

namespace Rennodex.Panel.Instrument.Aggregator
{
    public class DiagnosticWriterEx : IDisposable
    {
        private readonly AggregatorEngine _aggregatorEngine;
        /// <summary>
        /// Root folder for every profile; each engine writes into a subfolder named after its
        /// profile Id.
        /// </summary>
        public static readonly string DiagnosticDirectory = Path.Combine(Rennodex.Panel.Common.Helpers.StoragePathHelper.DataFolder, "LocalDiagnostic");
        private readonly string _profileDiagnosticDirectory;

        private readonly SessionChannels _sessionChannels;
        /// <summary>
        /// Both maps are keyed by session channel Id, and GetOrAdd keeps a channel that is reported
        /// twice to one writer.
        /// </summary>
        private readonly ConcurrentDictionary<string, DiagnosticChannelWriter> _detectorChannels = new ConcurrentDictionary<string, DiagnosticChannelWriter>();
        private readonly ConcurrentDictionary<string, DiagnosticChannelWriter> _diagnosticChannels = new ConcurrentDictionary<string, DiagnosticChannelWriter>();
        private readonly Timer _detectorsTimer;
        private readonly Timer _diagnosticTimer;
        private readonly Stopwatch _stopwatch = new Stopwatch();
        private readonly object _writeLock = new object();
        /// <summary>
        /// Set only by Dispose under _writeLock; once true, every later timer tick returns without
        /// writing.
        /// </summary>
        private bool _writersDisposed;
        /// <summary>
        /// One hour, counted by _stopwatch from construction.
        /// </summary>
        private readonly TimeSpan _lifeTime = TimeSpan.FromMinutes(1 * 60);

        public event Action<DiagnosticWriterEx> LifeTimeExpired;
        public event Action<DiagnosticWriterEx> Disposed;

        /// <summary>
        /// Частота записи данных детектора (в герцах)
        /// </summary>
        private const int DetectorFrequency = 10;

        /// <summary>
        /// Частота записи диагностики (в герцах)
        /// </summary>
        private const int DiagnosticFrequency = 1;

        public DiagnosticWriterEx(AggregatorEngine aggregatorEngine)
        {
            if (!Directory.Exists(DiagnosticDirectory))
                Directory.CreateDirectory(DiagnosticDirectory);

            _profileDiagnosticDirectory = Path.Combine(DiagnosticDirectory, aggregatorEngine.Aggregator.Profile.Id);
            if (!Directory.Exists(_profileDiagnosticDirectory))
                Directory.CreateDirectory(_profileDiagnosticDirectory);

            _aggregatorEngine = aggregatorEngine;

            _detectorsTimer = new Timer(WriteDetectors);
            _diagnosticTimer = new Timer(WriteDiagnostic);

            // Subscription, initial channel creation and timer start all happen while this reader
            // is held.
            using (new SynchronizedObservableCollectionReader<Common.Param>(_aggregatorEngine.Params))
            {
                _sessionChannels = new SessionChannels(_aggregatorEngine.Params, new AggregatorSession());
                _sessionChannels.CollectionChanged += ParamsCollectionChanged;

                CreateChannels();

                _stopwatch.Start();
                // A dueTime of 0 makes the first writes start at once, possibly before the
                // constructor returns, so the channels are created first.
                _detectorsTimer.Change(dueTime: 0, period: 1 * 100);     // раз/100мс      (10 раз/секунду)
                _diagnosticTimer.Change(dueTime: 0, period: 1 * 1000);   // раз/1000мс     (1 раз/секунду)
            }
        }

        /// <summary>
        /// Only added items are handled; writers of removed channels stay in the maps until
        /// Dispose.
        /// </summary>
        private void ParamsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                // Пока не поддерживаем работу с ClusterParam-ами
                foreach (SessionChannel sessionChannel in e.NewItems.OfType<SessionChannel>())
                {
                    CreateChannel(sessionChannel);
                }
            }
        }

        private void CreateChannels()
        {
            // Пока не поддерживаем работу с ClusterParam-ами
            foreach (SessionChannel sessionChannel in _sessionChannels.OfType<SessionChannel>())
            {
                CreateChannel(sessionChannel);
            }
        }

        private void CreateChannel(SessionChannel sessionChannel)
        {
            // Channels without a SignalParam get no writer. The cast throws if Info is not a
            // ChannelInfo.
            if (((ChannelInfo)sessionChannel.Info).SignalParam == null) return;

            if (sessionChannel.Info.Integrable)
            {
                // The rate constant goes to the writer: 10 for integrable channels and 1 for the
                // rest, matching the two timer periods.
                _detectorChannels.GetOrAdd(sessionChannel.Id, s => new DiagnosticChannelWriter(sessionChannel, DetectorFrequency, _profileDiagnosticDirectory));
            }
            else
            {
                _diagnosticChannels.GetOrAdd(sessionChannel.Id, s => new DiagnosticChannelWriter(sessionChannel, DiagnosticFrequency, _profileDiagnosticDirectory));
            }
        }

        private void WriteDiagnostic(object state)
        {
            lock (_writeLock)
            {
                // Covers a tick that was already running or queued when Dispose disposed the
                // timers.
                if (_writersDisposed) return;
                foreach (DiagnosticChannelWriter channelWriter in _diagnosticChannels.Values)
                {
                    channelWriter.Write();
                }
            }
        }

        private void WriteDetectors(object state)
        {
            lock (_writeLock)
            {
                if (_writersDisposed) return;
                foreach (DiagnosticChannelWriter channelWriter in _detectorChannels.Values)
                {
                    channelWriter.Write();
                }
            }

            // Once an hour has passed, this condition holds on every later tick, so the event is
            // raised every 100 ms until the timers are disposed.
            if (_stopwatch.Elapsed >= _lifeTime)
            {
                var handler = LifeTimeExpired;
                if (handler != null) handler(this);
            }
        }

        /// <summary>
        /// Timers are disposed before the writers they call; the writers are disposed only once no
        /// callback is writing.
        /// </summary>
        public void Dispose()
        {
            // Unsubscribing first stops later collection changes from adding writers while the
            // maps are being disposed.
            _sessionChannels.CollectionChanged -= ParamsCollectionChanged;

            // Timer.Dispose() without a wait handle does not wait for a callback that is already
            // running; the flag set under the lock below handles that case.
            _detectorsTimer.Dispose();
            _diagnosticTimer.Dispose();
            
            lock (_writeLock)
            {
                _writersDisposed = true;
                foreach (DiagnosticChannelWriter channelWriter in _detectorChannels.Values)
                    channelWriter.Dispose();

                foreach (DiagnosticChannelWriter channelWriter in _diagnosticChannels.Values)
                    channelWriter.Dispose();
            }

            // Disposed is raised last, after timers, writers and the session channels are all
            // released.
            _sessionChannels.Dispose();

            var handler = Disposed;
            if (handler != null) handler(this);
        }


        /// <summary>
        /// Returns null for an empty id or a missing profile folder. Otherwise it returns the
        /// metadata of each subfolder that holds a channel.met file, skips folders without one, and
        /// gives an empty array when none qualify.
        /// </summary>
        public static DiagnosticChannelMetaData[] GetChannels(string profileId)
        {
            if (string.IsNullOrEmpty(profileId))
                return null;

            var profilePath = Path.Combine(DiagnosticDirectory, profileId);
            if (!Directory.Exists(profilePath)) return null;

            string[] channelsPathes = Directory.EnumerateDirectories(profilePath).ToArray();
       
            var metaChannels = new List<DiagnosticChannelMetaData>();
            var channels = channelsPathes.Select((s, i) => new
            {
                dir = s,
                id = i
            });

            foreach (var channel in channels)
            {
                var metaFile = Path.Combine(channel.dir, "channel.met");
                if (File.Exists(metaFile))
                {
                    var metaChannel = Common.Primitives.Helpers.Serializer.JsonDeserializeFromFile<DiagnosticChannelMetaData>(metaFile);
                    metaChannels.Add(metaChannel);
                }
            }
          
            return metaChannels.ToArray();
        }
    }
}
