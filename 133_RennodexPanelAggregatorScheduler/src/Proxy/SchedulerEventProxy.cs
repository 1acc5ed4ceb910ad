/*
 * Holds a scheduler event in flat form: its schedule, activity flags, status, cycle count, profile
 * and the proxies of its tasks, sync lines and group actions.
 */
using Rennodex.Panel.Aggregator.Scheduler.Communication;
using Rennodex.Panel.Aggregator.Scheduler.Helpers;
using Rennodex.Panel.Aggregator.Scheduler.Model;
using Rennodex.Panel.Peripheral.Common;
using Rennodex.Panel.Plugin.Common;
using System;

namespace Rennodex.Panel.Aggregator.Scheduler.Proxy
{
    public class SchedulerEventProxy
    {
        /// <summary>
        /// These are ActionProxy entries, which refer to tasks only through id strings rather than
        /// holding task objects.
        /// </summary>
        public ActionProxy[] GroupActions { get; set; }

        public string Id { get; set; }

        public SchedulerTaskProxy[] Tasks { get; set; }
        public SchedulerSyncLineProxy[] SyncLines { get; set; }

        public bool IsActive { get; set; }
        public bool RunOnce { get; set; }
        public SchedulerEventStatus Status { get; set; }
        public int Cycles { get; set; }

        public string Name { get; set; }
        public double TimeOfDay { get; set; }
        public SchedulerDayOfWeek DayOfWeek { get; set; }

        public SchedulerEventType EventType { get; set; }

        public string Profile { get; set; }
        public bool Generated { get; set; }
    }


}
