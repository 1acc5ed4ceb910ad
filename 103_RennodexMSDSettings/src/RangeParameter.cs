/*
 * Abstract base for the scan range settings, which are a single mass, a mass range or a list of
 * masses. It supplies property-change notification, a recalculation event that subclasses raise
 * when timing inputs change, and format codes for ToString. Scan-length and SIM-width limits are
 * derived from the subclass's GetDelta and from FastScan.
 */
using System;
using System.ComponentModel;

namespace Rennodex.MSD.Settings
{
    [Serializable]
    public abstract class RangeParameter : INotifyPropertyChanged, IFormattable
    {
        #region Представление

        public abstract string ToString(string format, IFormatProvider formatProvider);
        #endregion

        #region Представление свойств для удобного отображения

        /// <summary>
        /// Format codes that subclasses' ToString(format, provider) match case-insensitively.
        /// </summary>
        public const string PMass = "M";
        public const string PRangeMass = "RM";
        public const string PScanLength = "SL";
        public const string PSimWidth = "SW";
        public const string PScanRate = "SR";
        #endregion

        /// <summary>
        /// NaN marks a duration that hasn't been set.
        /// </summary>
        private double _duration = Double.NaN;
        public double Duration
        {
            get { return _duration; }
            set
            {
                _duration = value;
                OnPropertyChanged("Duration");
            }
        }

        private bool _fastScan = false;
        /// <summary>
        /// Unlike the other properties, this one raises no notification when set.
        /// </summary>
        public bool FastScan
        {
            get { return _fastScan; }
            set { _fastScan = value; }
        }


        abstract public double GetDelta();

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [Localizable(false)]
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual void SubscribeEvents()
        {
        }

        public virtual void CorrectScanLength()
        {
        }

        /// <summary>
        /// Not serialized; subclasses raise it when a value affecting timing changes.
        /// </summary>
        [field: NonSerialized]
        public event VoidDelegate NeedRecalcTimeInAllSegments;

        public void OnNeedRecalcTimeInAllSegments()
        {
            if (NeedRecalcTimeInAllSegments != null)
                NeedRecalcTimeInAllSegments(this);
        }

        public override string ToString()
        {
            // "G" matches none of the property codes, so subclasses fall to their default layout.
            return ToString("G");
        }

        public string ToString(string format)
        {
            return ToString(format, null);
        }

        
        public void GetMinMaxScanLength(out double min, out double max)
        {
            // The lower limit scales with the mass span. For example, a delta of 1000 gives min
            // 0.05, and a SIM width of 1 gives 0.00005.
            var delta = GetDelta();
            min = delta / 20000.0;
            max = FastScan ? 0.00125 : 300.0;
        }

        public void GetMinMaxSimWidth(out double min, out double max)
        {
            min = 0.1;
            max = FastScan ? 1 : 10.0;
        }
    }
}
