/*
 * Runs a calibration-gas report as a queue item and writes the results to a YAML file. Run calls
 * Run1, which sets up the web page and turns on calibration gas. Run1 then scans a narrow window
 * around each configured mass and a full 50–660 spectrum, and calls Calc to fill Data with
 * per-mass peak and isotope figures. Run then calls GenerateReport, which serializes the spectrum,
 * the per-mass results, instrument parameters and the tune to a file and returns its path.
 * ScanBuilded and Data are shared state filled by Run1, so Calc and GenerateReport only give
 * results after a successful Run1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rennodex.Msd.AutoTune.Options;
using Rennodex.Msd.AutoTune.Tests;
using Rennodex.Msd.Communication;
using Rennodex.Msd.Communication.Frames;
using Rennodex.Msd.Communication.Scanning;
using Rennodex.Msd.Communication.Web;
using YamlDotNet.Core;
using YamlDotNet.Core.Events;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.EventEmitters;
using YamlDotNet.Serialization.NamingConventions;

namespace Rennodex.Msd.AutoTune.Tunes
{
    public class ReportTune : QueueItem
    {
        #region Fields

        private readonly LeakTest _leakTest = new LeakTest();
        /// <summary>
        /// Calc, Run1 and GenerateReport all pair Data.Masses[i] with Settings.Masses[i], so the
        /// two lists must stay the same length and in the same order.
        /// </summary>
        private readonly ReportData _data = new ReportData();

        #endregion

        #region Properties

        private ReportSettings _settings;
        public override string Name => Properties.Resources.ReportTune;
        /// <summary>
        /// A null assignment is replaced by new ReportSettings(true), so Settings is never null
        /// once the constructor has run.
        /// </summary>
        public ReportSettings Settings { get => _settings; set => SetProperty(ref _settings, value ?? new ReportSettings(true)); }

        private string _result = null;
        /// <summary>
        /// Path of the last generated report; Run1 resets it to null at the start of each run.
        /// </summary>
        public string Result { get => _result; private set => SetProperty(ref _result, value); }

        private ScanBuilded _scanBuilded = null;
        /// <summary>
        /// Full-range scan kept from the second stage of Run1; a change notification is raised on
        /// every assignment, including the null reset.
        /// </summary>
        public ScanBuilded ScanBuilded { get => _scanBuilded; private set { _scanBuilded = value; RaisePropertyChanged(nameof(ScanBuilded)); } }

        public ReportData Data => _data;

        #endregion

        #region Constructors

        public ReportTune()
        {
            Settings = null;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Takes the most intense centroid in the window as the peak and the centroid nearest to
        /// peak mass + 1 as its isotope. The peak's relative intensity is a percentage of the whole
        /// spectrum via normFactor, while the isotope's is a percentage of the peak. Example: peak
        /// 2000 with normFactor 0.025 gives 50, and an isotope of 300 gives 15. With one centroid
        /// the isotope is the peak itself at 100, and an empty window leaves mass unchanged.
        /// </summary>
        private static void CalcMass(Centroid[] centroids, double normFactor, ReportMass mass)
        {
            if (centroids.Length == 0)
            {
                return;
            }
            // OrderBy is stable, so among equal intensities Last picks the one that came last in
            // the window.
            Centroid max = centroids.OrderBy(centroid => centroid.Value).Last();
            mass.Mass = max.Mass;
            mass.AbsIntensity = max.Value;
            mass.RelIntensity = max.Value * normFactor;
            float isotopeMass = max.Mass + 1;
            Centroid closest = centroids.OrderBy(centroid => Math.Abs(isotopeMass - centroid.Mass)).First();
            mass.Isotope.Mass = closest.Mass;
            mass.Isotope.AbsIntensity = closest.Value;
            mass.Isotope.RelIntensity = closest.Value / mass.AbsIntensity * 100;
        }

        /// <summary>
        /// Leaves Data unchanged when there is no full scan or it has no centroids.
        /// </summary>
        private void Calc()
        {
            if (ScanBuilded == null)
            {
                return;
            }
            Centroid[] centroids = ScanBuilded.Centroids.ToArray();
            if (centroids.Length == 0)
            {
                return;
            }
            // Multiplying by this maps the spectrum's highest centroid to 100; a maximum of 4000
            // gives 0.025.
            float normFactor = 100 / centroids.Max(centroid => centroid.Value);
            for (int i = 0; i < Data.Masses.Count; i++)
            {
                ReportMass mass = Data.Masses[i];
                double minMass = Settings.Masses[i] - 2.5;
                double maxMass = Settings.Masses[i] + 2.5;
                // The window [mass - 2.5, mass + 2.5) matches the ranges scanned for each mass in
                // Run1.
                CalcMass(centroids.Where(centroid => minMass <= centroid.Mass && centroid.Mass < maxMass).ToArray(), normFactor, mass);
                // Height and half-height width come from the narrow per-mass scan when Run1 stored
                // one.
                if (mass.ScanBuilded is { } scanBuilded)
                {
                    PeakInfo info = scanBuilded.CalcPeakInfo();
                    mass.Height = info.Height;
                    mass.Width = info.Width50;
                }
            }
        }

        /// <summary>
        /// Dereferences ScanBuilded and every Data.Masses[i].ScanBuilded, so it needs both stages
        /// of Run1 to have completed.
        /// </summary>
        public string GenerateReport(QueueState state)
        {
            var diagnostic = state.Msd.Diagnostic;
            var configuration = state.Msd.Connection.Configuration;
            Centroid[] centroids = ScanBuilded.Centroids.ToArray();
            {
                var spectrum = new
                {
                    masses = centroids.Select(v => v.Mass),
                    intensities = centroids.Select(v => v.Value)
                };
                // Each configured mass is paired with its result by index. The raw values come
                // with their start mass and samples-per-mass step so the m/z axis can be rebuilt.
                var listMasses = Settings.Masses.Select((v, i) => new { v, m = Data.Masses[i] }).Select(m => new
                {
                    m.v, spectrum = new
                    {
                        m.m.ScanBuilded.Values,
                        start = m.m.ScanBuilded.MinMass,
                        step = m.m.ScanBuilded.SamplesPerMass,
                        m.m.Height,
                        m.m.Width
                    },
                    mass = new[] { m.m.Mass, m.m.Isotope.Mass },
                    intensity = new[] { m.m.AbsIntensity, m.m.Isotope.AbsIntensity },
                    percentage = new[] { m.m.RelIntensity, m.m.Isotope.RelIntensity },
                });
                // Each diagnostic or configuration value falls back to NaN when its source is
                // null. igOutFb also needs the compensation-values-read flag, filament is 2 only
                // with the Filament2 flag, and m_z is NaN when Data.Leak is null.
                var result = new
                {
                    spectrum, listMasses,
                    parameters = new
                    {
                        m_z = Data.Leak ?? double.NaN,
                        multiplier = state.Tune.CalcMultiplierVoltage(null),
                        benderRb = diagnostic != null ? diagnostic.Voltages.BenderRb : double.NaN,
                        cgOutFb = diagnostic != null ? diagnostic.Voltages.CgOutFb : double.NaN,
                        igOutFb = diagnostic != null && diagnostic.Vacuum.State.HasFlag(DiagnosticReadableVacuumState.CommonCathodeCompensationValuesRead) ? diagnostic.Voltages.IgOutFb : double.NaN,
                        frequencyTuned = configuration != null ? configuration.Frequency : double.NaN,
                        dcRfRatioTuned = configuration != null ? configuration.DcRfRatio : double.NaN,
                        filamentTarget = configuration != null && configuration.Params.HasFlag(ConfigurationParams.Filament2) ? 2 : 1,
                        ionizationType = configuration != null && configuration.Params.HasFlag(ConfigurationParams.NegativeIonizationType) ? "-" : "+",
                    },
                    state.Tune
                };
                // The path is built from the instrument serial id and the "Tune" kind.
                string file = ReportStorage.GenerateReportPath(state.Msd.Connection.Identify.SerialId, "Tune");
                // Uses camelCase names, leaves three Tune members out, writes numeric lists on one
                // line, and writes repeated references in full rather than as anchors.
                ISerializer serializer = new SerializerBuilder().WithNamingConvention(CamelCaseNamingConvention.Instance)
                    .WithAttributeOverride<Tune>(t => t.Pairs, new YamlIgnoreAttribute())
                    .WithAttributeOverride<Tune>(t => t.IonizationTypeAsString, new YamlIgnoreAttribute())
                    .WithAttributeOverride<Tune>(t => t.DcRfGain, new YamlIgnoreAttribute())
                    .WithEventEmitter(next => new FlowStylePrimitiveSequences(next))
                    .DisableAliases()
                    .Build();
                // File.CreateText overwrites any file already at this path.
                using (StreamWriter writer = File.CreateText(file))
                {
                    serializer.Serialize(writer, result);
                }
                return file;
            }
        }

        /// <summary>
        /// Returns false as soon as either scan fails, leaving Data partly filled and Result null.
        /// </summary>
        internal bool Run1(QueueState state, Action checkCancellation, IEvent web)
        {
            Result = null;
            ScanBuilded = null;
            Data.Clear(Settings.Masses.Count);
            int count = Settings.Masses.Count;
            // Maps layout cells to element indexes: count cells for the per-mass graphs, count for
            // the spectrum graph, and count for the table. For 3 masses this gives
            // 0,1,2,3,3,3,4,4,4.
            List<int> cols = new List<int>(count * 3);
            cols.AddRange(Enumerable.Range(0, count));
            cols.AddRange(Enumerable.Repeat(count, count));
            cols.AddRange(Enumerable.Repeat(count + 1, count));
            web.InitLayout((uint)count, cols.Select(i => (uint)i).ToArray());
            for (int i = 0; i < count; i++)
            {
                web.InitGraph((uint)i, "m/z", "", $"{Settings.Masses[i]}");
            }
            web.InitGraph((uint)count, "m/z", "%", "");
            web.InitTable((uint)(count + 1), new[] { "mass1", "absIntensity1", "relIntensity1", "mass2", "absIntensity2", "relIntensity2" });
            // Calibration gas is set before either scan so both measure the same gas.
            state.SetCalibrationGas(checkCancellation);
            {
                // Duration is the window width of 5 mass units divided by SlowScanRate.
                Method method = Method.Create(Settings.Masses.Select(mass => new MethodScan
                {
                    MinMass = mass - 2.5,
                    MaxMass = mass + 2.5,
                    Duration = 5.0 / state.Tune.SlowScanRate,
                }));
                Log.Instance.Info($"METHOD:{Environment.NewLine}{method}");
                // num sets the repeat count and is then counted down on each scan index 0. Repeat
                // 1 brings it to 4, and so on to repeat 5, which brings it to 0. Only scans of the
                // fifth repeat are stored.
                int num = 5;
                if (!state.Msd.SendMethodAndScan(method, state.Tune, state.Noise, writableMethod =>
                {
                    foreach (var methodWritableSegment in writableMethod.Segments)
                    {
                        methodWritableSegment.NumRepeats = (uint)num;
                    }
                }, scanBuilded =>
                {
                    if (scanBuilded.ScanIndex == 0)
                    {
                        num--;
                    }
                    if (num > 0)
                    {
                        return;
                    }
                    // Stores a clone rather than the callback's own instance; ScanIndex matches
                    // the mass order given to Method.Create.
                    Data.Masses[scanBuilded.ScanIndex].ScanBuilded = scanBuilded.Clone();
                    web.UpdateGraph((uint)scanBuilded.ScanIndex, false, Render.Intensities(scanBuilded, 255), Render.Info(scanBuilded.CalcPeakInfo().ToString(), 255));
                }, 5000))
                {
                    return false;
                }
            }
            // Raised once after all windows are stored instead of per scan.
            Data.RaiseMassesChanged();
            {
                Method method = Method.Create(new[] {
                    new MethodScan
                    {
                        // Duration again divides the range width, 660 - 50 = 610, by SlowScanRate.
                        MinMass = 50,
                        MaxMass = 660,
                        Duration = 610.0 / state.Tune.SlowScanRate,
                    }});
                // The pre-decrement skips the first repeat (num becomes 1) and keeps the second
                // (num becomes 0).
                int num = 2;
                if (!state.Msd.SendMethodAndScan(method, state.Tune, state.Noise, writableMethod =>
                {
                    foreach (var methodWritableSegment in writableMethod.Segments)
                    {
                        methodWritableSegment.NumRepeats = (uint)num;
                    }
                }, scanBuilded =>
                {
                    if (--num > 0)
                    {
                        return;
                    }
                    ScanBuilded = scanBuilded.Clone();
                    GraphSeq intensities = Render.Centroids(scanBuilded.Centroids, 255);
                    if (intensities.Ys.Length > 0)
                    {
                        intensities.Labels = new string[intensities.Ys.Length];
                        // Dividing by max/100 scales the display to percent of the highest peak.
                        // Only points above 1% get a label, so 30 against a maximum of 4000
                        // (0.75%) stays unlabelled. This scaling is for the graph only; Calc
                        // normalizes separately.
                        double normFactor = intensities.Ys.Max() / 100;
                        for (int i = 0; i < intensities.Ys.Length; i++)
                        {
                            intensities.Ys[i] /= normFactor;
                            if (intensities.Ys[i] > 1)
                            {
                                intensities.Labels[i] = intensities.Ys[i].ToString("f0");
                            }
                        }
                        web.UpdateGraph((uint)Settings.Masses.Count, false, intensities);
                    }
                }, 20000))
                {
                    return false;
                }
            }
            // Calc must follow both scans because it reads ScanBuilded and each mass's narrow
            // scan.
            Calc();
            foreach (var mass in Data.Masses)
            {
                // Adds one table row per mass, in the same column order as the headers set in
                // InitTable.
                web.UpdateTable((uint)(Settings.Masses.Count + 1), true,
                    new TableCell { Value = mass.Mass.ToString("f2") },
                    new TableCell { Value = mass.AbsIntensity.ToString("g3") },
                    new TableCell { Value = mass.RelIntensity.ToString("f1") },
                    new TableCell { Value = mass.Isotope.Mass.ToString("f2") },
                    new TableCell { Value = mass.Isotope.AbsIntensity.ToString("g3") },
                    new TableCell { Value = mass.Isotope.RelIntensity.ToString("f1") }
                );
            }
            return true;
        }

        /// <summary>
        /// Scans, then writes the report and tells the page where it is.
        /// </summary>
        protected override bool Run(QueueState state, Action checkCancellation)
        {
            var web = state.Msd.WebEvent;
            if (!Run1(state, checkCancellation, web))
            {
                return false;
            }

            // Reached only after Run1 succeeds, which GenerateReport depends on.
            Result = GenerateReport(state);
            web.ReportGenerated(Result, state.Msd.Connection.Identify.SerialId, Communication.Helpers.Timestamp.Create(DateTime.Now));
            return true;
        }

        #endregion
    }

    /// <summary>
    /// A chained YAML emitter that writes any sequence whose type is an IEnumerable of int, float
    /// or double in flow style, like [1, 2, 3], and passes every other event through unchanged.
    /// </summary>
    internal class FlowStylePrimitiveSequences : ChainedEventEmitter
    {
        public FlowStylePrimitiveSequences(IEventEmitter nextEmitter) : base(nextEmitter) { }

        public override void Emit(SequenceStartEventInfo eventInfo, IEmitter emitter)
        {
            if (typeof(IEnumerable<int>).IsAssignableFrom(eventInfo.Source.Type) ||
                typeof(IEnumerable<float>).IsAssignableFrom(eventInfo.Source.Type) ||
                typeof(IEnumerable<double>).IsAssignableFrom(eventInfo.Source.Type))
            {
                // Builds a new info from the same source with only the style set, then hands it to
                // the next emitter.
                eventInfo = new SequenceStartEventInfo(eventInfo.Source)
                {
                    Style = SequenceStyle.Flow
                };
            }
            nextEmitter.Emit(eventInfo, emitter);
        }
    
    }
}
