/*
 * Counts events toward a limit: RaiseEvent adds one while active, capped at Limit, and an active
 * operation is signaled when Current equals Limit. Each setter also notifies IsSignaled because it
 * depends on all three values.
 */
using System;
using System.Xml.Serialization;

namespace Rennodex.Panel3.Maintenance.Operations
{
    [Serializable]
    public abstract class EventMaintenanceOperation : MaintenanceOperation
    {
        private bool _isActive;
        private int _current;
        private int _limit;

        public bool IsActive
        {
            get => _isActive;
            set => SetProperty(ref _isActive, value, nameof(IsActive), nameof(IsSignaled));
        }

        public virtual int Limit
        {
            get => _limit;
            set => SetProperty(ref _limit, value, nameof(Limit), nameof(IsSignaled));
        }

        public virtual int Current
        {
            get => _current;
            set => SetProperty(ref _current, value, nameof(Current), nameof(IsSignaled));
        }

        [XmlIgnore]
        public override bool IsSignaled => IsActive && Current == Limit;

        public abstract string? Units { get; }

        public override void Reset() =>
            Current = 0;

        public virtual bool RaiseEvent()
        {
            // Returns false so callers can tell the event was ignored.
            if (!_isActive) 
                return false;

            // The cap keeps equality reachable; with Limit 3, a fourth event leaves Current at 3
            // and the operation stays signaled.
            Current = Math.Min(Current + 1, Limit);

            return true;
        }
    }
}
