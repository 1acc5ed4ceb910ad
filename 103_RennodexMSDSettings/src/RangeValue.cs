/*
 * Describes a continuous mass range from MinMass to MaxMass scanned in ScanLength. ScanRate and
 * the scan-length limits are derived from the span MaxMass minus MinMass. Each setter raises both
 * PropertyChanged and NeedRecalcTimeInAllSegments, so owners can recompute segment timing.
 */
using System;

namespace Rennodex.MSD.Settings
{
    [Serializable]
    public class RangeValue : RangeParameter, IRangeValue
    {
        public RangeValue()
        {
            
        }
        
        /// <summary>
        /// -1 marks an unset value.
        /// </summary>
        private double _minMass = -1;
        private double _maxMass = -1;
        private double _scanLength = -1;

        public double MinMass
        {
            get { return _minMass; }
            set
            {
                _minMass = value;
                OnPropertyChanged("MinMass");
                OnNeedRecalcTimeInAllSegments();
            }
        }

        public double MaxMass
        {
            get { return _maxMass; }
            set
            {
                _maxMass = value;
                OnPropertyChanged("MaxMass");
                OnNeedRecalcTimeInAllSegments();
            }
        }

        public double ScanLength
        {
            get { return _scanLength; }
            set
            {
                _scanLength = value;
                OnPropertyChanged("ScanLength");
                OnNeedRecalcTimeInAllSegments();
            }
        }

        public double ScanRate
        {
            // Span over time. For example, 50 to 550 with ScanLength 0.5 gives 1000. This is
            // computed on demand and never notified.
            get { return GetDelta() / ScanLength; }
        }

        public override void CorrectScanLength()
        {
            double min, max;
            GetMinMaxScanLength(out min, out max);
            // Leaves the value alone when it is within limits, so no notifications fire. Otherwise
            // the setter reports the replaced value.
            if (ScanLength.In(min, max))
                return;

            ScanLength = ScanLength.MakeIn(min, max);
        }

        public override string ToString(string format, IFormatProvider formatProvider)
        {
            if (formatProvider.IsNull())
                formatProvider = System.Globalization.CultureInfo.InvariantCulture;
            // A null format falls through to the default layout.
            switch ((format ?? String.Empty).ToUpperInvariant())
            {
                case PMass:
                case PRangeMass:
                    // Mass bounds are formatted without formatProvider. The provider only fills
                    // the separator pattern.
                    return String.Format(formatProvider, "{0}-{1}", Helper.ToString(MinMass), Helper.ToString(MaxMass));
                case PScanLength:
                    return Helper.ToString(ScanLength, formatProvider);
                case PScanRate:
                    return Helper.ToString(ScanRate, formatProvider);
                case PSimWidth:
                    // A range has no SIM width, so an empty string is returned.
                    return String.Empty;
            }
            // Raw doubles are formatted by the provider, which defaults to the invariant culture.
            return String.Format(formatProvider, "M:{0}-{1} SR{2}", MinMass, MaxMass, ScanRate);
        }

        public override double GetDelta()
        {
            return MaxMass - MinMass;
        }
    }
}
