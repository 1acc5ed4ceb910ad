/*
 * Exposes only IsBusy, which SchedulerStoppedParam and InstrumentNotReadyParam read to judge the
 * scheduler.
 */
using Rennodex.Panel.Common;

namespace Rennodex.Panel.Analysing
{
    public interface IScheduler
    {
        bool IsBusy { get; }
    }
}
