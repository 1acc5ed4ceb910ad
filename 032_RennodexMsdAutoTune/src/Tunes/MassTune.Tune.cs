/*
 * Iteratively calibrates the mass axis against two reference masses. In each pass it scans both
 * masses at a slow rate and then at a fast rate derived from tune.Rf. It stops once both slow-rate
 * measurements fall within MassDelta of their targets. Otherwise it shifts the rate value using a
 * skew term and the fast-rate mass errors, and the next pass starts its slow scans with that
 * corrected value. A failed scan ends the loop, and Done, when set after UpdateResult, ends the
 * tune. The four MassScanBuilded instances are reused in every pass.
 */
using Rennodex.Msd.AutoTune.Properties;
using Rennodex.Msd.Communication;
using Rennodex.Msd.Communication.Helpers;
using Rennodex.Msd.Communication.Scanning;
using Rennodex.Msd.Communication.Web;

namespace Rennodex.Msd.AutoTune.Tunes
{
    public partial class MassTune
    {
        protected override void Tune(QueueState state, IEvent web)
        {
            var tune = state.Tune;
            var massRange = Settings.Mass2 - Settings.Mass1;
            // With the defaults, the range is 501.97 - 68.99 = 432.98, so the slope is 1.9 /
            // 432.98 ≈ 0.00439.
            var massSlope = 1.9 / massRange;
            // Draws one measurement into a layout: layouts 0 to 3 are slow M1, slow M2, fast M1
            // and fast M2.
            System.Action<uint, MassScanBuilded> updateGraph =
                (layoutIndex, mass) =>
                web.UpdateGraph(
                    layoutIndex,
                    false,
                    Render.Intensities(mass.ScanBuilded, 255u),
                    Render.Centroids(mass.ScanSplitted.Centroids, 65535u),
                    Render.Info(mass.ScanSplitted.CalcPeakInfo().ToString(), 255u));
            // Relates the Rf difference between the two measured masses to the reference mass
            // range, on a 65535 scale.
            System.Func<double, double, double, double> calcR
                = (scanRate, mass1, mass2) =>
                ((tune.Rf(scanRate, mass2) - tune.Rf(scanRate, mass1)) * (tune.MaxMass - 1)) /
                (65535 * (Settings.Mass2 - Settings.Mass1));
            System.Func<double, double, double> calcR1 =
                (scanRate, mass) =>
                tune.Rf(scanRate, mass) -
                (((Settings.Mass1 - 1) * 65535) * massSlope) / (tune.MaxMass - 1);

            // Starting rate value, 147 / 60 = 2.45. CreateMethod turns it into a duration of 10 /
            // 2.45 ≈ 4.08.
            var scanRate = 147.0 / 60;

            for (int i = 0; i < Settings.MaxIterations; i++)
            {
                Log.Instance.Info("===" + Configuration.Instance.HardwareFriendlyName, new { i });

                //Slow speed M1
                Log.Instance.Info("Mass1", new { ScanRate = scanRate });
                // A false return from ScanMass ends the pass loop. Cancellation is checked inside
                // ScanMass before each send.
                if (!ScanMass(state, CreateMethod(Settings.Mass1, scanRate), SlowMass1, state.CheckCancellation))
                {
                    break;
                }
                updateGraph(0, SlowMass1);
                UpdateResult(Settings.Mass1, web, 1, scanRate);
                if (Done) return;

                //Slow speed M2
                Log.Instance.Info("Mass2", new { ScanRate = scanRate });
                if (!ScanMass(state, CreateMethod(Settings.Mass2, scanRate), SlowMass2, state.CheckCancellation))
                {
                    break;
                }
                updateGraph(1, SlowMass2);
                UpdateResult(Settings.Mass2, web, 2, scanRate);
                if (Done) return;

                // The fast-scan rate value is taken from the tune's Rf at Mass2, minus 2000.
                scanRate = tune.Rf(scanRate, Settings.Mass2) - 2000;

                if (i == 0)
                {
                    Log.Instance.Info("Fix", new
                    {
                        ighr = state.Msd.GetIghr(),
                        mcurr = state.Msd.GetMcurr()
                    });
                }

                Log.Instance.Info("Slope", new { scanRate = scanRate, MassRange = massRange, MassSlope = massSlope });

                //Fast speed M1
                Log.Instance.Info("FastMass1", new { ScanRate = scanRate });
                if (!ScanMass(state, CreateMethod(Settings.Mass1, scanRate), FastMass1, state.CheckCancellation))
                {
                    break;
                }
                updateGraph(2, FastMass1);
                if (Done) return;
                // calcR1 uses the slow measurement's mass, not the fast one's.
                var fastr1 = calcR1(scanRate, SlowMass1.Mass);
                UpdateResult(Settings.Mass1, web, 1, scanRate, fastr1, FastMass1.Mass);

                //Fast speed M2
                Log.Instance.Info("FastMass2", new { ScanRate = scanRate });
                if (!ScanMass(state, CreateMethod(Settings.Mass2, scanRate), FastMass2, state.CheckCancellation))
                {
                    break;
                }
                updateGraph(3, FastMass2);
                if (Done) return;
                var fastr2 = calcR1(scanRate, SlowMass2.Mass);
                UpdateResult(Settings.Mass2, web, 2, scanRate, fastr2, FastMass2.Mass);

                var r = calcR(scanRate, FastMass1.Mass, FastMass2.Mass);

                Log.Instance.Info(new
                {
                    SlowMass1 = SlowMass1.Mass,
                    SlowMass2 = SlowMass2.Mass,
                    SlowDelta1 = Settings.Mass1 - SlowMass1.Mass,
                    SlowDelta2 = SlowMass2.Mass - Settings.Mass2,
                    FastMass1 = FastMass1.Mass,
                    FastMass2 = FastMass2.Mass,
                    FastDelta1 = FastMass1.Mass - Settings.Mass1,
                    FastDelta2 = Settings.Mass2 - FastMass2.Mass,
                    ScanRate = scanRate,
                    r,
                    Fastr1 = fastr1,
                    Fastr2 = fastr2
                });

                // Convergence depends only on the slow measurements. Before leaving, both results
                // are recorded with the range ratio r.
                if ((System.Math.Abs(SlowMass1.Mass - Settings.Mass1) < Settings.MassDelta)
                    &&
                    (System.Math.Abs(SlowMass2.Mass - Settings.Mass2) < Settings.MassDelta))
                {
                    UpdateResult(Settings.Mass1, web, 1, scanRate, r, FastMass1.Mass);
                    UpdateResult(Settings.Mass2, web, 2, scanRate, r, FastMass2.Mass);
                    break;
                }

                // The three points given to Skew share one base of 48000 and step it by dk. The
                // returned m enters the slope correction below.
                var dk = 0.000002;

                var m = Skew(
                    Settings.Mass1 - 1,
                    48000,
                    Settings.Mass2 - 1,
                    48000 + dk,
                    Settings.Mass1 + 1,
                    48000 + dk * 2,
                    new
                    {
                        SlowMass1 = SlowMass1.Mass,
                        FastMass1 = FastMass1.Mass,
                        SlowMass2 = SlowMass2.Mass,
                        FastMass2 = FastMass2.Mass,
                    },
                    state.CheckCancellation);

                // Rate correction = slope × dk × (SlowMass1 - 1) / (1 - m), subtracted from the
                // rate value.
                var dr = (massSlope * dk * (SlowMass1.Mass - 1)) / (1d - m);
                Log.Instance.Info("DSlope", new { DSlope = dr, DK = dk, M = m });
                scanRate -= dr;

                var massScan = scanRate;
                // A fast range that is too narrow, with both ends inside the outer bounds, is
                // reduced by its range error dmr. A range that is too wide, with both ends
                // outside, is increased by it.
                if ((FastMass1.Mass > (Settings.Mass1 - Settings.MassDelta))
                    &&
                    (FastMass2.Mass < (Settings.Mass2 + Settings.MassDelta)))
                {
                    var dmr = (FastMass2.Mass - FastMass1.Mass) - (Settings.Mass2 - Settings.Mass1);
                    Log.Instance.Info("DMasRng", new { dMr = dmr });
                    massScan -= dmr;
                }
                if ((FastMass1.Mass < (Settings.Mass1 - Settings.MassDelta))
                    &&
                    (FastMass2.Mass > (Settings.Mass2 + Settings.MassDelta)))
                {
                    var dmr = (FastMass2.Mass - FastMass1.Mass) - (Settings.Mass2 - Settings.Mass1);
                    Log.Instance.Info("DMasRng", new { dMr = dmr });
                    massScan += dmr;
                }
                // Each end is then corrected separately: an M1 error by its full size and an M2
                // error by two thirds. For example, with FastMass1 at 68.80 against 68.99 ± 0.1,
                // only this branch applies and the value drops by 0.19.
                if (FastMass1.Mass < (Settings.Mass1 - Settings.MassDelta))
                {
                    var dm = Settings.Mass1 - FastMass1.Mass;
                    Log.Instance.Info("DM1", new { dM = dm });
                    massScan -= dm;
                }
                if (FastMass1.Mass > (Settings.Mass1 + Settings.MassDelta))
                {
                    var dm = FastMass1.Mass - Settings.Mass1;
                    Log.Instance.Info("DM1", new { dM = dm });
                    massScan += dm;
                }
                if (FastMass2.Mass < (Settings.Mass2 - Settings.MassDelta))
                {
                    var dm = Settings.Mass2 - FastMass2.Mass;
                    Log.Instance.Info("DM2", new { dM = dm });
                    massScan -= dm * 2 / 3;
                }
                if (FastMass2.Mass > (Settings.Mass2 + Settings.MassDelta))
                {
                    var dm = FastMass2.Mass - Settings.Mass2;
                    Log.Instance.Info("DM2", new { dM = dm });
                    massScan += dm * 2 / 3;
                }
                Log.Instance.Info("MassScan Result", new { OldScanRate = scanRate, NewScanRate = massScan });
                // The corrected value is used by the next pass's slow and fast scans.
                scanRate = massScan;
            }
        }
    }
}
