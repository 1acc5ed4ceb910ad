/*
 * Builds a set of instrument objects from a profile's active instrument entries, adds one fixed
 * params-host instrument, and passes them to an engine that connects and disconnects them together
 * with a scheduler. Each instrument's settings are serialized back into its InstrumentInfo
 * whenever the static StoreManager asks for it, and again on Dispose. The Connected and
 * Disconnected events hand their subscribers directly to the engine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel3.Maintenance;
using Rennodex.Panel.Instrument.Aggregator.Helpers;
using Rennodex.Panel.ParamsHostInstrument;
using Rennodex.Panel.Peripheral.Common;

namespace Rennodex.Panel.Instrument.Aggregator
{
    public class Aggregator : NotifyPropertyChanged, IDisposable, IAggregator
    {
        public static string SchedulerPropertyName = "Scheduler";
        private readonly AggregatorProfile _profile;
        private readonly AggregatorEngine _engine;
        private readonly Dictionary<InstrumentInfo, IInstrument> _instruments = new Dictionary<InstrumentInfo, IInstrument>();
        private IScheduler _scheduler;

        /// <summary>
        /// Instruments must be filled before the engine is built, because the engine receives this
        /// same dictionary. The maintenance manager only gets the instruments that implement
        /// IMaintenanceSupportInstrument.
        /// </summary>
        internal Aggregator(AggregatorProfile profile)
        {
            _profile = profile;

            FillInstruments(_profile, _instruments);
            _engine = new AggregatorEngine(profile, _instruments, this);
            MaintenanceManager = new MaintenanceManager(_instruments.Values.OfType<IMaintenanceSupportInstrument>());


            // This subscribes to a static event, so Dispose must unsubscribe or this object stays
            // reachable.
            StoreManager.NeedStoreSettings += NeedStoreSettings;
        }

        private void NeedStoreSettings(object obj)
        {
            StoreSettings();
        }


        public MaintenanceManager MaintenanceManager { get; }

        public AggregatorProfile Profile
        {
            get { return _profile; }
        }

        public AggregatorEngine Engine
        {
            get { return _engine; }
        }

        public IScheduler Scheduler
        {
            get { return _scheduler; }
            set { SetProperty(ref _scheduler, value, SchedulerPropertyName); }
        }

        internal Dictionary<InstrumentInfo, IInstrument> Instruments
        {
            get { return _instruments; }
        }

        private void FillInstruments(AggregatorProfile profile, IDictionary<InstrumentInfo, IInstrument> instruments)
        {
            // An entry is kept only if it is active and its PluginId matches no peripheral plugin,
            // so entries handled by peripheral plugins never become instruments here.
            var instrumentInfos = profile.Instruments.Where(i => i.IsActive && PeripheralPluginManager.Instance.Plugins.All(p => p.Id != i.PluginId)).ToList();
            foreach (var instrumentInfo in instrumentInfos)
            {
                var plugin = InstrumentPluginManager.Instance[instrumentInfo.PluginId];
                if (plugin == null)
                {
                    // A missing instrument plugin is logged and skipped instead of stopping the
                    // whole load.
                    EventsLogger.Info(this, $"Плагин {instrumentInfo.PluginId} не найден!");
			        continue;
                }

                var instrument = plugin.GetInstrument();
                // If the stored settings string deserializes to null, the instrument starts with a
                // new default InstrumentSettings.
                instrument.Initialize(Serializer.DeserializeFromString<InstrumentSettings>(instrumentInfo.InstrumentSettings) ?? new InstrumentSettings());
                instrument.Tag = instrumentInfo;
                // The indexer is used, so an equal key replaces the earlier instrument instead of
                // throwing.
                instruments[instrumentInfo] = instrument;
            }
            
            var paramsHostInfo = new InstrumentInfo
            {
                Name = "PeripheryHost",
                PluginId = "PeripheryHost",
                Id = "PERIPHERY_HOST_80BFE2FF2A3B403E993B36F667CCE2D2"
            };

            // The params host is always added, even when the profile has no active entries, and
            // its InstrumentInfo is created here rather than read from the profile.
            instruments[paramsHostInfo] = new Panel.ParamsHostInstrument.Instrument {Tag = paramsHostInfo };
        }

        private void StoreSettings()
        {
            foreach (var instrument in Instruments)
            {
                // This runs over every dictionary entry, including the params host.
                instrument.Key.InstrumentSettings = instrument.Value.Settings.SerializeToStrig();
            }
        }

        internal void Connect()
        {
            _engine.Connect();

            // The scheduler is used after the engine, so Scheduler must be set before Connect or
            // Disconnect is called.
            _scheduler.ConnectDevices();
        }

        internal void Disconnect()
        {
            _engine.Disconnect();

            _scheduler.DisconnectDevices();
        }

        public void SaveConfig()
        {
            // Only instruments that implement IInstrumentSaveConfigSupport are asked to save their
            // configuration.
            _engine.Instruments.Select(i => i.Value).OfType<IInstrumentSaveConfigSupport>().ProcessAll(i => i.SaveConfigToInstrument(), null);
        }

        public void Dispose()
        {
            // Settings are stored before the engine is disposed, so the last state of the
            // instruments is still captured.
            StoreSettings();
            StoreManager.NeedStoreSettings -= NeedStoreSettings;
            Engine.Dispose();
        }

        public event Action<AggregatorEngine> Connected
        {
            add { _engine.Connected += value; }
            remove { _engine.Connected -= value; }
        }

        public event Action<AggregatorEngine> Disconnected
        {
            add { _engine.Disconnected += value; }
            remove { _engine.Disconnected -= value; }
        }

        #region Implementation of IAggregator

        IAggregatorEngine IAggregator.AggregatorEngine
        {
            get { return Engine; }
        }

        #endregion
    }
}
