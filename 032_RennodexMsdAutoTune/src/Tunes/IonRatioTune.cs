/*
 * Declares the ion-ratio tune as a queue item. It holds its settings, its result list and the last
 * displayed scan, and builds one method scan per interval. Setting Settings to null installs a
 * fresh IonRatioSettings with no intervals, which is what the constructor does.
 */
using Rennodex.Msd.AutoTune.Properties;
using Rennodex.Msd.Communication.Frames;
using Rennodex.Msd.Communication.Scanning;
using Rennodex.Msd.Communication.Web;
using System.Collections.Generic;

namespace Rennodex.Msd.AutoTune.Tunes
{
    public partial class IonRatioTune : QueueItem
    {
        private IonRatioSettings _settings;
        private IList<TuneInterval> _result;
        private ScanBuilded _scanBuilded;

        public override string Name =>
            Resources.IonRatioTune;
        public IonRatioSettings Settings
        {
            get =>
                _settings;
            // A null value is replaced with new IonRatioSettings(), which has no intervals and a
            // ScanRate of 50.
            set =>
                SetProperty(ref _settings, value ?? new IonRatioSettings());
        }
        public IList<TuneInterval> Result
        {
            get =>
                _result;
            private set =>
                SetProperty(ref _result, value);
        }
        public ScanBuilded ScanBuilded
        {
            get =>
                _scanBuilded;
            // Raises the change notification on every assignment, even when the same object is
            // assigned again.
            private set
            {
                _scanBuilded = value;
                RaisePropertyChanged(nameof(ScanBuilded));
            }
        }

        public IonRatioTune()
        {
            Settings = null;
        }

        /// <summary>
        /// The window is centre ± MassDelta, and its duration is the window width divided by
        /// ScanRate. At the default rate of 50 this gives 5 / 50 = 0.1.
        /// </summary>
        private MethodScan GetMethodScan(IonRatioInterval interval) =>
            new MethodScan
            {
                MinMass = (interval.Mass - IonRatioSettings.MassDelta),
                MaxMass = (interval.Mass + IonRatioSettings.MassDelta),
                Duration = (2 * IonRatioSettings.MassDelta) / Settings.ScanRate
            };
    }
}
