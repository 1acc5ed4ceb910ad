/*
 * Holds the retention time lock settings, which here are only the inlet number, with change
 * notification.
 */
using Rennodex.Panel.Common.Helpers;
using System;
using System.Linq;

namespace Rennodex.Panel.Aggregator.Scheduler.SingleActions.RetentionTimeLock
{
    public class RetentionTimeLockSettings : NotifyPropertyChanged
    {
        private int _inlet = 1;
        public const string InletPropertyName = "Inlet";
        public int Inlet
        {
            get => _inlet;
            // Values below 1 are raised to 1, so 0 or -3 become 1 while 2 stays 2.
            set => SetProperty(ref _inlet, Math.Max(1, value));
        }
    }
}
