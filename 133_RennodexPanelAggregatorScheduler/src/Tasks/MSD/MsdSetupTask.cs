/*
 * A scheduler task that runs either diagnostics or a tune queue on the first MSD instrument found
 * in the parent SchedulerManager's aggregator. The single sync point runs Setup, which blocks
 * until the instrument reports that the queue is complete, then logs which items failed and may
 * stop the scheduler. _processing is set when the engine starts and cleared when Setup ends, and
 * GetNextCycleStep reports it. Stopping the engine cancels the MSD queue. Recipients are stored
 * per communication channel in a dictionary that is persisted through InternalSettings.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Aggregator.Scheduler.Engines;
using Rennodex.Panel.Aggregator.Scheduler.Helpers;
using Rennodex.Panel.Aggregator.Scheduler.Model;
using Rennodex.Panel.Aggregator.Scheduler.Proxy;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Common.Services;
namespace Rennodex.Panel.Aggregator.Scheduler.Tasks.MSD
{
    public class MsdSetupTask : SchedulerTask
    {
        public const string ID = "MsdSetupTask";

        /// <summary>
        /// Filled with exactly one sync point in the constructor.
        /// </summary>
        private readonly ObservableCollection<SchedulerSyncPoint> _internalSyncPoints =
            new ObservableCollection<SchedulerSyncPoint>();

        public override string Id => ID;
        public override string Name => Properties.Resources.MsdSetupTask_Name;

        public string SetupActionPropertyName = "SetupAction";
        public string TroubleActionPropertyName = "TroubleAction";
        public string NotificationTypePropertyName = "NotificationType";
        public string CommChannelIdPropertyName = "CommChannelId";
        public string InternalSettingsPropertyName = "InternalSettings";
        public string RecepientsPropertyName = "Recepients";
        public string AutoTuneNamePropertyName = "AutoTuneName";

        protected override ObservableCollection<SchedulerSyncPoint> InternalSyncPoints => _internalSyncPoints;
        /// <summary>
        /// True from engine start until the next Setup run finishes, whether it returns or throws.
        /// </summary>
        public override bool GetNextCycleStep() => _processing;

        public override void PrepareToNextAnalysis(SchedulerEvent @event)
        {
        }

        /// <summary>
        /// The constructor has already subscribed, so removing first leaves one handler per event.
        /// Removing a handler that was never added does nothing.
        /// </summary>
        public override void Initialize()
        {
            UnsubscribeEngine();
            SubscribeEngine();
        }

        public override SchedulerTask CreateInstance()
        {
            return new MsdSetupTask();
        }

        public override void Dispose()
        {
            UnsubscribeEngine();
        }

        public MsdSetupTask()
        {
            // The Work delegate makes the scheduler call Setup when it reaches this sync point.
            _internalSyncPoints.Add(new SchedulerSyncPoint()
            {
                Id = "{5a81026a-fa91-489b-a674-6a6d3b93f798}",

                Name = Properties.Resources.MsdSetupTask,
                Work = new Func<bool?>(Setup),
                Icon = null
            });
            SubscribeEngine();
        }

        private void SubscribeEngine()
        {
            Engine.OnStart += EngineStarted;
            Engine.OnStop += EngineStopped;
        }

        private void UnsubscribeEngine()
        {
            Engine.OnStart -= EngineStarted;
            Engine.OnStop -= EngineStopped;
        }

        /// <summary>
        /// Exceptions are logged and swallowed, so a failing cancel does not disturb the engine's
        /// stop.
        /// </summary>
        private void EngineStopped(SchedulerTaskEngine obj)
        {
            try
            {
                if (Msd == null) return;
                Msd.CancelQueue();
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, "{F00D0323-4B5C-464E-A8DF-B78EC1D356F8}");
            }
        }

        private void EngineStarted(SchedulerTaskEngine obj)
        {
            _processing = true;
        }

        private bool _processing;
        private string _reportFileName;

        /// <summary>
        /// Returns false when no MSD instrument is found and true after a completed run. Other
        /// exceptions propagate, but the finally block still clears _processing.
        /// </summary>
        private bool? Setup()
        {
            _reportFileName = null;
            try
            {
                if (Msd == null) return false;
                // Countdown popup: it shows 5, 4, 3, 2, 1, one second apart, before the action
                // starts.
                for (int i = 5; i > 0; i--)
                {
                    MessageHelper.PopupMessage(i.ToString(), Ph.P(), 0xFF33FF33);
                    Thread.Sleep(1000);
                }

                MessageHelper.PopupMessage("", Ph.P(), 0xFFFF0000);
                // Removing before adding keeps exactly one OnProgress subscription across repeated
                // runs.
                Msd.QueueProgress -= OnProgress;
                Msd.QueueProgress += OnProgress;
                // Msd is looked up again through the parent on every access, so this checks the
                // instrument list a second time.
                if (Msd == null) return true;
                // Clears results and the ManualResetEvent left over from the previous run. The
                // event stays set once signalled, so without Reset, WaitOne would return
                // immediately.
                _processedItems.Clear();
                _completed.Reset();
                switch (SetupAction)
                {
                    case MsdSetupAction.Diagnostics:
                        Msd.RunDiagnostics();
                        break;
                    case MsdSetupAction.Tune:
                        // Tune runs the queue named by AutoTuneName with an empty int array.
                        Msd.RunQueue(AutoTuneName, System.Array.Empty<int>());
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // There is no timeout, so this thread waits until OnProgress receives a
                // Queue-category event.
                _completed.WaitOne();
                // Items whose Result is false count as failed. For example, items A (true) and B
                // (false) give a failed list of [B], and the message uses SetupWrong with "B".
                var failed = _processedItems.Where(pi => !pi.Result).ToArray();
                // The text comes from the type converter registered for MsdSetupAction, not from a
                // plain ToString call.
                var checkName = TypeDescriptor.GetConverter(typeof(MsdSetupAction))
                    .ConvertToString(SetupAction);
                var message = failed.Length == 0
                    ? string.Format(Properties.Resources.MsdSetupTask_SetupOk, checkName, DateTime.Now)
                    : string.Format(Properties.Resources.MsdSetupTask_SetupWrong, checkName,
                        string.Join(", ", failed.Select(bi => bi.Name)), DateTime.Now);

                EventsLogger.Info(this, message);
                // The scheduler stops only when at least one item failed and TroubleAction is
                // StopSequence.
                if (failed.Length > 0 && TroubleAction == TroubleAction.StopSequence)
                {
                    EventsLogger.Info(this, "Останавливаем планировщик");
                    SchedulerElementHelper.GetParent<SchedulerManager>(this).Stop();
                }

                MessageHelper.CloseInteraction(null);
                return true;
            }
            finally
            {
                _processing = false;
            }
        }

        /// <summary>
        /// Takes the first instrument entry whose Value implements IMSDInstrument, resolved through
        /// the parent manager each time the property is read.
        /// </summary>
        private IMSDInstrument Msd => SchedulerElementHelper.GetParent<SchedulerManager>(this).Aggregator.Instruments
            .FirstOrDefault(i => i.Value is IMSDInstrument).Value as IMSDInstrument;

        /// <summary>
        /// Item events with a non-null Item are collected for the summary. A Queue event releases
        /// Setup's wait, None is ignored, and any other category throws.
        /// </summary>
        private void OnProgress(MsdQueueEvent msdQueueEvent)
        {
            switch (msdQueueEvent.Category)
            {
                case MsdQueueEventCategory.None:
                    return;
                case MsdQueueEventCategory.Item:
                    if (msdQueueEvent.Item == null) return;
                    _processedItems.Add(msdQueueEvent.Item);
                    return;
                case MsdQueueEventCategory.Queue:
                    _completed.Set();
                    return;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The proxy must be a SetupMsdTaskProxy, otherwise the as cast gives null and the next
        /// line throws NullReferenceException. CommChannelId is assigned before Recepients so that
        /// the recipients are stored under the new channel key.
        /// </summary>
        public override SchedulerTask FromProxy(SchedulerTaskProxy proxy)
        {
            base.FromProxy(proxy);
            var i = proxy as SetupMsdTaskProxy;
            AutoTuneName = i.AutoTuneName;
            CommChannelId = i.CommChannelId;
            Recepients = i.Recepients;
            SetupAction = i.SetupAction;
            TroubleAction = i.TroubleAction;
            return this;
        }

        public override SchedulerTaskProxy ToProxy()
        {
            // The direct cast throws InvalidCastException if the base returns a different proxy
            // type.
            var i = (SetupMsdTaskProxy) base.ToProxy();
            i.AutoTuneName = AutoTuneName;
            i.CommChannelId = CommChannelId;
            i.Recepients = Recepients;
            i.SetupAction = SetupAction;
            i.TroubleAction = TroubleAction;
            return i;
        }

        public override SchedulerTaskProxy GetTaskProxy()
        {
            return new SetupMsdTaskProxy();
        }

        public MsdSetupAction SetupAction
        {
            get => _setupAction;
            set => SetProperty(ref _setupAction, value, SetupActionPropertyName);
        }

        public TroubleAction TroubleAction
        {
            get => _troubleAction;
            set => SetProperty(ref _troubleAction, value, TroubleActionPropertyName);
        }

        public NotificationType NotificationType
        {
            get => _notificationType;
            set => SetProperty(ref _notificationType, value, NotificationTypePropertyName);
        }

        public string CommChannelId
        {
            get => _commChannelId;
            // Also raises Recepients, because that property reads the dictionary by the channel
            // id.
            set => SetProperty(ref _commChannelId, value, CommChannelIdPropertyName, RecepientsPropertyName);
        }

        /// <summary>
        /// Serializes the whole per-channel dictionary. A null or empty value leaves the current
        /// dictionary in place, and a null deserialization result becomes an empty dictionary.
        /// </summary>
        public string InternalSettings
        {
            get { return _internalStorage.SerializeToStrig<SerializableDictionary<string, string>>(); }
            set
            {
                if (!string.IsNullOrEmpty(value))
                    _internalStorage = value.DeserializeFromString<SerializableDictionary<string, string>>() ??
                                       new SerializableDictionary<string, string>();
            }
        }

        /// <summary>
        /// Persisted through InternalSettings rather than directly, so it is XmlIgnore.
        /// </summary>
        [XmlIgnore]
        public string Recepients
        {
            get => _internalStorage[CommChannelId];
            set
            {
                _internalStorage[CommChannelId] = value;
                RaisePropertyChanged(RecepientsPropertyName);
            }
        }

        public string AutoTuneName
        {
            get => _autoTuneName;
            set => SetProperty(ref _autoTuneName, value, AutoTuneNamePropertyName);
        }

        private MsdSetupAction _setupAction;
        private TroubleAction _troubleAction;
        private NotificationType _notificationType;
        private string _commChannelId;
        private SerializableDictionary<string, string> _internalStorage = new SerializableDictionary<string, string>();
        private string _autoTuneName;

        private readonly ManualResetEvent _completed = new ManualResetEvent(false);
        /// <summary>
        /// Filled by OnProgress during a run and read by Setup after the completion signal.
        /// </summary>
        private readonly System.Collections.Generic.List<MsdQueueEventItem> _processedItems = new System.Collections.Generic.List<MsdQueueEventItem>();
    }
}
