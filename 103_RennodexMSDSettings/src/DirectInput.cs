/*
 * Keeps a list of isoterms, each with a value, time and speed, inside type-dependent limits, and
 * computes a total DirectInputTime from them. Every collection change and every isoterm property
 * change runs CheckAll. CheckAll clamps each isoterm, makes the values non-decreasing down the
 * list, and recomputes the total. Each isoterm's handler is detached while the isoterm is
 * rewritten, so its own setters don't re-enter the recalculation. BeginUpdate and EndUpdate
 * bracket bulk edits so that the collection handler fires once, at the end.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;

namespace Rennodex.MSD.Settings
{
    [Serializable]
    public class DirectInput : INotifyPropertyChanged
    {
        #region Const
        /// <summary>
        /// Wire and Cell limits for Value, Time and Speed. The Type property picks which set the
        /// *InRange helpers apply.
        /// </summary>
        public const double WireMinValue = 50;
        public const double WireMaxValue = 1000;
        public const double WireMinTime = 0;
        public const double WireMaxTime = 120;
        public const double WireMinSpeed = 5;
        public const double WireMaxSpeed = 250;

        public const double CellMinValue = 50;
        public const double CellMaxValue = 450;
        public const double CellMinTime = 0;
        public const double CellMaxTime = 120;
        public const double CellMinSpeed = 5;
        public const double CellMaxSpeed = 250;
        #endregion

        private bool _exists;
        public bool Exists
        {
            get { return _exists; }
            set
            {
                _exists = value;
                OnPropertyChanged("Exists");
            }
        }

        #region BeginUpdate/EndUpdate
        /// <summary>
        /// Removes only the collection handler. Per-isoterm PropertyChanged handlers stay attached
        /// during the update.
        /// </summary>
        public void BeginUpdate()
        {
            Isoterms.CollectionChanged -= Isoterms_CollectionChanged;
        }

        public void EndUpdate()
        {
            // Removing the handler before adding it keeps one subscription even if EndUpdate runs
            // without BeginUpdate. CheckAll then applies everything changed during the update in
            // one pass.
            Isoterms.CollectionChanged -= Isoterms_CollectionChanged;
            Isoterms.CollectionChanged += Isoterms_CollectionChanged;
            CheckAll();
        }
        #endregion

        private DirectInputType _type = DirectInputType.Wire;

        private readonly ObservableCollection<Isoterm> _isoterms = new ObservableCollection<Isoterm>();

        public DirectInput()
        {
            // CheckAll here sets DirectInputTime to 0 for the empty list.
            Isoterms.CollectionChanged += Isoterms_CollectionChanged;
            CheckAll();
        }

        private void Isoterms_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CheckAll();
        }

        /// <summary>
        /// Sorts the two bounds first, so the argument order doesn't matter. For example, value
        /// 1200 with bounds (50, 1000) gives 1000.
        /// </summary>
        private double MakeInRange(double value, double minValue, double maxValue)
        {
            var min = Math.Min(minValue, maxValue);
            var max = Math.Max(minValue, maxValue);
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }

        private double ValueInRange(double value)
        {
            return Type == DirectInputType.Wire ? MakeInRange(value, WireMinValue, WireMaxValue) : MakeInRange(value, CellMinValue, CellMaxValue);
        }

        private double TimeInRange(double time)
        {
            return Type == DirectInputType.Wire ? MakeInRange(time, WireMinTime, WireMaxTime) : MakeInRange(time, CellMinTime, CellMaxTime);
        }

        private double SpeedInRange(double speed)
        {
            return Type == DirectInputType.Wire ? MakeInRange(speed, WireMinSpeed, WireMaxSpeed) : MakeInRange(speed, CellMinSpeed, CellMaxSpeed);
        }

        private void isoterm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Clamps every isoterm, not just the sender, with each handler detached so the
            // setters' notifications don't loop back here.
            foreach (var isoterm in Isoterms)
            {
                isoterm.PropertyChanged -= isoterm_PropertyChanged;
                MakeInRange(isoterm);
                isoterm.PropertyChanged += isoterm_PropertyChanged;
            }
            CheckAll();
        }

        /// <summary>
        /// Walks the isoterms in list order. The order matters because each value is forced up to
        /// the previous one, and the speed term uses the step from the previous value.
        /// </summary>
        private void CheckAll()
        {
            var prevValue = double.NegativeInfinity;
            double sumTime = 0;
            double sumSpeed = 0;
            // The step sum starts from 50, the minimum value for both types.
            double prevTValue = 50;
            foreach (var isoterm in Isoterms)
            {
                isoterm.PropertyChanged -= isoterm_PropertyChanged;
                MakeInRange(isoterm);
                // Makes the values non-decreasing. For example, 300 followed by 200 rewrites the
                // second to 300.
                if (isoterm.Value < prevValue)
                    isoterm.Value = prevValue;
                prevValue = isoterm.Value;

                // Speed is already clamped to at least 5, so the divisor is never zero.
                sumSpeed += (isoterm.Value - prevTValue) / isoterm.Speed;
                prevTValue = isoterm.Value;
                sumTime += isoterm.Time;

                isoterm.PropertyChanged += isoterm_PropertyChanged;
            }
            // Time is divided by 60 in both modes, while the step sum is divided by 60 only for
            // Wire. Example for Wire: (100,2,10) then (200,3,50) gives steps 50/10 + 100/50 = 7
            // and times 5, so (5+7)/60 = 0.2. As Cell the result is 5/60 + 7 ≈ 7.08.
            DirectInputTime = sumTime / 60 + (Type == DirectInputType.Wire ? sumSpeed / 60 : sumSpeed);
        }

        private void MakeInRange(Isoterm isoterm)
        {
            isoterm.Value = ValueInRange(isoterm.Value);
            isoterm.Time = TimeInRange(isoterm.Time);
            isoterm.Speed = SpeedInRange(isoterm.Speed);
        }

        private double _directInputTime;
        public double DirectInputTime
        {
            get { return _directInputTime; }
            // Only CheckAll writes this value.
            private set
            {
                _directInputTime = value;
                OnPropertyChanged("DirectInputTime");
            }
        }

        private bool _isUse;
        public bool IsUse
        {
            get { return _isUse; }
            set
            {
                _isUse = value;
                OnPropertyChanged("IsUse");
            }
        }

        public DirectInputType Type
        {
            get { return _type; }
            set
            {
                _type = value;
                OnPropertyChanged("Type");
            }
        }

        public ObservableCollection<Isoterm> Isoterms
        {
            get { return _isoterms; }
        }

        /// <summary>
        /// Subscribers aren't serialized, so a deserialized instance starts with none.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [Localizable(false)]
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
