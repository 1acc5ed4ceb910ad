/*
 * Holds the scheduler's user-configurable options as change-notifying properties, each backed by a
 * private field and written through SetProperty so that listeners see updates. Most setters store
 * the value as given. RunModeInterval and DelayBeforeTaskStart clamp the value first, and
 * DefaultPluginId fills itself in lazily from the loaded peripheral plugins. Defaults come from
 * the field initializers: the run mode repeats every 60 with a floor of 1, a run is retried when
 * the instrument is not ready, and the instrument method is used. Every other flag starts false
 * and every other number at zero.
 */
using System;
using System.Linq;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Peripheral.Common;
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.Panel.Aggregator.Scheduler.Model
{
    public class SchedulerSettings : NotifyPropertyChanged
    {
        private string _defaultPluginId;

        public string DefaultPluginId
        {
            // When no id is stored (null or empty), picks the first plugin that implements
            // IPassivePeripheralPlugin, falling back to the first plugin of any kind; with no
            // plugins at all the getter returns the null or empty value already held.
            get
            {
                if (!string.IsNullOrEmpty(_defaultPluginId))
                    return _defaultPluginId;

                var plugin =
                    PeripheralPluginManager.Instance.Plugins
                        .OfType<IPassivePeripheralPlugin>().FirstOrDefault() ??
                    
                    PeripheralPluginManager.Instance.Plugins.FirstOrDefault();
                // The found id is written to the field directly rather than through the setter, so
                // reading the property raises no change notification; once cached, plugins loaded
                // later do not change it.
                if (plugin != null)
                    _defaultPluginId = plugin.Id;
                return _defaultPluginId;
            }
            set { SetProperty(ref _defaultPluginId, value); }
        }

        private ConnectionParameters _defaultDirectConnection;

        public ConnectionParameters DefaultDirectConnection
        {
            get { return _defaultDirectConnection; }
            set { SetProperty(ref _defaultDirectConnection, value); }
        }

        private int _defaultPeripheralNumber;

        public int DefaultPeripheralNumber
        {
            get { return _defaultPeripheralNumber; }
            set { SetProperty(ref _defaultPeripheralNumber, value); }
        }

        private bool _isSynchronizationEnabled;

        public bool IsSynchronizationEnabled
        {
            get { return _isSynchronizationEnabled; }
            set { SetProperty(ref _isSynchronizationEnabled, value); }
        }

        /// <summary>
        /// Defaults to true, unlike most flags here.
        /// </summary>
        private bool _runModeAgainIfInstrumentNotReady = true;

        public bool RunModeAgainIfInstrumentNotReady
        {
            get { return _runModeAgainIfInstrumentNotReady; }
            set { SetProperty(ref _runModeAgainIfInstrumentNotReady, value); }
        }

        private double _runModeInterval = 60;
        private const double RunModeIntervalMin = 1;

        public double RunModeInterval
        {
            get { return _runModeInterval; }
            // Values below the minimum are raised to it: setting 0.5 or -3 stores 1, while 90 is
            // stored unchanged.
            set { SetProperty(ref _runModeInterval, Math.Max(value, RunModeIntervalMin)); }
        }

        private bool _switchOffChromatograph;
        /// <summary>
        /// This string is what the setter hands to SetProperty as the property name, so changing
        /// this public field changes the name sent with the notification.
        /// </summary>
        public string SwitchOffChromatographPropertyName = "SwitchOffChromatograph";

        public bool SwitchOffChromatograph
        {
            get { return _switchOffChromatograph; }
            set { SetProperty(ref _switchOffChromatograph, value, SwitchOffChromatographPropertyName); }
        }

        private bool _switchOffComputer;
        public string SwitchOffComputerPropertyName = "SwitchOffComputer";

        public bool SwitchOffComputer
        {
            get { return _switchOffComputer; }
            set { SetProperty(ref _switchOffComputer, value, SwitchOffComputerPropertyName); }
        }

        private bool _timeEventPriority;
        public string TimeEventPriorityPropertyName = "TimeEventPriority";

        public bool TimeEventPriority
        {
            get { return _timeEventPriority; }
            set { SetProperty(ref _timeEventPriority, value, TimeEventPriorityPropertyName); }
        }


        public const string OrderedModePropertyName = "OrderedMode";
        private bool _orderedMode;

        public bool OrderedMode
        {
            get { return _orderedMode; }
            set { SetProperty(ref _orderedMode, value, OrderedModePropertyName); }
        }

        private double _repeatDelayTime;
        public string RepeatDelayTimePropertyName = "RepeatDelayTime";

        public double RepeatDelayTime
        {
            get { return _repeatDelayTime; }
            set { SetProperty(ref _repeatDelayTime, value, RepeatDelayTimePropertyName); }
        }

        private bool _useInstrumentMethod = true;
        public string UseInstrumentMethodPropertyName = "UseInstrumentMethod";

        public bool UseInstrumentMethod
        {
            get { return _useInstrumentMethod; }
            set { SetProperty(ref _useInstrumentMethod, value, UseInstrumentMethodPropertyName); }
        }

        public const string OpenAnalyticAtStartPropertyName = "OpenAnalyticAtStart";

        private bool _openAnalyticAtStart;

        public bool OpenAnalyticAtStart
        {
            get { return _openAnalyticAtStart; }
            set { SetProperty(ref _openAnalyticAtStart, value, OpenAnalyticAtStartPropertyName); }
        }

        public const string BlockEditorDuringExecutionPropertyName = "BlockEditorDuringExecution";

        private bool _blockEditorDuringExecution;

        public bool BlockEditorDuringExecution
        {
            get { return _blockEditorDuringExecution; }
            set { SetProperty(ref _blockEditorDuringExecution, value, BlockEditorDuringExecutionPropertyName); }
        }

        public const string RestartSchedulerOnConnectionLostPropertyName = "RestartSchedulerOnConnectionLost";

        private bool _restartSchedulerOnConnectionLost;

        public bool RestartSchedulerOnConnectionLost
        {
            get { return _restartSchedulerOnConnectionLost; }
            set { SetProperty(ref _restartSchedulerOnConnectionLost, value, RestartSchedulerOnConnectionLostPropertyName); }
        }

        public const string DelayBeforeTaskStartPropertyName = "DelayBeforeTaskStart";

        private int _delayBeforeTaskStart;

        public int DelayBeforeTaskStart
        {
            get { return _delayBeforeTaskStart; }
            // Negative delays are clamped to zero, so -5 is stored as 0; there is no upper bound.
            set { SetProperty(ref _delayBeforeTaskStart, Math.Max(value, 0), DelayBeforeTaskStartPropertyName); }
        }
    }
}
