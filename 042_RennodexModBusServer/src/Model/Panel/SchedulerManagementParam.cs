/*
 * Maps scheduler plans to short numbers so that a Modbus client can read which plan is loaded and
 * start a stored plan by writing its number. Plans holds the configured name and index pairs.
 * Reading Value asks the command executor for the loaded plan's name and returns the matching
 * index, or -1. Writing Value finds a plan by index and runs it by name. Reading Plan also
 * subscribes to the executor's scheduler under a lock, so that LoadedPlan changes raise Value and
 * Plan notifications until Dispose detaches the handler.
 */
using System;
using System.Linq;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using Rennodex.Converter.Logger;
using Rennodex.ModBusServer.Model.Proxy;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.ModBusServer.Model.Panel
{
    public class SchedulerPlanItem
    {
        private short _index;
        public string Name { get; set; }
        public short Index
        {
            get => _index;
            // Negative indexes are stored as 0: setting -5 gives 0. No plan can therefore have the
            // index -1, which GetPlanIndex reserves for "not in the list".
            set => _index = Math.Max((short)0, value);
        }

        public SchedulerPlanItem()
        {
        }
    }

    public class SchedulerManagementParam : ShortParam
    {
        /// <summary>
        /// Returned as the Modbus result whenever RunPlan cannot reach or complete the command
        /// executor.
        /// </summary>
        private const byte UnknownErrorCode = 51;

        /// <summary>
        /// Guards _scheduler, so that concurrent reads and Dispose do not attach the handler twice
        /// or leave it attached.
        /// </summary>
        private readonly object _subscribeLock = new();
        private IScheduler? _scheduler;
        private SchedulerPlanItem[] _plans = Array.Empty<SchedulerPlanItem>();

        public const string PlansPropertyName = nameof(Plans);
        public const string PlanPropertyName = nameof(Plan);

        public override string Description => "Номер плана из списка; -1 - текущего плана нет в списке";

        public override string ParamTypeStr => "Short";

        public override bool AcceptsWrite() => true;

        public override string Name
        {
            get => ToString()!;
            set { }
        }

        public override string ToString() => "Управление планировщиком";

        public override ModBusParamProxy ToProxy()
        {
            var proxy = FillProxy(new SchedulerManagementParamProxy());
            proxy.Plan = Plan;
            return proxy;
        }

        public override ModBusParam FromProxy(ModBusParamProxy proxy)
        {
            proxy.CopyTo(this, (name, _) => name == ValuePropertyName);

            // Null entries are dropped after copying, and a null list becomes empty, so the
            // lookups by Name and Index do not meet null items from a proxy.
            Plans = Plans?.Where(p => p != null).ToArray() ?? Array.Empty<SchedulerPlanItem>();

            return this;
        }

        public override void Dispose()
        {
            lock (_subscribeLock)
            {
                if (_scheduler is not null)
                {
                    _scheduler.PropertyChanged -= SchedulerPropertyChanged;
                }

                _scheduler = null;
            }
        }

        [JsonIgnore]
        [XmlIgnore]
        public override short Value
        {
            get => GetPlanIndex();
            set => RunPlan(value);
        }

        public SchedulerPlanItem[] Plans
        {
            get => _plans;
            // A null list is stored as empty. Value is notified because the index for the loaded
            // plan may change.
            set => SetProperty(ref _plans, value ?? Array.Empty<SchedulerPlanItem>(), PlansPropertyName, ValuePropertyName);
        }

        [JsonIgnore]
        [XmlIgnore]
        public string? Plan
        {
            get
            {
                // Each read checks whether the executor's scheduler has changed and moves the
                // subscription to it.
                SubscribeScheduler();
                return ModBusCommandExecutorProvider.CommandExecutor?.GetLoadedPlan();
            }
        }

        private short GetPlanIndex()
        {
            var plan = Plan; // SubscribeScheduler и доступ к значению внутри
            if (string.IsNullOrEmpty(plan))
            {
                return -1;
            }

            // Matches by exact name. If two entries share a name, the first one's index is
            // returned.
            var item = _plans.FirstOrDefault(p => p.Name == plan);
            return item is null ? (short)-1 : item.Index;
        }

        private byte RunPlan(short index)
        {
            // If several entries share an index, the first one is run.
            var item = _plans.FirstOrDefault(p => p.Index == index);
            if (item is null)
            {
                EventsLogger.Warning(this, $"План с номером {index} не найден");
                return UnknownErrorCode;
            }

            var commandExecutor = ModBusCommandExecutorProvider.CommandExecutor;
            if (commandExecutor is null)
            {
                return UnknownErrorCode;
            }

            try
            {
                EventsLogger.Info(this, $"Запуск плана {item.Name} (номер {index})");
                // The executor's result is converted into a Modbus error byte for the caller.
                return commandExecutor.RunStoredPlan(item.Name).ToModBusError();
            }
            catch (Exception exception)
            {
                EventsLogger.Error(this, exception, "{5D0C2B6E-8E4A-4F57-9C1B-3A7E2F61D4B8}");
                return UnknownErrorCode;
            }
            finally
            {
                // Runs on every path, including failures, so clients re-read the loaded plan
                // whatever the outcome.
                RaisePropertyChanged(ValuePropertyName, PlanPropertyName);
            }
        }

        private void SubscribeScheduler()
        {
            // The scheduler is fetched outside the lock, and only the comparison and the handler
            // swap are locked.
            var scheduler = ModBusCommandExecutorProvider.CommandExecutor?.GetScheduler();

            lock (_subscribeLock)
            {
                // The same scheduler as before means the handler is already attached, so repeated
                // reads do not add it again.
                if (ReferenceEquals(scheduler, _scheduler))
                {
                    return;
                }

                if (_scheduler is not null)
                {
                    _scheduler.PropertyChanged -= SchedulerPropertyChanged;
                }

                _scheduler = scheduler;

                if (_scheduler is not null)
                {
                    _scheduler.PropertyChanged += SchedulerPropertyChanged;
                }
            }
        }

        private void SchedulerPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only changes to the loaded plan matter, because they are the only ones that affect
            // Value and Plan.
            if (e.PropertyName != "LoadedPlan")
            {
                return;
            }
            RaisePropertyChanged(ValuePropertyName, PlanPropertyName);
        }
    }
}
