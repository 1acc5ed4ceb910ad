/*
 * Holds observable resolution results for one mass: a scan, a raw and a smoothed
 * intercept-to-width curve, and Intercept, Vernier and Mass values that stay NaN until set. The
 * scalars and the scan notify on assignment, but the curves are plain lists.
 */
using System.Collections.Generic;
using Rennodex.Msd.AutoTune.Options;
using Rennodex.Msd.AutoTune.Properties;
using Rennodex.Msd.Communication;
using Rennodex.Msd.Communication.Helpers;
using Rennodex.Msd.Communication.Scanning;

namespace Rennodex.Msd.AutoTune.Tunes
{
    public class ResolutionMass : NotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// Adding to these lists raises nothing, so writers call RaiseIntercept2WidthChanged; 4096
        /// entries are preallocated.
        /// </summary>
        private readonly IList<KeyValuePair<double, double>> _intercept2Width = new List<KeyValuePair<double, double>>(4096);
        private readonly IList<KeyValuePair<double, double>> _intercept2WidthSmoothed = new List<KeyValuePair<double, double>>(4096);

        #endregion

        #region Properties

        private ScanBuilded _scanBuilded = null;

        public ScanBuilded ScanBuilded { get => _scanBuilded; internal set { _scanBuilded = value; RaisePropertyChanged(nameof(ScanBuilded)); } }

        public IList<KeyValuePair<double, double>> Intercept2Width => _intercept2Width;

        public IList<KeyValuePair<double, double>> Intercept2WidthSmoothed => _intercept2WidthSmoothed;

        internal void RaiseIntercept2WidthChanged()
        {
            RaisePropertyChanged(nameof(Intercept2Width));
        }

        private double _intercept = double.NaN;
        public double Intercept { get => _intercept; internal set => SetProperty(ref _intercept, value); }

        private double _vernier = double.NaN;
        public double Vernier { get => _vernier; internal set => SetProperty(ref _vernier, value); }

        private double _mass = double.NaN;
        public double Mass { get => _mass; internal set => SetProperty(ref _mass, value); }

        #endregion

        #region Methods

        /// <summary>
        /// Returns every member to its initial state. The list notification is raised once after
        /// both lists are cleared, and it names only Intercept2Width.
        /// </summary>
        internal void Clear()
        {
            ScanBuilded = null;
            Intercept2Width.Clear();
            Intercept2WidthSmoothed.Clear();
            RaiseIntercept2WidthChanged();
            Intercept = double.NaN;
            Vernier = double.NaN;
            Mass = double.NaN;
        }

        #endregion
    }
}
