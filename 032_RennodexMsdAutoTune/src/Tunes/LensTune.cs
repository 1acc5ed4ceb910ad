/*
 * Holds the lens tune's state: settings, the optional resulting voltage and one LensMass per
 * scanned mass. The tune's display name follows Settings.Type. The static sum helper turns the
 * per-mass height curves into one curve in which every mass carries equal weight at its peak. That
 * curve is what Tune searches for a maximum.
 */
using Rennodex.Msd.AutoTune.Properties;
using Rennodex.Msd.Communication.Helpers;
using Rennodex.Msd.Communication.Scanning;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.Msd.AutoTune.Tunes
{
    public partial class LensTune : QueueItem
    {
        private LensSettings _settings;
        private double? _result;
        private readonly List<LensMass> _masses = new List<LensMass>();
        private readonly List<double> _voltageIndex2Height = new List<double>(4096);

        /// <summary>
        /// Any type without a case gives an empty name.
        /// </summary>
        public override string Name
        {
            get
            {
                switch (Settings.Type)
                {
                    case LensSettingsType.ElectronsEnergy:
                        return Resources.LensTune_ElectronsEnergy;

                    case LensSettingsType.ElectronLensVoltage:
                        return Resources.LensTune_ElectronLens;

                    case LensSettingsType.EmissionCurrent:
                        return Resources.LensTune_EmissionCurrent;

                    case LensSettingsType.Lens1Voltage:
                        return Resources.LensTune_Lens1;
                    
                    case LensSettingsType.Lens2Voltage:
                        return Resources.LensTune_Lens2;
                    
                    case LensSettingsType.Lens3Voltage:
                        return Resources.LensTune_Lens3;
                    
                    case LensSettingsType.PrefilterOffset:
                        return Resources.LensTune_PrefilterOffset;
                    
                    default:
                        return string.Empty;
                }
            }
        }
        public LensSettings Settings
        {
            get =>
                _settings;
            // A null value is replaced with a Lens2Voltage sweep over 69, 219 and 502. Name is
            // also notified because it depends on Settings.Type.
            set =>
                SetProperty(ref _settings, value ?? new LensSettings(LensSettingsType.Lens2Voltage), nameof(Settings), nameof(Name));
        }
        public double? Result
        {
            get =>
                _result;
            private set =>
                SetProperty(ref _result, value);
        }
        public IEnumerable<LensMass> Masses =>
            _masses;
        public IList<double> VoltageIndex2Height =>
            _voltageIndex2Height;

        private void RaiseVoltage2HeightChanged() =>
            RaisePropertyChanged(nameof(VoltageIndex2Height));

        /// <summary>
        /// Returns one summed value per voltage step. It returns nothing for no masses, or when any
        /// mass has no heights.
        /// </summary>
        private static IEnumerable<double> CalcSumVoltageIndex2Height(IList<LensMass> masses)
        {
            if (!masses.Any())
            {
                yield break;
            }

            // Uses the shortest curve, so every mass has a value at every index summed.
            var voltageCount = masses.Min(mass => mass.VoltageIndex2Height.Count);
            if (voltageCount <= 0)
            {
                yield break;
            }

            var massFactors = masses.Select(mass => mass.VoltageIndex2Height.Max()).ToArray();
            var maxMassFactor = massFactors.Max();

            // Each mass is scaled so its own maximum equals the largest maximum. For example,
            // maxima of 1000 and 250 give factors 1 and 4. A mass whose maximum IsZero gets factor
            // 0 instead of a division by zero.
            massFactors = massFactors.Select(massFactor => massFactor.IsZero() ? 0 : maxMassFactor / massFactor).ToArray();

            for (int voltageIndex = 0; voltageIndex < voltageCount; voltageIndex++)
            {
                var i = voltageIndex;

                // Continuing the example, heights of 500 and 200 at one step sum to 500 × 1 + 200
                // × 4 = 1300.
                yield return masses.Select((mass, massIndex) => mass.VoltageIndex2Height[i] * massFactors[massIndex]).Sum();
            }
        }

        public LensTune()
        {
            Settings = null;
        }

        /// <summary>
        /// The window is mass ± 2.5, with a duration of 5 / ScanRate. At the default rate of 150
        /// that is about 0.033.
        /// </summary>
        private MethodScan GetMethodScan(int mass) =>
            new MethodScan
            {
                MinMass = mass - LensSettings.MassDelta,
                MaxMass = mass + LensSettings.MassDelta,
                Duration = (2 * LensSettings.MassDelta) / Settings.ScanRate
            };
    }
}
