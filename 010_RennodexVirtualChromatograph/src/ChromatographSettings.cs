/*
 * Holds chromatograph configuration and status values and publishes them through ILcDevice as a
 * FlatParams built from this instance under the identifier in ID, which defaults to "C". Purge and
 * identity status values are written through SetProperty. The stand-by timeout and stand-by switch
 * are marked as configuration parameters, and both raise StandByChanged on every assignment, so
 * one subscriber can follow either change.
 */
using System;
using System.Globalization;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.Common.Interfaces;
using Rennodex.VirtualChromatograph.Helpers;

namespace Rennodex.VirtualChromatograph
{
    /// <summary>
    /// Конфигурация хроматографа.
    /// </summary>
    public class ChromatographSettings : NotifyPropertyChanged, ILcDevice
    {
        #region ILcDevice

        /// <summary>
        /// Id устройства.
        /// </summary>
        [IgnoreParameter]
        public string Id { get { return ID; } }

        /// <summary>
        /// Имя устройства.
        /// </summary>
        [IgnoreParameter]
        public string Name { get { return Properties.Resources.ChromatographSettings_Name_Хроматограф; } }

        /// <summary>
        /// Параметры.
        /// </summary>
        private readonly FlatParams _parameters;

        /// <summary>
        /// Параметры.
        /// </summary>
        public FlatParams Parameters { get { return _parameters; } }

        #endregion

        /// <summary>
        /// Id хроматографа.
        /// </summary>
        public string ID = "C";

        /// <summary>
        /// Ctor.
        /// </summary>
        public ChromatographSettings()
        {
            // Field initializers, including ID and the serial number, have already run, so
            // FlatParams receives "C".
            _parameters = new FlatParams(new[] { this }, ID);
        }

        /// <summary>
        /// Computed once per instance from LcDeviceFinder.MacInt, formatted with the invariant
        /// culture so the digits do not depend on the machine's locale.
        /// </summary>
        private string _serialNumber = LcDeviceFinder.MacInt.ToString(CultureInfo.InvariantCulture);
        private int _parametersCount;
        private string _userHash;
        /// <summary>
        /// A fresh instance reports IsLc as 1 and a stand-by timeout of 5 before anything is
        /// assigned.
        /// </summary>
        private int _isLc = 1;
        private float _standByTimeOut = 5f;


        private bool _isStandByActive;
        private int _isPurged;
        private int _isDetectorPurged;
        private int _isPurgeAvailable;
        private int _isPurgeDetectorAvailable;

        [MeasuredParameter]
        public int ParametersCount { get { return _parametersCount; } set { SetProperty(ref _parametersCount, value); } }

        [MeasuredParameter]
        public int IsPurged { get { return _isPurged; } set { SetProperty(ref _isPurged, value); } }

        /// <summary>
        /// Unlike the neighbouring status values, the two availability properties carry no
        /// parameter attribute.
        /// </summary>
        public int IsPurgeAvailable { get { return _isPurgeAvailable; }
            set { SetProperty(ref _isPurgeAvailable, value); } }

        public int IsPurgeDetectorAvailable
        {
            get { return _isPurgeDetectorAvailable; }
            set { SetProperty(ref _isPurgeDetectorAvailable, value); }
        }


        [MeasuredParameter]
        public int IsDetectorPurged { get { return _isDetectorPurged; } set { SetProperty(ref _isDetectorPurged, value); } }

        [MeasuredParameter]
        public string UserHash { get { return _userHash; } set { SetProperty(ref _userHash, value); } }

        [MeasuredParameter]
        public int IsLc {
            get { return _isLc; }
            set { SetProperty(ref _isLc, value); }
        }

        [ConfigParameter]
        public float StandByTimeOut
        {
            get { return _standByTimeOut; }
            set
            {
                // Negative input is stored as its magnitude, so assigning -3 stores 3;
                // StandByChanged is raised afterwards even when the stored value did not change.
                SetProperty(ref _standByTimeOut, Math.Abs(value));
                RaiseStandByChanged();
            }
        }

        [ConfigParameter]
        public bool IsStandByActive
        {
            get { return _isStandByActive; }
            set {
                // StandByChanged follows every assignment, both when the switch toggles and when
                // the same value is written again.
                SetProperty(ref _isStandByActive, value);
                RaiseStandByChanged();
            }
        }

        /// <summary>
        /// Shared by StandByTimeOut and IsStandByActive; it carries no data, so handlers read both
        /// properties to learn the new state.
        /// </summary>
        public event EventHandler StandByChanged;

        protected virtual void RaiseStandByChanged()
        {
            var handler = StandByChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Declares no members, so it adds nothing to EventArgs beyond its own type.
    /// </summary>
    internal class ExternalStartEventArgs : EventArgs {}
}
