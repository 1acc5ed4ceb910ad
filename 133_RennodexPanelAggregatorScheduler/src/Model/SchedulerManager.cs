    /*
     * Wraps one scheduler plan for an aggregator profile. The plan is read from the profile's
     * peripheral storage at construction, written back when the store manager asks, and can be
     * saved or loaded as named entries or streams. Peripheral devices come from passive,
     * instrument and direct managers that share one device factory. Start-channel events are
     * forwarded to connected devices, and device messages go into the current log writer. When the
     * plan's setting allows, a busy scheduler is stopped when an instrument drops and started
     * again once every lost instrument is back. Dispose detaches the handlers the constructor
     * attached.
     */
    using System;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Linq;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Xml.Serialization;
    using Rennodex.Panel.Aggregator.Scheduler.Communication;
    using Rennodex.Panel.Aggregator.Scheduler.Log;
    using Rennodex.Panel.Common;
    using Rennodex.Panel.Common.Helpers;
    using Rennodex.Panel.Peripheral.Common;
    using Rennodex.Panel.Common.Primitives.Helpers;
    using Rennodex.Panel.Instrument.Aggregator;
    using Rennodex.Panel.Aggregator.Scheduler.Helpers;
    using Rennodex.Panel.Instrument.Aggregator.Helpers;
    using Rennodex.Panel.Instrument.Aggregator.Licenses;
    using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;
    using Rennodex.Converter.Logger;
    using Rennodex.Panel.Aggregator.Scheduler.Tasks.Analysis;

    namespace Rennodex.Panel.Aggregator.Scheduler.Model
    {
        /// <summary>
        /// InitScheduler makes this object the Parent of every scheduler it loads, so tasks reach
        /// the aggregator and devices through it.
        /// </summary>
        public class SchedulerManager : SchedulerElement, IDisposable, IScheduler, IPeripheralSchedulerControl
        {
            private readonly AggregatorEngine _aggregator;
            private readonly string _profileFileName;
            private readonly string _profileName;
            /// <summary>
            /// Holds the current plan under SchedulerKey and the loaded plan name under
            /// LoadedPlanKey.
            /// </summary>
            private readonly IPeripheralStorage _storage;
            /// <summary>
            /// Not readonly because LoadByName and Load replace the whole scheduler.
            /// </summary>
            private Scheduler _scheduler;
            private readonly InstrumentPeripheralManager _instrumentPeripheralManager;
            private readonly DirectPeripheralManager _directPeripheralManager;
            private readonly PassivePeripheralManager _passivePeripheralManager;
            private readonly SchedulerAnalysisPreparer _analysisPreparer;
            private readonly PeripheralDeviceFactory _deviceFactory;
            /// <summary>
            /// Stays null until CreateNewLog runs; until then the device message handlers drop
            /// messages.
            /// </summary>
            private SchedulerLogWriter _log;

            public SchedulerManager(
                    AggregatorEngine aggregator,
                    ObservableCollection<InstrumentInfo> connections,
                    string profileFileName,
                    string profileName,
                    IPeripheralStorage storage)
            {
                // The factory is created first because all three device managers below take it as
                // an argument.
                _deviceFactory = new PeripheralDeviceFactory(storage, this);
                _deviceFactory.DevicesCollectionChanged += FactoryDevicesCollectionChanged;
                _aggregator = aggregator;
                _profileFileName = profileFileName;
                _profileName = profileName;
                _storage = storage;
                // InitScheduler sets the parent and initializes every task before the scheduler is
                // used.
                _scheduler = InitScheduler(SchedulerSerializer.Deserialize<Scheduler>(storage[SchedulerKey]));
                // Guarantees that a freshly loaded plan has at least one event to show and edit.
                if (_scheduler.Events.Count == 0)
                {
                    _scheduler.Events.Add(new SchedulerEvent());
                }
                _loadedPlan = storage[LoadedPlanKey];
                _instrumentPeripheralManager = new InstrumentPeripheralManager(aggregator, _deviceFactory);
                _instrumentPeripheralManager.DevicesCollectionChanged += DevicesCollectionChanged;
                _directPeripheralManager = new DirectPeripheralManager(connections, aggregator, _deviceFactory);
                _directPeripheralManager.DevicesCollectionChanged += DevicesCollectionChanged;
                _passivePeripheralManager = new PassivePeripheralManager(aggregator, _deviceFactory);
                _analysisPreparer = new SchedulerAnalysisPreparer(this, aggregator);
                // Hooks every start channel so that connected devices learn of channel starts and
                // stops.
                aggregator.StartChannels.ProcessAll(sch => sch.Started += InstrumentStarted);
                aggregator.StartChannels.ProcessAll(sch => sch.Stopped += InstrumentStopped);
                // Baseline snapshot; AggregatorConnectionChanged compares each later state against
                // it to find which instruments dropped.
                _connectedInstruments = new HashSet<IInstrument>(GetChromatographs().Where(i => i.IsConnected));
                aggregator.Connected += AggregatorConnectionChanged;
                aggregator.Disconnected += AggregatorConnectionChanged;
                // StoreSettings runs whenever the store manager asks for settings to be persisted.
                StoreManager.NeedStoreSettings += StoreSettings;
            }

            /// <summary>
            /// Replaced with a new set on every connection change and read only under
            /// _connectionSync.
            /// </summary>
            private HashSet<IInstrument> _connectedInstruments;
            /// <summary>
            /// Instruments that dropped while a restart is pending; the restart waits until this
            /// set is empty.
            /// </summary>
            private readonly HashSet<IInstrument> _lostInstruments = new HashSet<IInstrument>();
            private readonly object _connectionSync = new object();
            /// <summary>
            /// True from the moment a lost connection stops the scheduler until every lost
            /// instrument is back.
            /// </summary>
            private bool _restartOnConnectionRestored;
            /// <summary>
            /// How long the restart work item waits for the stopped scheduler to stop being busy.
            /// </summary>
            private const int RestartWaitStopMinutes = 5;

            /// <summary>
            /// ToArray takes a snapshot before filtering. Entries whose plugin id contains "Host"
            /// are excluded; entries with a null plugin id are kept.
            /// </summary>
            private IInstrument[] GetChromatographs()
            {
                return _aggregator.Instruments.ToArray()
                                  .Where(i => i.Key.PluginId == null || !i.Key.PluginId.Contains("Host"))
                                  .Select(i => i.Value).ToArray();
            }

            /// <summary>
            /// Example: the baseline is {A, B}, the setting is on and the scheduler is busy. B
            /// drops, so disconnected is [B]: the flag is set, lost becomes {B} and Stop runs.
            /// Later B reconnects: B leaves the lost set, the set is empty, the flag clears and the
            /// restart is queued. While the flag is set, further changes only update the lost set.
            /// </summary>
            private void AggregatorConnectionChanged(AggregatorEngine engine)
            {
                try
                {
                    lock (_connectionSync)
                    {
                        var instruments = GetChromatographs();
                        var connected = new HashSet<IInstrument>(instruments.Where(i => i.IsConnected));
                        // Must be computed against the previous snapshot, before
                        // _connectedInstruments is replaced on the next line.
                        var disconnected = _connectedInstruments.Where(i => !connected.Contains(i)).ToArray();
                        _connectedInstruments = connected;

                        if (_restartOnConnectionRestored)
                        {
                            _lostInstruments.UnionWith(disconnected);
                            // Drops instruments that are connected again, and also instruments
                            // that are no longer in the aggregator at all. A removed instrument
                            // therefore cannot block the restart forever.
                            _lostInstruments.RemoveWhere(i => connected.Contains(i) || !instruments.Contains(i));
                            if (_lostInstruments.Count > 0)
                            {
                                return;
                            }
                            _restartOnConnectionRestored = false;
                            RestartAfterConnectionRestored();
                            return;
                        }

                        // Stops only when something actually dropped, the plan allows restarts and
                        // the scheduler is running; otherwise the new snapshot is all that
                        // changes.
                        if (disconnected.Length == 0 || !_scheduler.Settings.RestartSchedulerOnConnectionLost || !IsBusy)
                        {
                            return;
                        }
                        _restartOnConnectionRestored = true;
                        _lostInstruments.Clear();
                        _lostInstruments.UnionWith(disconnected);
                        EventsLogger.Info(this, "Потеря связи с прибором: останавливаем планировщик, перезапустим после восстановления связи");
                        Stop();
                    }
                }
                catch (Exception e)
                {
                    EventsLogger.Error(this, e, "{6B0E3C55-0F7A-4E7B-9C3D-2A51D8E4F1A7}");
                }
            }

            /// <summary>
            /// Runs on a work item so that the connection handler and its lock are not held while
            /// the stop finishes. It waits until IsBusy is false or five minutes pass. If the wait
            /// times out, no restart happens; the flag is already cleared, so a later drop starts a
            /// new cycle.
            /// </summary>
            private void RestartAfterConnectionRestored()
            {
                PanelThreadHelper.QueueUserWorkItem(() =>
                {
                    var deadline = DateTime.Now.AddMinutes(RestartWaitStopMinutes);
                    var stopped = WaitHelper.Wait(() => !IsBusy, 1000, () => DateTime.Now > deadline);
                    if (!stopped)
                    {
                        EventsLogger.Warning(this, "Связь восстановлена, но планировщик не остановился: перезапуск отменён");
                        return;
                    }
                    EventsLogger.Info(this, "Связь с приборами восстановлена: перезапускаем планировщик");
                    Start();
                });
            }

            /// <summary>
            /// Storage keys for the current plan and its name inside the profile's peripheral
            /// storage.
            /// </summary>
            private const string SchedulerKey = "SchedulerSettings";
            private const string LoadedPlanKey = "SchedulerLoadedPlan";
            /// <summary>
            /// Prefix for named plans in ProfileStorage; GetStoredSChedulerNames strips it back
            /// off.
            /// </summary>
            public const string SchedulerStoreKeyPrefix = "Scheduler_";
            /// <summary>
            /// The argument is ignored. The current scheduler is serialized and stored together
            /// with the name of the plan it was loaded from.
            /// </summary>
            private void StoreSettings(object obj)
            {
                _storage[SchedulerKey] = SchedulerSerializer.Serialize(Scheduler);
                _storage[LoadedPlanKey] = LoadedPlan;

            }



            [Browsable(false)]
            public AggregatorEngine Aggregator { get { return _aggregator; } }

            /// <summary>
            /// Every connected device is told of the stop with the channel number. Sample info is
            /// cleared only when the scheduler is idle. Channel numbers are 1-based, so channel 1
            /// clears slot 0.
            /// </summary>
            private void InstrumentStopped(StartChannel startChannel)
            {
                // ConnectedDevices is a lazy concatenation, so it is copied to an array before
                // devices are called.
                ConnectedDevices.ToArray().ProcessAll(d => d.Key.InformEvent(GCEvents.ChannelStop, startChannel.Number));
                if (IsBusy)
                {
                    return;
                }
                SampleInfoCache.SetSampleInfo(startChannel.Number - 1, null);
            }

            private void InstrumentStarted(StartChannel startChannel)
            {
                ConnectedDevices.ToArray().ProcessAll(d => d.Key.InformEvent(GCEvents.ChannelStart, startChannel.Number));
            }

            private void FactoryDevicesCollectionChanged()
            {
                // Raised when the factory's bundle list changes, so bindings to Devices refresh.
                RaisePropertyChanged("Devices");
            }

            private void DevicesCollectionChanged(IPeripheralDeviceManager obj)
            {
                // Shared by the instrument and direct managers; either change refreshes
                // ConnectedDevices.
                RaisePropertyChanged("ConnectedDevices");
            }

            /// <summary>
            /// The writer is created on the panel thread. Then every currently connected device is
            /// subscribed to it. Devices that connect later are not subscribed here.
            /// </summary>
            public void CreateNewLog()
            {
                PanelThreadHelper.Invoke(() =>
                        _log = new SchedulerLogWriter(_profileName, _profileFileName, _profileName, "", "_instrument.SerialNumber")
                );
                RaisePropertyChanged("Log");
                ConnectedDevices.ToArray().ProcessAll(SubscribeDevice);
            }

            /// <summary>
            /// Devices with localizable messages are subscribed through OnMessageEx only. Removing
            /// the handler before adding it keeps one subscription when CreateNewLog is called
            /// again.
            /// </summary>
            private void SubscribeDevice(KeyValuePair<IPeripheralDevice, IPeripheralPlugin> device)
            {
                var messageSource = device.Key as ILocalizableMessageSupportPeripheralDevice;
                if (messageSource != null)
                {
                    messageSource.OnMessageEx -= OnDeviceMessageEx;
                    messageSource.OnMessageEx += OnDeviceMessageEx;
                    return;
                }
                device.Key.OnMessage -= OnDeviceMessage;
                device.Key.OnMessage += OnDeviceMessage;
            }

            private void OnDeviceMessageEx(IPeripheralDevice peripheralDevice, bool isError,
                    string message, string[] arg4)
            {
                if (_log == null)
                {
                    return;
                }
                _log.NewMessageEx(isError, peripheralDevice.Name, message, arg4);
            }


            private void OnDeviceMessage(IPeripheralDevice peripheralDevice, bool isError, string message)
            {
                if (_log == null)
                {
                    return;
                }
                _log.NewMessage(message, isError, peripheralDevice.Name);
            }

            public SchedulerLogWriter Log
            {
                get { return _log; }
            }


            /// <summary>
            /// Tasks are initialized one by one. A task that throws is logged through the error
            /// callback, and the remaining tasks are still processed.
            /// </summary>
            private Scheduler InitScheduler(Scheduler scheduler)
            {
                scheduler.Parent = this;
                scheduler.Events.SelectMany(e => e.Tasks).ProcessAll(t => t.Initialize(),
                        (_, exception) => EventsLogger.Error(this, exception, "{31acf4b1-a7ac-4b63-a07d-354e63e1d4a1}"));
                return scheduler;
            }

            internal PeripheralDeviceFactory DeviceFactory
            {
                get { return _deviceFactory; }
            }

            public DirectPeripheralManager DirectPeripheralManager
            {
                get { return _directPeripheralManager; }
            }

            /// <summary>
            /// Текущее состояние планировщика расписаний
            /// </summary>
            public Scheduler Scheduler
            {
                get { return _scheduler; }
            }

            /// <summary>
            /// Detaches every handler the constructor attached and disposes the three device
            /// managers.
            /// </summary>
            public void Dispose()
            {
                _instrumentPeripheralManager.Dispose();
                _instrumentPeripheralManager.DevicesCollectionChanged -= DevicesCollectionChanged;
                _directPeripheralManager.Dispose();
                _directPeripheralManager.DevicesCollectionChanged -= DevicesCollectionChanged;
                _passivePeripheralManager.Dispose();
                _aggregator.StartChannels.ProcessAll(sch => sch.Started -= InstrumentStarted);
                _aggregator.StartChannels.ProcessAll(sch => sch.Stopped -= InstrumentStopped);
                _aggregator.Connected -= AggregatorConnectionChanged;
                _aggregator.Disconnected -= AggregatorConnectionChanged;
                StoreManager.NeedStoreSettings -= StoreSettings;
            }

            internal SchedulerAnalysisPreparer AnalysisPreparer { get { return _analysisPreparer; } }

            internal SessionProcessor SessionProcessor
            {
                get { return _aggregator.SessionProcessor; }
            }

            public void Start()
            {
                Start(false);
            }

            /// <summary>
            /// The license check covers all instruments and blocks on its result. If it fails, the
            /// method returns without starting and without logging here.
            /// </summary>
            public void Start(bool force = false)
            {
                if (!LicenseChecker.CheckLicense(Aggregator.Instruments.Select(i => i.Value).ToArray()).Result)
                {
                    return;
                }
                EventsLogger.Info(this, force ? "Старт планировщика по внешней команде (force)" : "Старт планировщика по внешней команде");
                Scheduler.Engine.Start(true, force);
            }

            /// <summary>
            /// Acts only when the scheduler is both busy and paused; otherwise the call is only
            /// logged.
            /// </summary>
            public void Resume()
            {
                EventsLogger.Info(this, "Resume планировщика по внешней команде");
                if (Scheduler.IsBusy && Scheduler.IsPaused)
                {
                    Scheduler.Engine.Start(true, false);
                }
            }

            public void Stop()
            {
                EventsLogger.Info(this, "Стоп планировщика по внешней команде");
                Scheduler.Engine.Stop(false);
            }

            /// <summary>
            /// Reports false when no scheduler exists instead of throwing.
            /// </summary>
            public bool IsBusy
            {
                get { return _scheduler?.IsBusy ?? false; }
            }

            public void LogMessage(string message, bool isError, string messageOwner)
            {
                _log?.NewMessage(message, isError, messageOwner);
            }

            /// <summary>
            /// Works as a toggle: if already paused it resumes through Engine.Start, otherwise it
            /// pauses.
            /// </summary>
            public void Pause()
            {
                EventsLogger.Info(this, "Пауза планировщика по внешней команде");
                if (Scheduler.IsPaused)
                {
                    Scheduler.Engine.Start(true, false);
                }
                else
                {
                    Scheduler.Engine.Pause();
                }
            }

            /// <summary>
            /// 0 means idle, 1 running, 2 busy but paused.
            /// </summary>
            ushort IScheduler.GetStatus()
            {
                if (IsBusy)
                {
                    return (ushort)(Scheduler.IsPaused ? 2 : 1);
                }
                return 0;
            }

            public event Action<IAnalysisSampleInfo, int, string> ChromatogramRecordStarted;

            /// <summary>
            /// The handler is copied to a local so that a concurrent unsubscribe cannot null it
            /// between the check and the call.
            /// </summary>
            protected virtual void RaiseChromatogramRecordStarted(IAnalysisSampleInfo arg1, int arg2, string arg3)
            {
                var handler = ChromatogramRecordStarted;
                if (handler != null) handler(arg1, arg2, arg3);
            }

            /// <summary>
            /// Only the chromatogram id reaches the log; the package argument is not used.
            /// </summary>
            void IScheduler.SetCurrentChromatogram(int chromatogramId, IAnalysisPackage package)
            {
                _log?.NewChromatogram(chromatogramId, null);
            }

            /// <summary>
            /// Вызывается когда калькулятор обсчитал хроматограмму
            /// </summary>
            public void ChromatogramCalculated(string project, int chromatogramId)
            {
                // Only the first processing event is searched, and within it the first analysis
                // task whose sample infos match both project and id. When nothing matches, the
                // calibration engine is not informed.
                var processingEvent = Scheduler.Events.FirstOrDefault(e => e.Status == SchedulerEventStatus.Processing);
                if (processingEvent == null)
                {
                    return;
                }
                var task = processingEvent
                        .Tasks.OfType<AnalysisTask>().FirstOrDefault(t => t.SampleInfos.Any(si =>
                                        si.Project == project && si.ChromatogramId == chromatogramId));
                if (task == null)
                {
                    return;
                }
                Scheduler.Calibrations.Engine.InformNewChromatogram(chromatogramId, task
                        , task.SampleInfos.FirstOrDefault(si => si.Project == project && si.ChromatogramId == chromatogramId));
            }

            /// <summary>
            /// The plan is kept in the profile's storage, so its file is the profile file.
            /// </summary>
            string IScheduler.GetSchedulerFileName() => _profileFileName;

            bool IScheduler.GetIsActive()
            {
                return Scheduler.IsBusy;
            }

            /// <summary>
            /// Connect and disconnect affect direct devices only; passive and instrument devices
            /// are left alone.
            /// </summary>
            public void ConnectDevices()
            {
                DirectPeripheralManager.Connect();
            }

            public void DisconnectDevices()
            {
                DirectPeripheralManager.Disconnect();
            }

            /// <summary>
            /// Collects distinct project names in first-seen order across all events, whatever
            /// their status.
            /// </summary>
            public string[] GetActiveProjects()
            {
                var result = new List<string>();
                foreach (var e in Scheduler.Events)
                {
                    foreach (var t in e.Tasks.OfType<AnalysisTask>())
                    {
                        foreach (var si in t.SampleInfos)
                        {
                            if (!result.Contains(si.Project))
                            {
                                result.Add(si.Project);
                            }
                        }
                    }
                }
                return result.ToArray();
            }


            /// <summary>
            /// Connected devices only: direct devices count only while their channel is connected.
            /// </summary>
            public IPeripheralDevice[] GetPeripheralDevices()
            {
                return ConnectedDevices.Select(d => d.Key).ToArray();
            }

            /// <summary>
            /// Unlike GetPeripheralDevices, this includes direct devices whose channel is
            /// disconnected.
            /// </summary>
            public IPeripheralDevice[] GetAllPeripheralDevices()
            {
                return _passivePeripheralManager.Devices.Concat(
                                _instrumentPeripheralManager.Devices).Concat(_directPeripheralManager.Devices)
                                .Select(kvp => kvp.Key).ToArray();

            }

            /// <summary>
            /// Only the first sample info of each analysis task is compared with the method name
            /// and cleared; methods named in later sample infos are left as they are.
            /// </summary>
            public void DeleteInstrumentMethod(InstrumentMethod existing)
            {
                foreach (var task in _scheduler.Events.SelectMany(se => se.Tasks).OfType<AnalysisTask>().Where(t =>
                             t.SampleInfos[0].InstrumentMethod == existing.Name))
                {
                    task.SampleInfos[0].InstrumentMethod = null;
                }
            }

            /// <summary>
            /// Returns false when the scheduler is idle, has no current event, or has no processing
            /// analysis task on the given start channel.
            /// </summary>
            public bool RepeatCurrentTask(int startChannel)
            {
                if (Scheduler == null || !Scheduler.IsBusy)
                {
                    return false;
                }
                var currentEvent = Scheduler.CurrentEvent;
                if (currentEvent == null)
                {
                    return false;
                }
                var task = currentEvent.Tasks.OfType<AnalysisTask>()
                        .FirstOrDefault(t => t.Status == SchedulerTaskStatus.Processing && t.StartChannel == startChannel);
                if (task == null)
                {
                    return false;
                }
                // The cycle step is restarted after the delay set in the plan's RepeatDelayTime.
                task.Engine.RestartCyceStep(Scheduler.Settings.RepeatDelayTime);
                return true;
            }

            #region Save load plan
            /// <summary>
            /// Сохранение расписания в файл
            /// </summary>
            public bool Save(Stream stream)
            {
                // Serialization errors are logged and reported as false instead of being thrown.
                bool result = false;
                try
                {
                    SchedulerSerializer.Serialize(Scheduler, stream);
                    result = true;
                }
                catch (Exception ex)
                {
                    EventsLogger.Error(this, ex, "{95CE6F77-A665-4208-BE5B-6BB1D49C4847}");
                }
                return result;
            }

            /// <summary>
            /// Stores the plan under the prefixed name and makes it the loaded plan. Then it asks
            /// the store manager to persist the settings of the active aggregator's profile.
            /// </summary>
            public void SaveByName(string name)
            {
                ProfileStorage.Instance[SchedulerStoreKeyPrefix + name] = SchedulerSerializer.Serialize(Scheduler);
                LoadedPlan = name;
                StoreManager.StoreSettings(this, AggregatorManager.Instance.ActiveAggregator.Profile);
            }

            /// <summary>
            /// Refuses while the scheduler is busy. If the stored entry cannot be deserialized, the
            /// error is logged, false is returned, and the current scheduler and LoadedPlan stay as
            /// they were. Unlike the constructor, it does not add an event to an empty plan.
            /// </summary>
            public bool LoadByName(string name)
            {
                if (_scheduler?.IsBusy ?? false)
                {
                    return false;
                }
                try
                {
                    _scheduler = InitScheduler(SchedulerSerializer.Deserialize<Scheduler>(ProfileStorage.Instance[SchedulerStoreKeyPrefix + name]));
                    LoadedPlan = name;
                    RaisePropertyChanged("Scheduler");
                }
                catch (Exception ex)
                {
                    EventsLogger.Error(this, ex, "{b4fbbf12-473b-47d3-b9db-d4e733a96121}");
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Example: key "Scheduler_Night" yields "Night". Keys without the prefix are skipped.
            /// </summary>
            public string[] GetStoredSChedulerNames()
            {
                return ProfileStorage.Instance.Keys.Where(k => k.StartsWith(SchedulerStoreKeyPrefix))
                        .Select(k => k.Replace(SchedulerStoreKeyPrefix, "")).ToArray();
            }

            private string _loadedPlan;

            public const string LoadedPlanPropertyName = nameof(LoadedPlan);
            [XmlIgnore]
            public string LoadedPlan
            {
                get { return _loadedPlan; }
                // SetProperty raises the change under LoadedPlanPropertyName.
                private set { SetProperty(ref _loadedPlan, value, LoadedPlanPropertyName); }
            }

            /// <summary>
            /// Загрузка расписания из файла
            /// </summary>
            public bool Load(Stream stream)
            {
                // Unlike LoadByName, this stops a running engine first instead of refusing.
                // LoadedPlan is cleared because a stream plan has no stored name.
                _scheduler?.Engine.Stop(false);
                try
                {
                    _scheduler = InitScheduler(SchedulerSerializer
                            .Deserialize<Scheduler>(stream));
                    LoadedPlan = null;
                    RaisePropertyChanged("Scheduler");
                    return true;
                }
                catch (Exception ex)
                {
                    EventsLogger.Error(this, ex, "{b4fbbf12-473b-47d3-b9db-d4e733a96121}");
                }
                return false;
            }
            #endregion
            #region Levels

            [XmlIgnore]
            public object SchedulerSettings
            {
                // Exposes the current plan's settings; after LoadByName or Load it reflects the
                // new scheduler.
                get { return _scheduler.Settings; }
            }

            [XmlIgnore]
            [Browsable(false)]
            public IEnumerable<KeyValuePair<IPeripheralDevice, IPeripheralPlugin>> ConnectedDevices
            {
                // Built lazily on every read. Passive and instrument devices are always included,
                // but direct devices only while their communication channel is connected.
                get
                {
                    return
                            _passivePeripheralManager.Devices.Concat(_instrumentPeripheralManager.Devices)
                                    .Concat(_directPeripheralManager.Devices.Where(d =>
                                                    d.Key.Communication.Channel.IsConnected));
                }
            }

            [XmlIgnore]
            [Browsable(false)]
            public IEnumerable<DeviceBundle> Devices
            {
                // Device and plugin bundles known to the shared factory, whether connected or not.
                get { return _deviceFactory.DeveicePluginBundles; }
            }

            /// <summary>
            /// These constants match the names passed to RaisePropertyChanged for the two device
            /// lists.
            /// </summary>
            public const string ConnectedDevicesProperty = "ConnectedDevices";
            public const string DevicesProperty = "Devices";
            #endregion
        }
    }
