/*
 * Holds the report's leak value and an observable list of per-mass report entries that is never
 * null. Clear prepares the list for a given number of masses, reusing existing entries when the
 * count already matches. It then raises one notification for the whole collection.
 */
using Rennodex.Msd.Communication.Helpers;
using Rennodex.Msd.Communication.Scanning;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Rennodex.Msd.AutoTune.Tunes
{
    [XmlType("Report")]
    public class ReportData : NotifyPropertyChanged
    {
        private double? _leak;
        private ObservableCollection<ReportMass> _masses;


        public double? Leak
        {
            get =>
                _leak;
            set =>
                SetProperty(ref _leak, value);
        }
        public ObservableCollection<ReportMass> Masses
        {
            get =>
                _masses;
            set =>
                SetProperty(ref _masses, value ?? new ObservableCollection<ReportMass>());
        }

        internal void RaiseMassesChanged() =>
            RaisePropertyChanged(nameof(Masses));

        /// <summary>
        /// Example: with three entries and Clear(3), the same three objects are cleared. With two
        /// entries, the list is emptied and three new entries are added.
        /// </summary>
        internal void Clear(int masses)
        {
            Leak = null;

            if (Masses.Count != masses)
            {
                Masses.Clear();
                for (int i = 0; i < masses; i++)
                {
                    Masses.Add(new ReportMass());
                }
            }

            for (int i = 0; i < Masses.Count; i++)
            {
                // A null entry is replaced with a new one, which is already in its empty state and
                // so skips Clear.
                if (Masses[i] == null)
                {
                    Masses[i] = new ReportMass();
                    continue;
                }
                Masses[i].Clear();
            }

            // Raised after everything is reset, so bindings to Masses refresh once per Clear.
            RaiseMassesChanged();
        }

        public ReportData()
        {
            Masses = null;
        }
    }
}
