/*
 * Counts at most one event per calendar day: a date is taken only if its day is later than
 * LastDate's, then the base increment applies.
 */
using System;
using Rennodex.Panel3.Maintenance.Properties;

namespace Rennodex.Panel3.Maintenance.Operations
{
    [Serializable]
    public class TimeMaintenanceOperation : EventMaintenanceOperation
    {
        public override string Units => _units;

        public DateTime LastDate { get; set; }

        public bool RaiseEvent(DateTime? currentDate)
        {
            if (currentDate is null || LastDate.Date >= currentDate.Value.Date)
                return false;

            // LastDate advances even when the base call then returns false because the operation
            // is inactive.
            LastDate = currentDate.Value;

            return base.RaiseEvent();
        }

        private readonly string _units = Resources.TimeMaintenanceOperation__units;
    }
}
