/*
 * Describes a single mass measured over a window of SimWidth centred on Mass, scanned in
 * ScanLength. MinMass, MaxMass, ScanRate and GetDelta are derived from these. Each setter raises
 * both PropertyChanged and NeedRecalcTimeInAllSegments, which ListValue forwards. -1 marks each
 * stored value as unset.
 */
using System;

namespace Rennodex.MSD.Settings
{
    [Serializable]
    public class SingleValue : RangeParameter, ISingleValue
    {
        public SingleValue()
        {

        }

        private double _mass = -1;
        public double Mass
        {
            get { return _mass; }
            set
            {
                _mass = value;
                OnPropertyChanged("Mass");
                OnNeedRecalcTimeInAllSegments();
            }
        }

        private double _scanLength = -1;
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

        private double _simWidth = -1;
        public double SimWidth
        {
            get { return _simWidth; }
            set
            {
                _simWidth = value;
                OnPropertyChanged("SimWidth");
                OnNeedRecalcTimeInAllSegments();
            }
        }

        public double MinMass
        {
            // For example, Mass 100 with SimWidth 1 gives a window from 99.5 to 100.5.
            get { return Mass - SimWidth / 2.0; }
        }

        public double MaxMass
        {
            get { return Mass + SimWidth / 2.0; }
        }

        public override double GetDelta()
        {
            // The window width drives the scan-length lower limit, SimWidth / 20000.
            return SimWidth;
        }

        public double ScanRate
        {
            // Equals SimWidth / ScanLength. For example, width 1 with ScanLength 0.01 gives 100.
            get { return (MaxMass - MinMass) / ScanLength; }
        }

        public override void CorrectScanLength()
        {
            double min, max;
            GetMinMaxScanLength(out min, out max);
            // Writes only when out of limits, so in-range values raise no events.
            if (ScanLength.In(min, max))
                return;

            ScanLength = ScanLength.MakeIn(min, max);
        }

        public override string ToString(string format, IFormatProvider formatProvider)
        {
            if (formatProvider.IsNull())
                formatProvider = System.Globalization.CultureInfo.InvariantCulture;
            // Codes are matched case-insensitively; M and RM both return the mass alone.
            switch ((format ?? String.Empty).ToUpperInvariant())
            {
                case PMass:
                case PRangeMass:
                    return Helper.ToString(Mass, formatProvider);
                case PScanLength:
                    return Helper.ToString(ScanLength, formatProvider);
                case PScanRate:
                    return Helper.ToString(ScanRate, formatProvider);
                case PSimWidth:
                    return Helper.ToString(SimWidth, formatProvider);
            }
            // This layout passes no provider, so its numbers follow the current culture.
            return String.Format("M:{0} SR{1}",Mass,ScanRate);
        }
    }
}
