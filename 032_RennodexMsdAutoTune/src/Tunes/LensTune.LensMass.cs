/*
 * Collects the results for one mass during a lens sweep: the last scan received and its maximum
 * height at each voltage step, in step order. The notification methods let the tune refresh
 * bindings after each append.
 */
using Rennodex.Msd.Communication.Helpers;
using Rennodex.Msd.Communication.Scanning;
using System.Collections.Generic;

namespace Rennodex.Msd.AutoTune.Tunes
{
    public class LensMass : NotifyPropertyChanged
    {
        /// <summary>
        /// Index n is the height at step n of the sweep. The capacity only pre-sizes the list.
        /// </summary>
        private readonly List<double> _voltageIndex2Height = new List<double>(4096);
        private ScanBuilded _scanBuilded;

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
        public IList<double> VoltageIndex2Height =>
            _voltageIndex2Height;

        internal void RaiseVoltage2HeightChanged() =>
            RaisePropertyChanged(nameof(VoltageIndex2Height));
    }
}
