/*
 * Holds a segment's nullable instrument values (XFilter, EmissionCurrent, Gain) and the IsCatodeOn
 * flag, and raises PropertyChanged on every assignment, even when the new value equals the old
 * one. Subclasses reuse OnPropertyChanged to announce their own properties. The event's backing
 * field is marked NonSerialized, so binary serialization of a segment does not try to serialize
 * its subscribers.
 */
using System;
using System.ComponentModel;

namespace Rennodex.MSD.Settings
{
    /// <summary>
    /// Базовый класс для сегмента хрома и кита
    /// </summary>
    [Serializable]
    public class BaseSegment : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Null means no value has been given; each nullable setter below also accepts null and
        /// still notifies.
        /// </summary>
        private double? _xFilter = null;

        private bool _isCatodeOn = false;

        private int? _emissionCurrent = null;

        private double? _gain = null;

        #endregion

        #region Properties

        public double? XFilter
        {
            get { return _xFilter; }
            set
            {
                _xFilter = value;
                OnPropertyChanged("XFilter");
            }
        }

        public bool IsCatodeOn
        {
            get { return _isCatodeOn; }
            set
            {
                _isCatodeOn = value;
                OnPropertyChanged("IsCatodeOn");
            }
        }

        public int? EmissionCurrent
        {
            get { return _emissionCurrent; }
            set
            {
                _emissionCurrent = value;
                OnPropertyChanged("EmissionCurrent");
            }
        }

        public double? Gain
        {
            get { return _gain; }
            set
            {
                _gain = value;
                OnPropertyChanged("Gain");
            }
        }
        #endregion

        #region Events
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // The delegate is copied to a local first, so a handler removed on another thread
            // between the null check and the call cannot leave a null to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

    }
}
