/*
 * Scans a short window around each configured interval, discards the first repeat and sums the
 * peak heights of the remaining nine. It then scales each summed height by that interval's percent
 * relative to the first interval's percent. The method is sent with ten repeats, and the per-scan
 * callback counts repeats through ScanIndex 0. The final repeat also updates the graph and the
 * ScanBuilded property. Each interval's start mass and scaled value become one TuneInterval in
 * Result.
 */
using Rennodex.Msd.Communication;
using Rennodex.Msd.Communication.Frames;
using Rennodex.Msd.Communication.Helpers;
using Rennodex.Msd.Communication.Scanning;
using Rennodex.Msd.Communication.Web;
using System.Linq;

namespace Rennodex.Msd.AutoTune.Tunes
{
    public partial class IonRatioTune
    {
        protected override void Tune(QueueState state, IEvent web)
        {
            var intervals = Settings.Intervals;

            // Each segment holds exactly one scan, built in interval order, so ScanIndex in the
            // callback is also the interval index used for heights.
            var scan = new Scan(
                new Method
                {
                    Segments = intervals
                        .Select(GetMethodScan)
                        .Select(ms => new MethodSegment
                        {
                            Scans = { ms }
                        })
                        .ToList()
                },
                Settings.ScanRate);
            Log.Instance.Info(new
            {
                Intervals = intervals,
                Scan = scan
            });

            // Traced with NumRepeats 10: the first repeat drops count to 9 and is skipped by the
            // count > 8 test. The repeats that follow bring count to 8, 7, …, 0 and are summed,
            // which makes nine summed repeats.
            uint count = 10;
            var heights = new double[scan.Count];

            state.Msd.SendMethodAndScan(
                scan,
                state.Tune,
                state.Noise,
                writableMethod =>
                {
                    foreach (var segment in writableMethod.Segments)
                    {
                        segment.NumRepeats = count;
                    }
                },
                scanBuilded =>
                {
                    // count changes only when a new repeat starts at scan 0, so every scan within
                    // the same repeat sees the same value.
                    if (scanBuilded.ScanIndex == 0)
                        count--;

                    if (count > 8)
                    {
                        return;
                    }

                    // Adds the largest centroid value of this scan. FirstOrDefault yields 0 when
                    // the scan has no centroids.
                    heights[scanBuilded.ScanIndex] += scanBuilded.Centroids.Select(c => c.Value).OrderByDescending(v => v).FirstOrDefault();
                    
                    if (count > 0)
                    {
                        return;
                    }

                    // Only the last repeat, where count has reached 0, gets past this point, so
                    // the graph is drawn once per interval.
                    ScanBuilded = scanBuilded;

                    // The flag is false only for scan index 0.
                    web.UpdateGraph(
                        0,
                        scanBuilded.ScanIndex > 0,
                        Render.Intensities(scanBuilded, 255u));
                });

            var percents = intervals
                .Select(interval => interval.Percent)
                .ToList();
            var result = intervals
                .Select(interval => new TuneInterval
                {
                    Mass = interval.StartMass
                })
                .ToList();
            for (var i = 0; i < result.Count && i < heights.Length; i++)
            {
                // Value = heights[i] × percents[i] / percents[0]. With the default percents,
                // interval 0 keeps its sum, and interval 1's sum is multiplied by 100 / 1.1 ≈
                // 90.9.
                result[i].Value = heights[i] / percents[0] * percents[i];
            }
            Result = result;
        }
    }
}
