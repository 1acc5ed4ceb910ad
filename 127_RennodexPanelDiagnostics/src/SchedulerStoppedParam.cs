/*
 * Flags an error when the application runs as RennodexPanel and the scheduler passed in exists but
 * is not busy; the state text tells busy from stopped.
 */
using Rennodex.Panel.Analysing;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Diagnostics
{
    /// <summary>
    /// Планировщик остановлен.
    /// </summary>
    public class SchedulerStoppedParam : DiagnosticParam
    {
        public override string Name => @"Планировщик остановлен";
        public override string Id => "SchedulerStoppedParam";

        public override void Dispose()
        {
        }

        public override bool GetIsError(IInstrument instrument, IScheduler scheduler)
        {
            // Outside RennodexPanel there is no scheduler, so no fault is reported.
            if (GlobalFlagsManager.Instance.AppType != AppType.RennodexPanel)
            {
                SetCurrent();
                return false;
            }

            // A null scheduler clears the current values and, by the final test, counts as no
            // error, so GlobalError raises nothing when its scheduler factory returns null.
            if (scheduler == null)
                SetCurrent();
            else
            {
                var state = scheduler.IsBusy ? "schedulerBusy" : "schedulerStopped";
                SetCurrent(null, state);
            }
            return scheduler != null && scheduler.IsBusy == false;
        }
    }
}
