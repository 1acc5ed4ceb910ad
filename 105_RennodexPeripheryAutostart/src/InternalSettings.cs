/*
 * Holds the serializable mode state (start channel, volume, work mode), which Settings stores and
 * exposes, and raises change notifications through SetProperty.
 */
using System;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Periphery.Autostart
{
    [Serializable]
    public class InternalSettings : NotifyPropertyChanged
    {
        #region PROPERTIES

        /// <summary>
        /// Public field holding the name passed to SetProperty for Volume notifications.
        /// </summary>
        public string VolumePropertyName = "Volume";

        private int _startChannel = 0;

        public int StartChannel
        {
            get { return _startChannel; }
            set { SetProperty(ref _startChannel, value); }
        }

        private double _volume = 1;

        public double Volume
        {
            get { return _volume; }
            set
            {
                // Non-positive, NaN or infinite values are replaced by 1, e.g. setting 0 or -2.5
                // stores 1.
                if (value <= 0 || double.IsNaN(value) || double.IsInfinity(value) || double.IsNegativeInfinity(value))
                    value = 1;
                SetProperty(ref _volume, value, VolumePropertyName);
            }
        }

        public string WorkModePropertyName = "WorkMode";

        /// <summary>
        /// Unset, this defaults to the first enum member, Autostart.
        /// </summary>
        private WorkMode _workMode;

        public WorkMode WorkMode
        {
            get { return _workMode; }
            set { SetProperty(ref _workMode, value, WorkModePropertyName);}
        }

        #endregion

    }
}
