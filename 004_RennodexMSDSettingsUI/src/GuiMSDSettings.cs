/*
 * Wraps an MSDSettings and keeps two candidate analysis lengths, one for each of the SameChrom and
 * MSDSet choices. Whenever a candidate is set or the settings report a TypeLengthAnalysis change,
 * the candidate for the current choice is copied into Settings.LengthAnalysis.
 */
using System.ComponentModel;

namespace Rennodex.MSD.Settings.UI
{
    public class GuiMSDSettings
    {
        public MSDSettings Settings { get; private set; }

        private double _analysChrom;

        public double AnalysChrom
        {
            get { return _analysChrom; }
            set
            {
                _analysChrom = value;
                // Example: setting AnalysChrom to 40 while the type is MSDSet leaves
                // LengthAnalysis alone; switching the type to SameChrom later sets it to 40.
                AdjustTimeToType();
            }
        }

        private double _analysMSD;

        public double AnalysMSD
        {
            get { return _analysMSD; }
            set
            {
                _analysMSD = value;
                AdjustTimeToType();
            }
        }

        private void AdjustTimeToType()
        { 
            // With Value or any other type, LengthAnalysis is left unchanged.
            switch (Settings.TypeLengthAnalysis)
            {
                case TypeLengthAnalysis.SameChrom:
                    Settings.LengthAnalysis = AnalysChrom;
                    break;
                case TypeLengthAnalysis.MSDSet:
                    Settings.LengthAnalysis = AnalysMSD;
                    break;
            }
        }

        public GuiMSDSettings(MSDSettings msdSettings)
        {
            Settings = msdSettings;
            // Removing before adding keeps this wrapper's handler attached only once.
            Settings.PropertyChanged -= SettingsPropertyChanged;
            Settings.PropertyChanged += SettingsPropertyChanged;
            // Only the candidate for the current choice is seeded; the other stays 0.0, so
            // switching to it before it is assigned writes 0.0 into LengthAnalysis.
            if (Settings.TypeLengthAnalysis == TypeLengthAnalysis.SameChrom) _analysChrom = Settings.LengthAnalysis;
            else if (Settings.TypeLengthAnalysis == TypeLengthAnalysis.MSDSet) _analysMSD = Settings.LengthAnalysis;
            AdjustTimeToType();
        }

        private void SettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TypeLengthAnalysis") AdjustTimeToType();
        }
    }
}
