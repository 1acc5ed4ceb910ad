/*
 * Owns the single shared GlobalError diagnostics object and its AnalyticGlobalError companion, and
 * persists their settings in the aggregator profile's storage. Run builds the instance once. The
 * constructor copies three storage entries into an InstrumentSettings, then builds GlobalError
 * over them using the active aggregator's first instrument and a live scheduler view. It then
 * builds the analytic part from its stored string and starts updating. Save writes the entries
 * back whenever GlobalError reports changed settings or StoreManager asks for a store.
 */
using System;
using System.Linq;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Aggregator.Scheduler.Model;
using Rennodex.Panel.Analysing;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Diagnostics;
using Rennodex.Panel.Instrument.Aggregator;
using IScheduler = Rennodex.Panel.Analysing.IScheduler;

namespace Rennodex.Panel3.Helpers
{
    public class GlobalErrorManager
    {
        private const string ParamsKey = "GlobalError";
        private const string ChannelKey = "GlobalErrorChannel";
        private const string AnalyticParamsKey = "AnalyticGlobalError";

        private readonly AggregatorProfile _profile;
        private readonly InstrumentSettings _settings = new InstrumentSettings();

        private GlobalErrorManager(AggregatorProfile profile)
        {
            _profile = profile;

            InstrumentConnectionParam.FindInstrument = InstrumentParamsHelper.GetInstrument;

            // Load must come first, because GlobalError and AnalyticGlobalError are both built
            // from the values it puts into _settings.
            Load();

            GlobalError = new Panel.Diagnostics.GlobalError(_settings, GetInstrument(), GetScheduler, null);
            GlobalError.SettingsChanged += Save;

            // The lambda reads GlobalError.Channel on every call, so the analytic part follows the
            // current channel rather than the one at construction time.
            AnalyticGlobalError = new AnalyticGlobalError(_settings[AnalyticParamsKey], () => GlobalError.Channel);
            AnalyticGlobalError.Update();

            StoreManager.NeedStoreSettings += o => Save();
            GlobalError.StartUpdate();
        }

        /// <summary>
        /// Создаёт менеджер или возвращает уже созданный.
        /// </summary>
        public static GlobalErrorManager Run(AggregatorProfile profile)
        {
            if (Instance != null)
                return Instance;

            try
            {
                // If construction throws, the error is logged and Instance stays null. The next
                // Run then tries again, and callers must handle a null result.
                Instance = new GlobalErrorManager(profile);
            }
            catch (Exception e)
            {
                EventsLogger.Error(nameof(GlobalErrorManager), e, "{0E5F6D1B-7C52-4A55-93A4-6F2E0D4B1A77}");
            }

            return Instance;
        }

        public static GlobalErrorManager Instance { get; private set; }

        public Panel.Diagnostics.GlobalError GlobalError { get; private set; }
        public AnalyticGlobalError AnalyticGlobalError { get; private set; }

        private static IInstrument GetInstrument()
        {
            return AggregatorManager.Instance.ActiveAggregator?.Engine?.Instruments?
                .Select(i => i.Value).FirstOrDefault();
        }

        private static IScheduler GetScheduler()
        {
            return SchedulerState.Instance;
        }

        /// <summary>
        /// Состояние рабочего цикла. Читает актуальный шедулер активного аггрегатора.
        /// </summary>
        private sealed class SchedulerState : IScheduler
        {
            public static readonly SchedulerState Instance = new SchedulerState();

            /// <summary>
            /// False when no aggregator is active or when its scheduler is not a SchedulerManager.
            /// </summary>
            public bool IsBusy =>
                (AggregatorManager.Instance.ActiveAggregator?.Scheduler as SchedulerManager)?.IsBusy ?? false;
        }

        private void Load()
        {
            if (_profile == null)
                return;

            _settings[ParamsKey] = _profile.Storage[ParamsKey];
            _settings[ChannelKey] = _profile.Storage[ChannelKey];
            _settings[AnalyticParamsKey] = _profile.Storage[AnalyticParamsKey];
        }

        public void Save()
        {
            if (_profile == null)
                return;

            _profile.Storage[ParamsKey] = _settings[ParamsKey];
            _profile.Storage[ChannelKey] = _settings[ChannelKey];

            // AnalyticGlobalError is still null if GlobalError raises SettingsChanged before the
            // constructor assigns it. In that case the null check leaves the stored analytic entry
            // untouched.
            string settingsStr = AnalyticGlobalError?.Store();
            if (settingsStr != null)
                _profile.Storage[AnalyticParamsKey] = _settings[AnalyticParamsKey] = settingsStr;
        }
    }
}
