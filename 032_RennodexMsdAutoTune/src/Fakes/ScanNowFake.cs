/*
 * Runs a continuous live scan of the mass ranges in Settings and draws each result in the web
 * graph view. Run picks one of two loops by range count. A single range gets one graph, with
 * optional TIC text, centroids or peak labels. Several ranges get two graphs each, one at the
 * tune's slow and one at its fast scan rate. Each pass re-reads Settings so edits apply to the
 * next scan, while the method object is built once and its scan limits are rewritten before every
 * SendMethodAndScan call.
 */
using System;
using Rennodex.Msd.Communication.Frames;
using Rennodex.Msd.Communication.Scanning;
using Rennodex.Msd.Communication.Web;
using Rennodex.Msd.AutoTune.Helpers;
using System.Linq;

namespace Rennodex.Msd.AutoTune.Fakes
{
    public class ScanNowFake : QueueItem
    {
        public override string Name => "Scan now";

        private ScanNowSettings _settings;

        public ScanNowSettings Settings
        {
            get => _settings;
            // A null value is replaced with default settings, so Settings is never null once
            // constructed.
            set => SetProperty(ref _settings, value ?? new ScanNowSettings());
        }

        public ScanNowFake()
        {
            // Goes through the setter so the null substitution fills in default settings.
            Settings = null;
        }

        private bool Run1(QueueState state, Action checkCancellation)
        {
            MethodScan scan = new MethodScan();
            Method method = Method.Create(scan);

            IEvent web = state.Msd.WebEvent;
            web.InitLayout(1, 0);
            web.InitGraph(0, "m/z", "", "");

            ScanBuilded buildedScan = null;

            while (true)
            {
                checkCancellation();

                ScanNowSettings settings = Settings;

                scan.MinMass = settings.Masses[0][0];
                scan.MaxMass = settings.Masses[0][1];
                // Duration is the mass span divided by the rate; for example, 50 to 550 at rate
                // 1000 gives 0.5.
                scan.Duration = (scan.MaxMass - scan.MinMass) / settings.ScanRate;
                method.IsElectrometer = settings.Raw;

                // buildedScan is filled by the callback. A failed send returns false, and the loop
                // has no other exit except an exception.
                if (!state.Msd.SendMethodAndScan(method, state.Tune, state.Noise, m =>
                {
                    foreach (var segment in m.Segments)
                    {
                        // Each segment is forced to a single repeat, so one call yields one scan.
                        segment.NumRepeats = 1;
                    }
                }, a => buildedScan = a, 120000))
                {
                    return false;
                }

                GraphSeq dataLine = buildedScan.Intensities(255);

                // Raw mode shows only the intensity trace, with no TIC text or peak marks.
                if (settings.Raw)
                {
                    web.UpdateGraph(0, false, dataLine);
                    continue;
                }

                GraphSeq infoText = Render.Info($"TIC = {buildedScan.Tic:g3} ");

                if (!(settings.Centroids || settings.Labels))
                {
                    web.UpdateGraph(0, false, dataLine, infoText);
                    continue;
                }

                // Starts as an empty series; the branches below replace or fill it.
                GraphSeq spotLine = new GraphSeq()
                {
                    Xs = new double[0],
                    Ys = new double[0],
                    Labels = new string[0],
                };

                // Both the centroid and the peak-info paths work on these split pieces.
                ScanBuilded[] scans = buildedScan.Split().ToArray();

                if (settings.Centroids)
                {
                    spotLine = Render.Centroids(scans.SelectMany(scan => scan.Centroids));
                }

                if (settings.Labels)
                {
                    if (settings.Centroids)
                    {
                        spotLine.Labels = new string[spotLine.Ys.Length];
                        for (int i = 0; i < spotLine.Ys.Length; i++)
                        {
                            // For example, a centroid at 69.0 with height 1234 is labelled "m/z =
                            // 69.00" and "h = 1.23E+03".
                            spotLine.Labels[i] = $"m/z = {spotLine.Xs[i]:f2}\nh = {spotLine.Ys[i]:g3}";
                        }
                    }
                    else
                    {
                        // Without centroids there is one labelled spot per split piece, and pieces
                        // whose peak info is invalid are dropped.
                        PeakInfo[] peaks = scans
                            .Select(scan => scan.CalcPeakInfo())
                            .Where(peak => peak.IsValid)
                            .ToArray();

                        spotLine.Xs = new double[peaks.Length];
                        spotLine.Ys = new double[peaks.Length];
                        spotLine.Labels = new string[peaks.Length];
                        spotLine.Style = GraphSeqStyle.Spot;

                        for (int i = 0; i < peaks.Length; i++)
                        {
                            spotLine.Xs[i] = peaks[i].Mass;
                            spotLine.Ys[i] = peaks[i].Height;
                            spotLine.Labels[i] = peaks[i].ToString(true);
                        }
                    }
                }

                web.UpdateGraph(0, false, dataLine, spotLine, infoText);
            }
        }

        private bool Run3(QueueState state, Action checkCancellation)
        {
            // The ranges are read once here to size the scans and graphs; later passes index them
            // through the closures below.
            var masses = Settings.Masses;

            // Two scans per range: the first half runs slow, the second half fast.
            var scans = Enumerable.Repeat(0, 2 * masses.Length)
                .Select(_ => new MethodScan())
                .ToArray()
                ;

            Method method = Method.Create(scans);

            var web = state.Msd.WebEvent;
            web.InitLayout((uint)masses.Length, Enumerable.Range(0, 2 * masses.Length).Select(i => (uint)i).ToArray());

            for(uint i = 0; i < 2 * masses.Length; i++)
                web.InitGraph(i, "m/z", "", "");

            ScanNowSettings settings;
            Func<int, double> rate;
            Func<int, double[]> mass;

            // The loop repeats while SendMethodAndScan succeeds; the first failure ends it.
            do
            {
                checkCancellation();

                settings = Settings;
                var tune = state.Tune;

                // For example, with 3 ranges, indices 0–2 use SlowScanRate and 3–5 use
                // FastScanRate.
                rate = i => i < settings.Masses.Length
                    ? tune.SlowScanRate
                    : tune.FastScanRate
                    ;

                // The index wraps, so index 4 with 3 ranges uses range 1.
                mass = i => settings.Masses[i % settings.Masses.Length];

                for(int i = 0; i < scans.Length; i++)
                {
                    var scan = scans[i];
                    double[] mz = mass(i);

                    scan.MinMass = mz[0];
                    scan.MaxMass = mz[1];
                    scan.Duration = (scan.MaxMass - scan.MinMass) / rate(i);
                }
            } while (state.Msd.SendMethodAndScan(method, state.Tune, state.Noise, m =>
            {
                foreach (var segment in m.Segments)
                {
                    segment.NumRepeats = 1;
                }
            }, scanBuilded => 
            {
                // Runs once per built scan; ScanIndex selects the range, the rate and the target
                // graph.
                double[] mz = mass(scanBuilded.ScanIndex);
                // The first line is the range midpoint rounded to a whole number; 68.5 to 69.5
                // shows "69".
                string extraInfo = $"{(mz[0] + mz[1]) / 2:0}\nrate = {rate(scanBuilded.ScanIndex)}\n\n";
                var seqList = new System.Collections.Generic.List<GraphSeq>(3)
                {
                    scanBuilded.Intensities(255),
                    Render.Info(extraInfo + scanBuilded.CalcPeakInfo().ToString())
                };

                if (settings.Centroids)
                {
                    seqList.Add(Render.Centroids(scanBuilded.Centroids));
                }

                web.UpdateGraph((uint)scanBuilded.ScanIndex, false, seqList.ToArray());
            }, 5000));

            // Reached only after a failed send, so the result is always false.
            return false;
        }
    
        /// <summary>
        /// One mass range is scanned as one graph; several ranges each get a graph at the slow and at the fast
        /// rate.
        /// </summary>
        protected override bool Run(QueueState state, Action checkCancellation)
        {
            // More than one range goes to the slow/fast loop.
            return Settings.Masses.Length > 1 ? Run3(state, checkCancellation) : Run1(state, checkCancellation);
        }
    }
}
