/*
 * Holds report values for one mass and its isotope: mass, absolute and relative intensity, plus
 * height, width and the source scan for the main mass. Every setter raises change notifications.
 * The Clear methods reset the numbers to NaN, meaning no value.
 */
using Rennodex.Msd.Communication.Helpers;
using Rennodex.Msd.Communication.Scanning;
using System.Xml.Serialization;

namespace Rennodex.Msd.AutoTune.Tunes
{
    public class ReportIsotopeMass : NotifyPropertyChanged
    {
        private double _mass;
        private double _absIntensity;
        private double _relIntensity;

        public double Mass
        {
            get =>
                _mass;
            set =>
                SetProperty(ref _mass, value);
        }
        public double AbsIntensity
        {
            get =>
                _absIntensity;
            set =>
                SetProperty(ref _absIntensity, value);
        }
        public double RelIntensity
        {
            get =>
                _relIntensity;
            set =>
                SetProperty(ref _relIntensity, value);
        }

        /// <summary>
        /// Resets through the setters, so bound views see every value become NaN.
        /// </summary>
        internal void Clear()
        {
            Mass =
            AbsIntensity =
            RelIntensity =
            double.NaN;
        }
    }

    [XmlType("Mass")]
    public class ReportMass : ReportIsotopeMass
    {
        private double _height;
        private double _width;
        private ReportIsotopeMass _isotope;
        private ScanBuilded _scanBuilded;

        public double Height
        {
            get =>
                _height;
            set =>
                SetProperty(ref _height, value);
        }
        public double Width
        {
            get =>
                _width;
            set =>
                SetProperty(ref _width, value);
        }

        /// <summary>
        /// Never null: assigning null installs an empty ReportIsotopeMass, which the constructor
        /// relies on.
        /// </summary>
        public ReportIsotopeMass Isotope
        {
            get =>
                _isotope;
            set =>
                SetProperty(ref _isotope, value ?? new ReportIsotopeMass());
        }

        /// <summary>
        /// Excluded from XML serialization. Only the numeric values are written.
        /// </summary>
        [XmlIgnore]
        public ScanBuilded ScanBuilded
        {
            get =>
                _scanBuilded;
            internal set
            {
                _scanBuilded = value;
                RaisePropertyChanged(nameof(ScanBuilded));
            }
        }

        /// <summary>
        /// Hides the base Clear, so a call through a ReportIsotopeMass reference clears only the
        /// base values. This version also clears the height, the width, the isotope in place and
        /// the scan.
        /// </summary>
        internal new void Clear()
        {
            base.Clear();
            Height =
            Width =
            double.NaN;
            Isotope.Clear();
            ScanBuilded = null;
        }

        public ReportMass()
        {
            Isotope = null;
        }
    }
}
