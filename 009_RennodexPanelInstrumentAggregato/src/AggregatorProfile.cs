/*
 * A serializable, change-notifying description of one aggregator profile: its identity, name,
 * instruments, sessions, channel count, startup flags, storage objects, user id, token and method
 * settings. Each setter goes through SetProperty, and several pass an explicit name kept in a
 * public static field or constant. Collection properties either create themselves lazily or swap
 * null for an empty collection, so readers get a collection rather than null. On any change to the
 * instruments collection the profile renumbers instruments within each PluginId from 1.
 * IsConnected is not stored; it asks the shared static IsConnectedGetter using the profile's Id.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Nc;
using Rennodex.Panel.Instrument.Aggregator.Nc.Helpers;
using Convert = System.Convert;

namespace Rennodex.Panel.Instrument.Aggregator
{
    [Serializable]
    public class AggregatorProfile : NotifyPropertyChanged
    {
        public static string AutoSaveDiagnosticsLogPropertyName = "AutoSaveDiagnosticsLog";

        /// <summary>
        /// Each new profile gets 32 hex digits with no hyphens ("N" format). A deserialized profile
        /// takes its Id through the setter. AggregatorProfiles builds file names from this Id and
        /// matches loaded files to profiles by it.
        /// </summary>
        private string _id = Guid.NewGuid().ToString("N");
        /// <summary>
        /// Идентификатор профиля
        /// </summary>
        public string Id
        {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }

        public const string LastUsingDatePropertyName = "LastUsingDate";
        /// <summary>
        /// The ignore attributes keep this out of the file; AggregatorProfiles.Load fills it from
        /// the file's last write time in UTC.
        /// </summary>
        DateTime _lastUsingDate;
        /// <summary>
        /// Время последнего использования файла. Только для мониторинга в интерфейсе.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public DateTime LastUsingDate
        {
            get { return _lastUsingDate; }
            set { SetProperty(ref _lastUsingDate, value, LastUsingDatePropertyName); }
        }

        string _name = "";
        /// <summary>
        /// Имя профиля
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        bool _isSelected;

        /// <summary>
        /// Выбран ли для отображения данных данный профиль
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }

        ObservableCollection<InstrumentInfo> _instruments;
        /// <summary>
        /// Список приборов в данном аггрегаторе
        /// </summary>
        public ObservableCollection<InstrumentInfo> Instruments
        {
            // The first read creates an empty collection. The constructor's read is what
            // subscribes that first collection.
            get { return _instruments ??= new(); }
            set
            {
                // The handler is moved from the old collection to the new one. Assigning null
                // leaves _instruments null, so the getter on the next line creates, and then
                // subscribes, a fresh empty collection.
                if (_instruments != null)
                {
                    _instruments.CollectionChanged -= InstrumentsCollectionChanged;
                }
                SetProperty(ref _instruments, value);
                Instruments.CollectionChanged += InstrumentsCollectionChanged;
            }
        }

        SerializableDictionary<string, string> _extraSettings;
        /// <summary>
        /// Дополнительные выбранные в отметки приборов.
        /// </summary>
        public SerializableDictionary<string, string> ExtraSettings
        {
            // Created empty on first read, so callers can add settings without a null check.
            get { return _extraSettings ??= new SerializableDictionary<string, string>(); }
            set { SetProperty(ref _extraSettings, value); }
        }

        ObservableCollection<AggregatorSession> _sessions = new ObservableCollection<AggregatorSession>();
        public ObservableCollection<AggregatorSession> Sessions
        {
            get { return _sessions; }
            set
            {
                // Null is swapped for an empty collection, so Sessions is never null after
                // assignment.
                if (value == null)
                {
                    value = new ObservableCollection<AggregatorSession>();
                }
                SetProperty(ref _sessions, value);
            }
        }

        int _startChannelsCount = 1;
        /// <summary>
        /// Количество каналов
        /// </summary>
        public int StartChannelsCount
        {
            get { return _startChannelsCount; }
            set
            {
                // Clamped to the range 1 to 4: 0 becomes 1, 7 becomes 4, and 3 stays 3.
                value = Math.Min(Math.Max(value, 1), 4);
                SetProperty(ref _startChannelsCount, value);
            }
        }

        bool _autoRun;

        /// <summary>
        /// Автоматически запускать данный профиль при запуске приложения
        /// </summary>
        public bool AutoRun
        {
            get { return _autoRun; }
            set { SetProperty(ref _autoRun, value); }
        }

        int _diagnosticStorageTime = 15;
        public int DiagnosticStorageTime
        {
            get { return _diagnosticStorageTime; }
            // Values below 15 are raised to 15, so 10 is stored as 15 and 30 as 30.
            set { SetProperty(ref _diagnosticStorageTime, Math.Max(value, 15)); }
        }

        string _method;
        public string Method
        {
            get { return _method; }
            set { SetProperty(ref _method, value); }
        }

        bool _autoLoadMethod;
        public bool AutoLoadMethod
        {
            get { return _autoLoadMethod; }
            set { SetProperty(ref _autoLoadMethod, value); }
        }

        bool _autoSaveDiagnosticsLog;
        /// <summary>
        /// Автоматически сохранять лог ошибок в файл
        /// </summary>
        public bool AutoSaveDiagnosticsLog
        {
            get { return _autoSaveDiagnosticsLog; }
            set { SetProperty(ref _autoSaveDiagnosticsLog, value, AutoSaveDiagnosticsLogPropertyName); }
        }

        /// <summary>
        /// AggregatorProfiles.Save calls RaiseSaving on this storage just before the profile is
        /// serialized.
        /// </summary>
        PeripheralStorage _storage = new PeripheralStorage();
        public static string StoragePropertyName = "Storage";
        public PeripheralStorage Storage
        {
            get { return _storage; }
            set { SetProperty(ref _storage, value, StoragePropertyName); }
        }

        PanelStorage _commonSettings = new PanelStorage();
        public PanelStorage CommonSettings
        {
            get { return _commonSettings; }
            set { SetProperty(ref _commonSettings, value); }
        }

        string _userId;
        public static string UserIdPropertyName = "UserId";
        public string UserId
        {
            get { return _userId; }
            set { SetProperty(ref _userId, value, UserIdPropertyName); }
        }

        bool _isRemote;
        public static string IsRemotePropertyName = "IsRemote";
        public bool IsRemote
        {
            get { return _isRemote; }
            set { SetProperty(ref _isRemote, value, IsRemotePropertyName); }
        }

        InstrumentMethods _instrumentMethods = new InstrumentMethods();
        public static string InstrumentMethodsPropertyName = "InstrumentMethods";
        public InstrumentMethods InstrumentMethods
        {
            get { return _instrumentMethods; }
            set { SetProperty(ref _instrumentMethods, value, InstrumentMethodsPropertyName); }
        }

        public const string AutoRunSchedulerPropertyName = "AutoRunScheduler";
        bool _autoRunScheduler;
        /// <summary>
        /// Автоматически запускать расписание данного профиля при запуске аггрегатора
        /// </summary>
        public bool AutoRunScheduler
        {
            get { return _autoRunScheduler; }
            set { SetProperty(ref _autoRunScheduler, value, AutoRunSchedulerPropertyName); }
        }

        string _token;
        public static string TokenPropertyName = "Token";
        public string Token
        {
            get { return _token; }
            set { SetProperty(ref _token, value, TokenPropertyName); }
        }

        public static string IsConnectedPropertyName = "IsConnected";
        [XmlIgnore]
        [JsonIgnore]
        public bool IsConnected => IsConnectedGetter?.Invoke(Id) ?? false;
        /// <summary>
        /// Static, so one getter is shared by all profiles; other code can assign a real lookup.
        /// </summary>
        public static Func<string, bool> IsConnectedGetter = s => false;

        public AggregatorProfile()
        {
            // Subscribes to the collection created here; a collection assigned later through
            // the setter is subscribed by the setter.
            Instruments.CollectionChanged += InstrumentsCollectionChanged;
        }

        /// <summary>
        /// Every change recomputes all indices from scratch rather than patching the changed items.
        /// Groups keep the collection's order, so plugins A, B, A get indices 1, 1, 2, and removing
        /// the first A turns the remaining A into 1.
        /// </summary>
        private void InstrumentsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var group in Instruments.GroupBy(i => i.PluginId))
            {
                int index = 1;

                foreach (var instrument in group)
                {
                    instrument.Index = index++;
                }
            }
        }
    }
}
