/*
 * Declares the mass tune's state, its method builder and its scan helper. ScanMass sends a
 * ten-repeat method around one mass and averages the ten scans. It then picks the split part with
 * the strongest leading centroid and stores the result in one of four reusable measurements.
 * Masses lists those measurements in the same order as the graph layouts used by Tune.
 */
using Rennodex.Msd.AutoTune.Helpers;
using Rennodex.Msd.AutoTune.Properties;
using Rennodex.Msd.Communication.Scanning;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.Msd.AutoTune.Tunes
{
    public partial class MassTune : QueueItem
    {
        private MassSettings _settings;
        private Tune _result;
        /// <summary>
        /// The four measurements are created once and cleared at the start of every ScanMass, never
        /// replaced.
        /// </summary>
        private readonly MassScanBuilded _slowMass1 = new MassScanBuilded();
        private readonly MassScanBuilded _slowMass2 = new MassScanBuilded();
        private readonly MassScanBuilded _fastMass1 = new MassScanBuilded();
        private readonly MassScanBuilded _fastMass2 = new MassScanBuilded();

        public override string Name =>
            Resources.MassTune;
        public MassSettings Settings
        {
            get =>
                _settings;
            set =>
                SetProperty(ref _settings, value ?? new MassSettings());
        }
        public Tune Result
        {
            get =>
                _result;
            private set =>
                SetProperty(ref _result, value);
        }
        public MassScanBuilded SlowMass1 =>
            _slowMass1;
        public MassScanBuilded SlowMass2 =>
            _slowMass2;
        public MassScanBuilded FastMass1 =>
            _fastMass1;
        public MassScanBuilded FastMass2 =>
            _fastMass2;
        /// <summary>
        /// Order matches layouts 0 to 3 in Tune: slow M1, slow M2, fast M1, fast M2.
        /// </summary>
        public IEnumerable<MassScanBuilded> Masses =>
            new[]
            {
                SlowMass1,
                SlowMass2,
                FastMass1,
                FastMass2
            };
        
        public MassTune()
        {
            Settings = null;
        }

        /// <summary>
        /// Scans mass ± 5 with a duration of 10 / scanRate, so the window width is 10 in both
        /// formulas.
        /// </summary>
        private static Method CreateMethod(
            double mass,
            double scanRate)
        {
            var method= Method.Create(new MethodScan
            {
                MinMass = mass - 5,
                MaxMass = mass + 5,
                Duration = 10 / scanRate
            });
            Log.Instance.Info("METHOD:" + Environment.NewLine + method);
            return method;
        }

        private static bool ScanMass(
            QueueState state,
            Method method,
            MassScanBuilded result,
            Action checkCancellation)
        {
            // Clears before the cancellation check, so a cancelled scan leaves the measurement in
            // its cleared state.
            result.Clear();
            checkCancellation();
            var sumScanValues = new List<double>();
            int sumCount = 0;

            return state.Msd
                .SendMethodAndScan(
                    method,
                    state.Tune,
                    state.Noise,
                    writableMethod =>
                    {
                        foreach (var segment in writableMethod.Segments)
                        {
                            segment.NumRepeats = 10;
                        }
                    },
                    scanBuilded =>
                    {
                        // Accumulates the raw values element by element over the callbacks.
                        sumScanValues.SumEach(scanBuilded.Values);

                        // Publishing starts on the tenth callback, which matches the ten repeats
                        // set above. Any later callback repeats the averaging with a larger count.
                        if (++sumCount < 10)
                        {
                            return;
                        }

                        // Overwrites the scan's own values with the average, so ScanBuilded shows
                        // averaged data.
                        scanBuilded.Values.Clear();
                        scanBuilded.Values.AddRange(sumScanValues.DivideEach(sumCount));
                        result.BeginInit();
                        result.ScanBuilded = scanBuilded;
                        // Chooses the split part whose first centroid is strongest, and falls back
                        // to the whole scan when Split yields nothing.
                        result.ScanSplitted = scanBuilded
                            .Split()
                            .OrderByDescending(scan => scan.Centroids.FirstOrDefault().Value)
                            .FirstOrDefault()
                            ?? scanBuilded;
                        result.Mass = result.ScanSplitted.CalcPeakInfo().Mass;
                        result.EndInit();
                    },
                    5000,
                    false);
        }
    }
}
