/*
 * Holds one measurement from the mass tune: the averaged scan, the split part chosen from it and
 * that part's peak mass. Each setter raises its change notification.
 */
using Rennodex.Msd.Communication.Helpers;
using Rennodex.Msd.Communication.Scanning;

namespace Rennodex.Msd.AutoTune.Tunes
{
    public class MassScanBuilded : NotifyPropertyChanged
    {
        private ScanBuilded _scanBuilded;
        private ScanBuilded _scanSplitted;
        private double _mass;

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
        public ScanBuilded ScanSplitted
        {
            get =>
                _scanSplitted;
            internal set
            {
                _scanSplitted = value;
                RaisePropertyChanged(nameof(ScanSplitted));
            }
        }
        public double Mass
        {
            get =>
                _mass;
            internal set =>
                SetProperty(ref _mass, value);
        }

        /// <summary>
        /// Resets all three values between BeginInit and EndInit. A Mass of NaN marks that no
        /// measurement has been taken yet.
        /// </summary>
        internal void Clear()
        {
            BeginInit();
            ScanBuilded =
            ScanSplitted =
            null;
            Mass = double.NaN;
            EndInit();
        }
    }
}
