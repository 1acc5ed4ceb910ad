/*
 * Combines a set of instruments into one controllable unit: it merges their parameters, sorts them
 * into numbered start channels, and runs one session processor over all of them. Instrument and
 * start-channel events feed back into this engine. From them it derives the shared connection
 * flag, HPLC purge status, emergency halts, per-instrument diagnostic logs and the scheduler
 * autostart, then re-raises them as its own events. When running on a Raspberry node that is not
 * the main one, a UDP responder answers discovery requests with each instrument's serial number
 * and network settings. Dispose detaches every subscription made in the constructor before
 * disposing channels, instruments and writers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.MoxaUtils;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.CommonPM3;
using Rennodex.Panel.Instrument.Aggregator.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;
using Rennodex.Panel.Instrument.Aggregator.Nc.Helpers;
using Rennodex.Panel.ParamExtensions.Common;
using Rennodex.Panel.ParamExtensions.RaspberryPiPlugin.Helpers;
using Device = Rennodex.Panel.CommonPM3.Device;
using Param = Rennodex.Panel.Common.Param;
using File = System.IO.File;
using Ph = Rennodex.Panel.Common.Primitives.Helpers.Ph;

namespace Rennodex.Panel.Instrument.Aggregator
{
    public class AggregatorEngine : NotifyPropertyChanged, IDisposable,
        Rennodex.Panel.Common.IAggregatorEngine
    {
        public static string SessionProcessorPropertyName = "SessionProcessor";
        readonly UdpHelper _transponder;
        readonly IInstrument _masterInstrument;
        readonly Dictionary<InstrumentInfo, IInstrument> _instruments;
        SessionProcessor _sessionProcessor;
        DiagnosticWriterEx _diagnosticWriterEx;
        /// <summary>
        /// One diagnostic log per connected instrument; entries are replaced when an instrument
        /// reconnects or its log ages, and are not removed when a log is closed.
        /// </summary>
        readonly ConcurrentDictionary<IInstrument, DiagnosticLog> _diagnosticLogs = new ConcurrentDictionary<IInstrument, DiagnosticLog>();
        public AggregatorProfile Profile { get; }
        public Aggregator Aggregator { get; }
        public HplcStatus HplcStatus { get; } = new HplcStatus();

        public AggregatorEngine(AggregatorProfile profile, Dictionary<InstrumentInfo, IInstrument> instruments,
            Aggregator aggregator)
        {
            Profile = profile;
            Aggregator = aggregator;
            _instruments = instruments;
            // A single composite view over every instrument's Params, so Devices and the
            // engine-wide Params collection both see all instruments' parameters as one list.
            var fakeList = new CompositeCollection<Param>(_instruments.Select(pair => pair.Value.Params).ToList());

            Devices = new ChromatographDevices(fakeList);
            Params = new SynchronizedObservableCollection<Param>(fakeList);
            // The rolling diagnostic writer is only created off Raspberry; there
            // _diagnosticWriterEx stays null until CompressLastDiagnostics is called.
            if (!CommandLine.Raspberry)
                CreateDiagnosticWriter();

            // The master is the first dictionary entry, so the dictionary must not be empty (First
            // throws otherwise); its connection later triggers loading of plugin parameters.
            _masterInstrument = instruments.First().Value;
            _instruments.AllInstruments((info, instrument) =>
            {
                SubscribeInstrument(instrument);
            }, false);

            // Start channel numbers are 1-based, while the index i and InstrumentInfo.StartChannel
            // are 0-based: a single-start instrument whose StartChannel is 1 joins channel 2.
            // Multiple-start instruments join every channel.
            StartChannels = new StartChannels(profile.StartChannelsCount, i =>
                new StartChannel(i + 1, _instruments.Where(ins =>
                    ins.Value is IMultipleStartInstrument ||
                    ins.Value is ISingleStartInstrument && ins.Key.StartChannel == i), profile));
            StartChannels.ProcessAll(SubscribeStartChannel);

            // Created after StartChannels exists, since the session processor is given this engine
            // and its start channels are already wired.
            SessionProcessor = new SessionProcessor(this, profile.Sessions.ToArray());
            _instruments.Values.OfType<IHPLCDetecttorPurgeSupport>().ProcessAll(
                i => { i.IsPurgingChanged += DetectorPurgingChanged; });
            _instruments.Values.OfType<IHPLCPurgeSupport>().ProcessAll(
                i => { i.IsPurgingChanged += HplcPurgingChanged; });
            // Only a Raspberry instance that is not the main one answers discovery broadcasts on
            // UDP port 2011.
            if (CommandLine.Raspberry && !CommandLine.Main)
            {
                _transponder = new UdpHelper(2011, OnSearchRequest);
            }

            HplcStatus.IsHplcPresent = instruments.Values.OfType<IHPLCInstrument>().Any();
            HplcStatus.IsDetectorPurgingPossible = instruments.Values.OfType<IHPLCDetecttorPurgeSupport>().Any();
            // Registers GetParam as the global lookup, so ParamFinder resolves a ParamId through
            // this engine's instrument list.
            ParamFinder.Init(GetParam);
        }

        /// <summary>
        /// The writer's LifeTimeExpired rotates it via CompressLastDiagnostics, and its Disposed
        /// event is turned into OnDiagnosticCompressed.
        /// </summary>
        void CreateDiagnosticWriter()
        {
            _diagnosticWriterEx = new DiagnosticWriterEx(this);
            _diagnosticWriterEx.LifeTimeExpired += DiagnosticLifeTimeExpired;
            _diagnosticWriterEx.Disposed += DiagnosticCompressed;
        }

        /// <summary>
        /// Returns without effect when no writer was ever created, for example on Raspberry.
        /// </summary>
        void DestroyDiagnosticWriter()
        {
            if (_diagnosticWriterEx == null) return;
            _diagnosticWriterEx.Dispose();
            
            _diagnosticWriterEx.LifeTimeExpired -= DiagnosticLifeTimeExpired;
            _diagnosticWriterEx.Disposed += DiagnosticCompressed;
            
        }

        void DiagnosticCompressed(DiagnosticWriterEx diagnosticWriterEx)
        {
            OnDiagnosticCompressed?.Invoke();
        }
        public event System.Action OnDiagnosticCompressed;

        /// <summary>
        /// Disposing the current writer raises its Disposed event, which surfaces as
        /// OnDiagnosticCompressed; a fresh writer then takes over, so a writer exists afterwards
        /// even if none did before.
        /// </summary>
        public void CompressLastDiagnostics()
        {
            DestroyDiagnosticWriter();
            CreateDiagnosticWriter();
        }

        void DiagnosticLifeTimeExpired(DiagnosticWriterEx diagnosticWriterEx)
        {
            CompressLastDiagnostics();
        }

        /// <summary>
        /// Replies only to the exact greeting string and returns null for any other request. For
        /// each instrument with a non-empty serial number it builds one framed packet, so three
        /// instruments with serials and one without give three packets.
        /// </summary>
        byte[][] OnSearchRequest(string request, IPEndPoint ep)
        {
            if (request != "Hello, Mozg!")
                return null;
            List<byte[]> packets = new List<byte[]>();

            foreach (KeyValuePair<InstrumentInfo, IInstrument> keyValuePair in _instruments.Where(i =>
                !string.IsNullOrEmpty(i.Key.SerialNumber)))
            {
                // MSD instruments are reported under device id "MSD", every other instrument under
                // "C", always as device number 1.
                string devId = keyValuePair.Value is IMSDInstrument ? "MSD" : "C";

                Command c1 = new Command()
                {
                    Device = new Device()
                    {
                        Id = devId,
                        Number = 1
                    },
                    Param = new Rennodex.Panel.CommonPM3.Param()
                    {
                        Id = "SerialNumber",
                        Type = ParamType.numReadOnlyProperty
                    },
                    Data = new Data()
                    {
                        Type = DataType.St,
                        Item = $"\U0001f4f1_{keyValuePair.Key.SerialNumber}"
                    }
                };
                string ipAddress = NewIpAddressHelper.GetLinuxIPAddress("eth0");
                Command c2 = new Command()
                {
                    Device = new Device()
                    {
                        Id = devId,
                        Number = 1
                    },
                    Param = new Rennodex.Panel.CommonPM3.Param()
                    {
                        Id = "IPAddr",
                        Type = ParamType.NetworkSettings
                    },
                    Data = new Data()
                    {
                        Type = DataType.St,
                        Items = new List<object>() {ipAddress, "255.255.255.0", ipAddress, "255.255.255.0"}
                    }
                };

                // Both commands go into one stream so that a single frame carries the serial
                // number and the network settings together.
                using (MemoryStream ms = new MemoryStream())
                {
                    CommandSerializer cs = new CommandSerializer();
                    cs.WriteCommand(c1, ms);
                    cs.WriteCommand(c2, ms);
                    ms.Position = 0;
                    FrameProcessor fp = new FrameProcessor();
                    var segment = fp.CreatePacket(ms.ToArray());
                    // CreatePacket returns an ArraySegment, so only the Count bytes starting at
                    // Offset are copied out rather than the whole backing array.
                    packets.Add(segment.Array.Skip(segment.Offset).Take(segment.Count).ToArray());
                }
            }

            return packets.ToArray();
        }

        public SessionProcessor SessionProcessor
        {
            get => _sessionProcessor;
            // Raises the change notification under the public SessionProcessorPropertyName, so
            // listeners can match on that constant.
            private set => SetProperty(ref _sessionProcessor, value, SessionProcessorPropertyName);
        }

        public StartChannels StartChannels { get; }

        public SynchronizedObservableCollection<Param> Params { get; private set; }

        public ChromatographDevices Devices { get; private set; }

        /// <summary>
        /// Each handler is removed before it is added, so calling this again for the same
        /// instrument leaves exactly one subscription per event instead of stacking duplicates.
        /// Optional events are wired only when the instrument implements the matching interface.
        /// </summary>
        void SubscribeInstrument(IInstrument instrument)
        {
            instrument.ConnectedStateChanged -= InstrumentConnectionStateChanged;
            instrument.ConnectedStateChanged += InstrumentConnectionStateChanged;
            instrument.AllParametersLoaded -= InstrumentAllParametersLoaded;
            instrument.AllParametersLoaded += InstrumentAllParametersLoaded;
            instrument.OnShutDown -= InstrumentShutDown;
            instrument.OnShutDown += InstrumentShutDown;
            instrument.OnConnectionFailed -= InstrumentConnectionFailed;
            instrument.OnConnectionFailed += InstrumentConnectionFailed;
            if (instrument is IInstrument2 instrument2)
            {
                instrument2.StageChanged -= InstrumentStageChanged;
                instrument2.StageChanged += InstrumentStageChanged;
            }

            if (instrument is IHPLCLeakControlDevice leakControlDevice)
            {
                leakControlDevice.OnLeakDetected -= OnLeakDetected;
                leakControlDevice.OnLeakDetected += OnLeakDetected;
            }

            if (instrument is IHPLCOverPressuarableDevice overPressurable)
            {
                overPressurable.OnOverPressure -= OnOverPressure;
                overPressurable .OnOverPressure += OnOverPressure;
            }

            if (instrument is ITrialSupport trialSupport)
            {
                trialSupport.TrialPeriodExpired -= InstrumentTrialPeriodExpired;
                trialSupport.TrialPeriodExpired += InstrumentTrialPeriodExpired;
                trialSupport.PasswordRequired -= InstrumentPasswordRequired;
                trialSupport.PasswordRequired += InstrumentPasswordRequired;
            }
        }

        void InstrumentPasswordRequired(ITrialSupport instrument)
        {
            
            // The dialog runs as a queued panel work item so the instrument's event thread is not
            // blocked while the user types. The entered text, or an empty string if nothing is
            // entered, is then sent back to the instrument.
            PanelThreadHelper.QueueUserWorkItem(() =>
            {
                string password = "";
                MessageHelper.Edit(
                    "The trial period has ended. Enter the activation code. To obtain it, contact the RES service: 555-0100 service@vendor.example",
                    new IEditableItem[]
                    {
                        new EditableItem<string>("Password", () => password, s => password = s)
                    });
          instrument.SendPassword(password);
            });
        }

        void InstrumentTrialPeriodExpired(ITrialSupport instrument, TimeSpan span)
        {
           // Reports the remaining trial time as a day count taken from TotalDays, queued off the
           // event thread like the password prompt.
           PanelThreadHelper.QueueUserWorkItem(() =>
           {
               MessageHelper.ShowMessage("{0} days left until the end of the trial period",Ph.P(span.TotalDays));    
           });
        }

        void InstrumentStageChanged(IInstrument sender, StageChangedEventArgs e)
        {
            var oldValue = e.OldStage;
            var newValue = e.NewStage;
            int startChannel = e.StartChannel;
            // Acts only on a transition into Locked: Running→Locked passes, while Locked→Locked or
            // any move to another stage returns.
            if (newValue != InstrumentStage.Locked || oldValue == InstrumentStage.Locked)
                return;
            // While the scheduler is active the lock is not passed on to the passport permission.
            if (Aggregator.Scheduler.GetIsActive())
                return;
            if (!CommandLine.Raspberry && sender is IPassportPermition pp)
            {
                pp.Lock(startChannel);
            }
        }

        /// <summary>
        /// Any single instrument shutting down is reported as a shutdown of the whole engine.
        /// </summary>
        void InstrumentShutDown(IInstrument obj)
        {
            RaiseOnShutdown(this);
        }
        public event System.Action<AggregatorEngine> OnShutdown;

        /// <summary>
        /// Mirrors SubscribeInstrument so that Dispose leaves no handler from this engine on a
        /// disposed instrument.
        /// </summary>
        void UnSubscribeInstrument(IInstrument instrument)
        {
            instrument.ConnectedStateChanged -= InstrumentConnectionStateChanged;
            if (instrument is IInstrument2 instrument2)
            {
                instrument2.StageChanged -= InstrumentStageChanged;
            }
            instrument.AllParametersLoaded -= InstrumentAllParametersLoaded;
            instrument.OnShutDown -= InstrumentShutDown;
            instrument.OnConnectionFailed -= InstrumentConnectionFailed;
            if (instrument is IHPLCLeakControlDevice leakControlDevice)
            {
                leakControlDevice.OnLeakDetected -= OnLeakDetected;
            }

            if (instrument is IHPLCOverPressuarableDevice overPressurable)
            {
                overPressurable.OnOverPressure -= OnOverPressure;
            }

            if (instrument is ITrialSupport trialSupport)
            {
                trialSupport.TrialPeriodExpired -= InstrumentTrialPeriodExpired;
                trialSupport.PasswordRequired -= InstrumentPasswordRequired;
            }
        }

        /// <summary>
        /// A leak on any device halts every instrument that supports sleep mode, not just the
        /// reporting one, before the warning is shown.
        /// </summary>
        void OnLeakDetected(IHPLCLeakControlDevice obj)
        {
            _instruments.Values.OfType<IHPLCSleepModeSupport>().ProcessAll(i =>
            {
                i.Halt();
            });
            MessageHelper.ShowMessage("Leak detected!",Ph.P());
        }

        /// <summary>
        /// Handled like a leak: all sleep-mode-capable instruments are halted, then the user is
        /// told.
        /// </summary>
        void OnOverPressure(IHPLCOverPressuarableDevice obj)
        {
            _instruments.Values.OfType<IHPLCSleepModeSupport>().ProcessAll(i =>
            {
                i.Halt();
            });
            MessageHelper.ShowMessage("Overpressure!",Ph.P());
        }

        /// <summary>
        /// Looks up the InstrumentInfo for the failing instrument so the popup can show its
        /// connection, name, serial and version; 0xffff0000 is passed as the popup colour argument.
        /// </summary>
        void InstrumentConnectionFailed(IInstrument instrument)
        {
            var keyValuePair = _instruments.FirstOrDefault(i => i.Value == instrument);
            if (instrument == null)
                return;

            MessageHelper.PopupMessage(
                "<h3>Failed to connect</h3><div>Connection: <strong>{0}</strong></div><div>Name: <strong>{1}</strong></div><div>Serial: <strong>{3}</strong></div><div>Version: <strong>{2}</strong></div>",
                Ph.P(keyValuePair.Key.ConnectionParameters.ToString(),
                    keyValuePair.Key.Name,
                    keyValuePair.Key.Version,
                    keyValuePair.Key.SerialNumber)
                , 0xffff0000);
        }

        /// <summary>
        /// Every channel's start, stop and sequence events are forwarded through this engine's own
        /// events, so consumers subscribe once here rather than per channel.
        /// </summary>
        private void SubscribeStartChannel(StartChannel startChannel)
        {
            startChannel.Started += AnalysisStarted;
            startChannel.Stopped += AnalysisStopped;
            startChannel.SequenceStarted +=OnSequenceStarted;
            startChannel.SequenceStopped += OnSequenceStopped;
        }

        void OnSequenceStopped(StartChannel obj)
        {
            SequenceStopped?.Invoke(obj);
        }

        void OnSequenceStarted(StartChannel obj)
        {
            SequenceStarted?.Invoke(obj);
        }

        void UnsubscribeStartChannel(StartChannel startChannel)
        {
            startChannel.Started -= AnalysisStarted;
            startChannel.Stopped -= AnalysisStopped;
            startChannel.SequenceStarted -= OnSequenceStarted;
            startChannel.SequenceStopped -= OnSequenceStopped;
        }

        void AnalysisStarted(StartChannel startChannel)
        {
            RaiseStarted(startChannel);
        }

        void AnalysisStopped(StartChannel startChannel)
        {
            RaiseStopped(startChannel);
        }

        /// <summary>
        /// Copies the serial number and version reported by the instrument into its InstrumentInfo;
        /// instruments not found in the dictionary are ignored.
        /// </summary>
        void InstrumentAllParametersLoaded(IInstrument instrument)
        {
            var keyValuePair = _instruments.FirstOrDefault(i => i.Value == instrument);
            if (keyValuePair.Key == null)
                return;
            keyValuePair.Key.SerialNumber = instrument.SerialNumber;
            keyValuePair.Key.Version = instrument.Version;

            // Autostart fires only when every active instrument has finished loading parameters;
            // inactive instruments are ignored by this check.
            if (Instruments.All(i => !i.Key.IsActive || i.Value.IsAllParamsLoaded) &&
                Profile.AutoRunScheduler)
            {
                // Polls for an auth token once a second in the background. If the token is present
                // on the first check, i stays 0 and the scheduler starts at once; if it never
                // appears, i ends above 20 and the scheduler is not started.
                PanelThreadHelper.QueueUserWorkItem(() =>
                {
                    int i = 0;
                    while (AuthClientWrappers.Instance[ChromatogramUploader.AuthUrl].ShortToken == null &&
                           i++ < 20)
                    {
                        Thread.Sleep(1000);
                    }
                    if (i < 20)
                    Aggregator.Scheduler.Start();
                });
            }
        }

        /// <summary>
        /// Opens or closes the sender's diagnostic log, then recomputes the connection flags from
        /// all instruments rather than just the sender.
        /// </summary>
        void InstrumentConnectionStateChanged(object sender, EventArgs e)
        {
            var instrument = sender as IInstrument;
            if (instrument != null)
            {
                if (instrument.IsConnected)
                    OpenDiagnosticLog(instrument);
                else
                    CloseDiagnosticLog(instrument);
            }

            // The engine counts as connected while any instrument is connected, so it reports
            // disconnection only once the last instrument drops.
            IsConnected = _instruments.Any(i => i.Value.IsConnected);
            // The global flag ignores instruments whose PluginId contains "Host", so a host-only
            // connection does not mark the panel as connected.
            GlobalFlagsManager.Instance.IsConnected = _instruments
                .Where(i => !i.Key.PluginId.Contains("Host")).Any(i => i.Value.IsConnected);


            // Connected is raised on every state change while at least one instrument is up, not
            // only on the transition from disconnected.
            if (IsConnected)
            {
                RaiseConnected(this);
                if (sender == _masterInstrument)
                {
                    foreach (IParamExtensionPlugin pluggableParamSource in ParamExtensionPluginManager.Instance.Plugins)
                    {
                        // ToArray forces each plugin's lazily produced parameter sequence to be
                        // enumerated against the master instrument; the result itself is
                        // discarded.
                        pluggableParamSource.GetParams(_masterInstrument).ToArray();
                    }
                }
            }
            else
            {
                RaiseDisconnected(this);
            }
        }

        /// <summary>
        /// Does nothing unless diagnostic logging is enabled on the command line and the instrument
        /// belongs to this engine.
        /// </summary>
        void OpenDiagnosticLog(IInstrument instrument)
        {
            if (!CommandLine.DiagnosticLog)
                return;
            var keyValuePair = _instruments.FirstOrDefault(i => i.Value == instrument);
            if (keyValuePair.Key == null)
                return;

            _diagnosticLogs.TryGetValue(instrument, out var log);
            // A log still open from an earlier connection is closed first and its Aged handler
            // detached, so the replaced log can no longer trigger rotation.
            if (log != null && !log.IsClosed)
                CloseDiagnosticLog(instrument);
            if (log != null)
                log.Aged -= DiagnosticLogAged;
            // The new log is named from the profile, plugin id and connection parameters and kept
            // for the profile's DiagnosticStorageTime.
            log = new DiagnosticLog(instrument, Profile.Name, keyValuePair.Key.PluginId, Profile.DiagnosticStorageTime,
                keyValuePair.Key.PluginId + " " + keyValuePair.Key.ConnectionParameters, keyValuePair.Key.ConnectionParameters.ToString());
            log.Aged += DiagnosticLogAged;
            _diagnosticLogs[instrument] = log;
        }

        void CloseDiagnosticLog(IInstrument instrument)
        {
            if (!CommandLine.DiagnosticLog)
                return;

            _diagnosticLogs.TryGetValue(instrument, out var log);
            if (log == null)
                return;
            log.Aged -= DiagnosticLogAged;
            log.Close();
            // The InstrumentInfo comes from the aggregator's own instrument list and is null when
            // no entry matches; the closed log stays in _diagnosticLogs until replaced.
            OnDiagnosticLogClosed?.Invoke(log, Aggregator.Instruments.FirstOrDefault(i => i.Value == instrument).Key);
        }

        public event System.Action<DiagnosticLog, InstrumentInfo> OnDiagnosticLogClosed;
        /// <summary>
        /// Rotates an aged log: the owner is found by matching the log instance, its log is closed,
        /// and a new one is opened only if the instrument is still connected.
        /// </summary>
        void DiagnosticLogAged(DiagnosticLog log)
        {
            var instrument = _diagnosticLogs.FirstOrDefault(d => d.Value == log).Key;
            if (instrument == null)
                return;
            CloseDiagnosticLog(instrument);
            if (!instrument.IsConnected)
                return;
            OpenDiagnosticLog(instrument);
        }

        #region IsConnected 	

        bool _isConnected;

        public bool IsConnected
        {
            get => _isConnected;
            set => SetProperty(ref _isConnected, value);
        }

        #endregion

        /// <summary>
        /// Only instruments flagged IsActive are connected, each with the settings from its own
        /// InstrumentInfo.
        /// </summary>
        internal void Connect()
        {
            _instruments.Where(i => i.Key.IsActive).AllInstruments((info, instrument) =>
            {
                instrument.Connect(info.ConnectionSettings);
            }, false);
        }

        internal void Disconnect()
        {
            _instruments.Where(i => i.Key.IsActive).AllInstruments((info, instrument) =>
            {
                instrument.Disconnect();
            }, false);
        }

        public void RunConfig()
        {
            _instruments.AllInstruments((i, instrument) => instrument.RunConfig(), true);
        }

        /// <summary>
        /// Runs the method on every start channel without waiting for completion.
        /// </summary>
        internal void RunMethod()
        {
            StartChannels.ProcessAll(ch => { ch.RunMethod(); });
        }

        /// <summary>
        /// Any number below 1 runs all channels and returns null; otherwise the 1-based number is
        /// mapped to a 0-based index, so channel 2 runs StartChannels[1] and its CountdownEvent is
        /// returned.
        /// </summary>
        public CountdownEvent RunMethod(int startChannel)
        {
            if (startChannel < 1)
            {
                RunMethod();
                return null;
            }

            return StartChannels[startChannel - 1].RunMethod();
        }
        public Dictionary<InstrumentInfo, IInstrument> Instruments => _instruments;

        #region Члены IDisposable

        /// <summary>
        /// Order matters: channels are unsubscribed before being disposed, and instruments are
        /// unsubscribed before Dispose so that events raised during disposal do not reach this
        /// engine; the diagnostic writer is destroyed last.
        /// </summary>
        public void Dispose()
        {
            StartChannels.ProcessAll(UnsubscribeStartChannel);
            StartChannels.Dispose();
            _instruments.ProcessAll(i => { UnSubscribeInstrument(i.Value); });
            _instruments.ProcessAll(i => { i.Value.Dispose(); });
            _transponder?.Dispose();
            _instruments.Values.OfType<IHPLCDetecttorPurgeSupport>().ProcessAll(
                i => { i.IsPurgingChanged -= DetectorPurgingChanged; });
            _instruments.Values.OfType<IHPLCPurgeSupport>().ProcessAll(
                i => { i.IsPurgingChanged -= HplcPurgingChanged; });
            DestroyDiagnosticWriter();
        }

        /// <summary>
        /// Recomputes the aggregate from all purge-capable instruments instead of trusting the
        /// sender, so IsPurging stays true while any one of them still purges.
        /// </summary>
        void HplcPurgingChanged(IHPLCPurgeSupport obj)
        {
            HplcStatus.IsPurging = _instruments.Values.OfType<IHPLCPurgeSupport>().Any(d => d.IsPurging);
        }

        /// <summary>
        /// Same aggregation for detector purging: true while any detector reports IsPurging().
        /// </summary>
        void DetectorPurgingChanged(IHPLCDetecttorPurgeSupport obj)
        {
            HplcStatus.IsDetectorPurging = _instruments.Values.OfType<IHPLCDetecttorPurgeSupport>().Any(d => d.IsPurging());
        }
        #endregion

        #region События видимости 	

        public event System.Action<AggregatorEngine> Connected;

        protected virtual void RaiseConnected(AggregatorEngine obj)
        {
            Connected?.Invoke(obj);
        }

        public event System.Action<AggregatorEngine> Disconnected;

        protected virtual void RaiseDisconnected(AggregatorEngine obj)
        {
            Disconnected?.Invoke(obj);
        }

        public event System.Action<StartChannel> Started;

        protected virtual void RaiseStarted(StartChannel obj)
        {
            Started?.Invoke(obj);
        }

        public event System.Action<StartChannel> Stopped;

        protected virtual void RaiseStopped(StartChannel obj)
        {
            Stopped?.Invoke(obj);
        }

        public event System.Action<StartChannel> SequenceStarted;
        public event System.Action<StartChannel> SequenceStopped;
        #endregion

        /// <summary>
        /// The 1-based channel number is converted to an index, so Start(1) starts
        /// StartChannels[0]; a null channel is logged as a warning and skipped.
        /// </summary>
        public void Start(int startChannel)
        {
            StartChannel channel = StartChannels[startChannel - 1];
            if (channel == null)
                EventsLogger.Warning(this, new Exception($@"Нет канала старта {startChannel}. Команда старт нпе выполнена."));
            channel?.Start();
        }

        /// <summary>
        /// Same 1-based mapping as Start; a null channel is logged and the stop is skipped.
        /// </summary>
        public void Stop(int startChannel)
        {
            StartChannel channel = StartChannels[startChannel - 1];
            if (channel == null)
                EventsLogger.Warning(this,
                    new Exception($@"Нет канала старта {startChannel}. Команда стоп нпе выполнена."));
            channel?.Stop();
        }

        public void Cooling()
        {
            // Cooling is sent to instruments that implement IInstrument2, each treated as an
            // IGcInstrument.
            Instruments.Select(i => i.Value).OfType<IInstrument2>().ProcessAll(i => ((IGcInstrument) i).Cooling());
        }

        /// <summary>
        /// Finds the instrument whose InstrumentInfo.Id matches paramId.InstrumentId and indexes
        /// its Params by the string from ToId; if no instrument matches, the default pair's null
        /// Value makes the result null.
        /// </summary>
        public Param GetParam(ParamId paramId)
        {
            KeyValuePair<InstrumentInfo, IInstrument> keyValuePair =
                Instruments.FirstOrDefault(i => i.Key.Id == paramId.InstrumentId);
            return keyValuePair.Value?.Params[paramId.ToId()];
        }

        public void Ignition()
        {
            // Ignition reaches the same IInstrument2 instruments as Cooling.
            Instruments.Select(i => i.Value).OfType<IInstrument2>().ProcessAll(i => ((IGcInstrument) i).Ignition());
        }

        protected virtual void RaiseOnShutdown(AggregatorEngine obj)
        {
            OnShutdown?.Invoke(obj);
        }

        /// <summary>
        /// Serializes each channel's number and analysis time, in channel order, into an XML array.
        /// </summary>
        public string GetModeXml()
        {
            return StartChannels
                .Select(ch => new StartChannelSettings() {AnalysisTime = ch.AnalysisTime, Number = ch.Number})
                .ToArray().SerializeToStrig();
        }

        /// <summary>
        /// Settings are applied by position, not by their Number, and only AnalysisTime is
        /// restored. With three channels and a two-element array, channels one and two are updated
        /// and the third keeps its time; null or empty input changes nothing.
        /// </summary>
        public void SetModeXml(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return;
            StartChannelSettings[] settings = xml.DeserializeFromString<StartChannelSettings[]>();
            for (int i = 0; i < StartChannels.Count; i++)
            {
                if (settings.Length <= i)
                    return;
                StartChannel ch = StartChannels[i];
                StartChannelSettings s = settings[i];
                ch.AnalysisTime = s.AnalysisTime;
            }
        }

        /// <summary>
        /// Выключить ВЭЖХ
        /// </summary>
        public void StopHPLC()
        {
            // Halts every instrument that supports HPLC sleep mode, the same action taken on a
            // leak or overpressure.
            _instruments.Values.OfType<IHPLCSleepModeSupport>().ProcessAll(i => i.Halt());
        }

        /// <summary>
        /// Запуск свиршущего ВЭЖХ
        /// </summary>
        public void PurgeHPLC()
        {
            // Starts purging on each purge-capable instrument; HplcStatus.IsPurging follows
            // through their IsPurgingChanged events.
            _instruments.Values.OfType<IHPLCPurgeSupport>().ProcessAll(i => i.Purge());
        }

        public void StopPurgeHPLC()
        {
            _instruments.Values.OfType<IHPLCPurgeSupport>().ProcessAll(i => i.StopPurge());
        }

        /// <summary>
        /// Запуск свиршущего детектора ВЭЖХ
        /// </summary>
        public void PurgeDetectorHPLC()
        {
            // Detector purge state reaches HplcStatus.IsDetectorPurging through the
            // DetectorPurgingChanged handler.
            _instruments.Values.OfType<IHPLCDetecttorPurgeSupport>().ProcessAll(i => i.Purge());
        }

        public void StopPurgeDetectorHPLC()
        {
            _instruments.Values.OfType<IHPLCDetecttorPurgeSupport>().ProcessAll(i => i.StopPurge());
        }

        public void SleepHPLC()
        {
            // Puts every sleep-mode-capable instrument into sleep, as opposed to the halt used by
            // StopHPLC.
            _instruments.Values.OfType<IHPLCSleepModeSupport>().ProcessAll(i => i.Sleep());
        }

        public void StartHplcDiagnostics()
        {
            // Asks every instrument that supports HPLC diagnostics to run its diagnostic routine.
            _instruments.Values.OfType<IHPLCDiagnosticSupport>().ProcessAll(i => i.Diagnostic());
        }
    }
}
