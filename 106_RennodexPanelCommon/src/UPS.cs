using System;

namespace Rennodex.Panel.Common
{
    /// <summary>
    /// State of the uninterruptible power supply.
    /// </summary>
    [Serializable]
    public class UPS
    {
        public bool IsBatteryPresent { get; set; }

        public bool IsPowerOn { get; set; }

        /// <summary>
        /// Battery charge, 0 to 100.
        /// </summary>
        public int Percentage { get; set; }
    }
}
