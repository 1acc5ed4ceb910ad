/*
 * Carries out Modbus panel commands against whichever aggregator AggregatorManager reports as
 * active, read anew on every call through the A property. Most commands return false when no
 * aggregator is active and true once the engine or scheduler call returns. Connect,
 * RepeatCurrentTask and SkipCurrentTask always answer false, while Disconnect, Close and ShutDown
 * act without any aggregator. Stored-plan commands work only through the scheduler's
 * SchedulerManager form.
 */
using System;
using System.Linq;
using Rennodex.PowerTools.Helpers;
using Rennodex.Converter.Logger;
using Rennodex.ModBusServer.Model.Panel;
using Rennodex.Panel.Aggregator.Scheduler.Model;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Instrument.Aggregator.Nc;

namespace Rennodex.Panel3.Helpers
{
    public class ModBusCommandExecutor : IModBusCommandExecutor
    {
        public bool Connect(string sessionId)
        {
            return false;
        }

        public bool Disconnect()
        {            
            // Disconnect closes the application the same way Close does.
            CloseAppHelper.Close(() => false);
            return true;

        }

        public bool Close()
        {
            CloseAppHelper.Close(() => false);
            return true;
        }
                
        /// <summary>
        /// Returns false when there is no active aggregator, like SetMode and the methods after it.
        /// </summary>
        public bool StartAnalysis(int channel)
        {
            if (A == null) return false;
            A.Engine.Start(channel);
            return true;
        }

        
        public bool StopAnalysis(int channel)
        {            
            if (A == null) return false;
            A.Engine.Stop(channel);
            return true;
        }
        
        public bool RunConfig()
        {            
            if (A == null) return false;
            A.Engine.RunConfig();
            return true;
        }

        
        public bool RunMethod(int channel)
        {            
            if (A == null) return false;
            A.Engine.RunMethod(channel);
            return true;
        }

        
        /// <summary>
        /// The channel is not used; the mode file is loaded into the whole aggregator and the
        /// loader's result is returned.
        /// </summary>
        public bool SetMode(string modeFile, int channel)
        {
            if (A == null) return false;
            return InstrumentMethodStorage.LoadMethod(A, modeFile, ModeType.Mode);
        }

        
        /// <summary>
        /// fileName is not used; a SchedulerManager is started with true, and any other scheduler
        /// through its plain Start.
        /// </summary>
        public bool StartPlan(string fileName)
        {
            if (A == null) return false;

            if (Scheduler != null)
            {
                Scheduler.Start(true);
            }
            else
            {
                A.Scheduler.Start();
            }   

            return true;
        }
        
        public bool StopPlan()
        {            
            if (A == null) return false;
            A.Scheduler.Stop();
            return true;
        }

        public bool PausePlan()
        {            
            if (A == null) return false;
            A.Scheduler.Pause();
            return true;
        }

        public bool RepeatCurrentTask(int startChannel)
        {
            return false;
        }

        public bool SkipCurrentTask(int startChannel)
        {
            return false;
        }

        public bool Reboot()
        {
            // Each instrument that implements IRebootSupport is rebooted in turn. An exception
            // from any of them is logged and makes the result false, even if some have already
            // rebooted.
            try
            {
                if (A == null) return false;

                A.Engine.Instruments.Values.OfType<IRebootSupport>().ProcessAll(i =>
                {
                    i.Reboot();
                });
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, "{BABFC6F2-738E-4CE4-9A24-1F02DD6BB693}");
                return false;
            }

            return true;
        }

        public bool ShutDown()
        {            
            ShutdownHelper.Shutdown();
            return true;
        }

        public bool Cooling()
        {
            if (A == null) return false;
            A.Engine.Cooling();
            return true;
        }

        public bool Ignition()
        {
            if (A == null) return false;
            A.Engine.Ignition();
            return true;
        }

        /// <summary>
        /// Null when no aggregator is active.
        /// </summary>
        public IScheduler GetScheduler()
        {
            return A?.Scheduler;
        }

        /// <summary>
        /// Returns an empty array, never null, when the scheduler is missing or is not a
        /// SchedulerManager.
        /// </summary>
        public string[] GetStoredPlans()
        {
            return Scheduler?.GetStoredSChedulerNames() ?? Array.Empty<string>();
        }

        public string GetLoadedPlan()
        {
            return Scheduler?.LoadedPlan;
        }

        /// <summary>
        /// An empty name or one not among the stored plans fails before anything changes. Otherwise
        /// the running plan is stopped first, and the new one is loaded only once the scheduler
        /// stops being busy. The wait's limit predicate becomes true on its twelfth evaluation, and
        /// a failed wait returns false with the old plan left stopped.
        /// </summary>
        public bool RunStoredPlan(string name)
        {            
            var scheduler = Scheduler;
            if (scheduler == null || string.IsNullOrEmpty(name)) return false;
            if (!scheduler.GetStoredSChedulerNames().Contains(name)) return false;

            scheduler.Stop();

            int count = 0;
            if (!WaitHelper.Wait(() => !scheduler.IsBusy, 100, () => count++ > 10)) return false;

            if (!scheduler.LoadByName(name)) return false;
            scheduler.Start(true);

            return true;
        }

        /// <summary>
        /// Null both when no aggregator is active and when its scheduler is of another type.
        /// </summary>
        private SchedulerManager Scheduler => A?.Scheduler as SchedulerManager;

        Aggregator A => AggregatorManager.Instance.ActiveAggregator;
    }
}
