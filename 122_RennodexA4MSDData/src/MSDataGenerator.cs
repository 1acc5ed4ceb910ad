/*
 * Produces synthetic mass-spectrometer scans for a device method and hands them out in time order.
 * The constructor turns each device segment into a PlayerSegment. Segment times are scaled by 60,
 * and each segment is chained to start where the previous one ended. SetTime moves playback
 * forward; for each segment, one cycle at a time, it builds every scan of the cycle and raises
 * MsdScansBuilded with them. Each scan gets intensity values from a seeded Random, shaped into a
 * triangle over each unit of mass. The scan then keeps those profile values or reduces them to
 * centroids, each an intensity-weighted mean mass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.A4MSD.Model.Classes;

namespace Rennodex.A4MSD.Data
{
    #region Segment

    public class MSDataGenerator
    {
        #region Поля

        /// <summary>
        /// Last time passed to SetTime; a later call with a time at or below it emits nothing.
        /// </summary>
        private double _curTime;
        private double _totalTime;
        private readonly DeviceMethod _method;
        private readonly Random _random;

        #endregion

        public PlayerSegment[] Segments { get; set; }

        public MSDataGenerator(DeviceMethod deviceMethod)
        {
            // With a fixed seed, two generators built from the same method emit the same sequence
            // of values.
            _random = new Random(2102);

            // Segment begin times are also scaled by 60, so every time inside this class shares
            // one unit.
            _totalTime = deviceMethod.AnalysisTime * 60;
            _curTime = 0;
            _method = deviceMethod;

            var listPlayerSegments = new List<PlayerSegment>();
            for (var i = 0; i < deviceMethod.Segments.Length; i++)
            {
                var playerSegment = new PlayerSegment(deviceMethod.Segments[i]);
                listPlayerSegments.Add(playerSegment);
                if (i > 0)
                {
                    // Replaces the begin time the PlayerSegment constructor set. The previous
                    // EndTime is rounded up to whole cycles, so this start can be later than the
                    // configured one.
                    playerSegment.BeginTime = listPlayerSegments[i - 1].EndTime;
                }

                double endTime;
                if (i < deviceMethod.Segments.Length - 1)
                {
                    // Uses the next segment's configured begin time, not its chained one, so the
                    // span can come out shorter or even negative.
                    endTime = deviceMethod.Segments[i + 1].BeginTime * 60;
                }
                else
                {
                    // The last segment runs to the total time. If it begins at or after that time,
                    // it gets 60 units instead; a begin of 600 with a total of 600 ends at 660.
                    endTime = playerSegment.BeginTime >= _totalTime
                        ? playerSegment.BeginTime + 60
                        : _totalTime;
                }

                // Init rounds the span up to whole cycles, which sets this segment's EndTime for
                // the next one.
                playerSegment.Init(endTime);
            }

            Segments = listPlayerSegments.ToArray();
        }

        public void SetTime(double time)
        {
            // Playback only moves forward; repeated or earlier times are ignored.
            if (time <= _curTime)
            {
                return;
            }

            // Segments are drained one after another, each up to the requested time, so all of
            // segment 0's scans are emitted before any of segment 1's.
            for (ushort i = 0; i < Segments.Length; i++)
            {
                var playerSegment = Segments[i];

                // EmulateScans increments CurrentPosition, which moves CurrentTime forward and
                // ends this loop. An empty segment has Count 1 and yields an empty array, which
                // OnMSDScan drops.
                while (!playerSegment.IsFinished && playerSegment.CurrentTime < time)
                {
                    OnMSDScan(EmulateScans(playerSegment, i));
                }
            }

            _curTime = time;
        }

        private BuildedScan[] EmulateScans(PlayerSegment playerSegment, ushort numSegment)
        {
            var ret = new List<BuildedScan>();
            // Begin times inside a cycle add up ScanLength. A cycle starting at 120 with lengths
            // 0.5 and 1.0 gives scans at 120 and 120.5.
            var currentTime = playerSegment.CurrentTime;
            for (ushort i = 0; i < playerSegment.Scans.Length; i++)
            {
                var scan = playerSegment.Scans[i];
                var emulatedScan = EmulateScan(scan);
                emulatedScan.BeginTime = (float)currentTime;
                emulatedScan.NumSegment = numSegment;
                emulatedScan.NumScanInGroup = i;
                currentTime += scan.ScanLength;
                ret.Add(emulatedScan);
            }

            // This increment is what ends the while loop in SetTime.
            playerSegment.CurrentPosition++;
            return ret.ToArray();
        }

        private BuildedScan EmulateScan(DeviceScan scan)
        {
            // The mass range is rounded to whole units; a range from 50 to 550.4 gives 500.
            var width = (uint)Math.Round(scan.MaxMass - scan.MinMass);

            // по всем имеющимся исходным спектрам
            var spectrsCount = (int)Math.Ceiling(_method.SamplesPerMass);

            // наши спектры
            var vals = new double[width * spectrsCount];

            var currentMax = 0.0;
            var delta = 0.0;
            
            // Index of the triangle's peak within one unit-mass group; 10 samples per mass gives
            // 5.
            var half = (int)Math.Truncate(_method.SamplesPerMass / 2);
            // Phase of sample 0 within its group, taken from MinMass's fraction. With MinMass 50.3
            // and 10 samples per mass: (51 − 50.3 + 0.5) × 10 = 12, and 12 % 10 = 2.
            var start = (int)Math.Truncate((Math.Ceiling(scan.MinMass) - scan.MinMass + 0.5) * _method.SamplesPerMass) %
                        spectrsCount;
            for (var i = 0; i < vals.Length; i++)
            {
                var currentSpectrNumber = (i + start) % spectrsCount;
                // A new group starts whenever the sample number wraps to 0, and also at the very
                // first sample. It draws a fresh base of 0 to 100 and a fresh slope.
                if (currentSpectrNumber == 0 || i == 0)
                {
                    currentMax = _random.NextDouble() * 100;
                    delta = _random.NextDouble() * 1000000 / half;
                }

                // The index rises to the peak, then falls. With 10 samples and half 5, samples 0
                // to 9 get 0,1,2,3,4,5,3,2,1,0.
                var myIndex = currentSpectrNumber <= half
                    ? currentSpectrNumber
                    : spectrsCount - currentSpectrNumber - 1;
                vals[i] = myIndex * delta + currentMax;
            }

            // End mass of the sampled range, counted from MinMass. 5000 samples at 10 per mass
            // from 50 gives 550.
            var fullWidth = vals.Length / _method.SamplesPerMass + scan.MinMass;
            // Shifts the start by half the mismatch between sampled and requested end. With
            // MaxMass 550.4 and fullWidth 550, the start becomes 50.2.
            var startMass = scan.MinMass - (fullWidth - scan.MaxMass) / 2;

            var emulatedScan = new BuildedScan
            {
                SamplesPerMass = (float)_method.SamplesPerMass,
            };

            if (_method.IsCentroid)
            {
                Func<int, double> indexToMass = index => startMass + index / _method.SamplesPerMass;
                var centroids = new List<Centroid>();
                if (scan.IsSim)
                {
                    // A SIM scan collapses all samples into one centroid, and its value is divided
                    // by the full sample count.
                    centroids.Add(Calc(vals, 0, vals.Length, indexToMass, vals.Length));
                }
                else
                {
                    for (var i = 0; i < vals.Length; )
                    {
                        // The first chunk holds only spectrsCount − start samples, so later chunks
                        // line up where the sample number wraps to 0. With start 2 and 10 samples,
                        // the chunks are 0–7, then 8–17.
                        var startSpectrNumber = i == 0 ? spectrsCount - start : spectrsCount;
                        // Once width centroids exist, further chunks are skipped but i still moves
                        // on.
                        if (centroids.Count < width)
                        {
                            var centroid = Calc(vals, i, Math.Min(i + startSpectrNumber, vals.Length), indexToMass, spectrsCount);
                            centroids.Add(centroid);
                        }

                        i += startSpectrNumber;
                    }
                }

                emulatedScan.ArY = centroids.Select(a => a.Value).ToArray();
                emulatedScan.ArX = centroids.Select(a => a.Mass).ToArray();
            }
            else
            {
                // Profile scans leave ArX unset; a mass follows from StartMass and SamplesPerMass.
                emulatedScan.ArY = vals.Select(a => (float)a).ToArray();
            }

            emulatedScan.StartMass = (float)startMass;
            emulatedScan.EndMass = (float)fullWidth;
            return emulatedScan;
        }

        public event Action<BuildedScan[]> MsdScansBuilded;

        /// <summary>
        /// Nothing is raised without subscribers or when the array is null or empty, for example
        /// from a segment with no scans.
        /// </summary>
        private void OnMSDScan(BuildedScan[] scans)
        {
            var handler = MsdScansBuilded;
            if (handler == null || scans == null)
            {
                return;
            }

            if (!scans.Any())
            {
                return;
            }

            handler(scans);
        }

        /// <summary>
        /// Over the half-open range [index1, index2), mass is the intensity-weighted mean of
        /// indexToMass. Value is the summed intensity divided by samplesPerMass.
        /// </summary>
        internal static Centroid Calc(IList<double> values, int index1, int index2, Func<int, double> indexToMass,
            double samplesPerMass)
        {
            var sum1 = 0.0;
            var sum2 = 0.0;
            for (var j = index1; j < index2; j++)
            {
                sum1 += values[j] * indexToMass(j);
                sum2 += values[j];
            }

            return new Centroid((float)(sum1 / sum2), (float)(sum2 / samplesPerMass));
        }
    }
    
    #endregion

    #region Centroid

    /// <summary>
    /// Result of Calc. Note the constructor takes mass first, then value.
    /// </summary>
    internal class Centroid
    {
        public float Value { get; private set; }

        public float Mass { get; private set; }

        public Centroid(float mass, float value)
        {
            Mass = mass;
            Value = value;
        }
    }

    #endregion

    #region PlayerSegment

    /// <summary>
    /// Plays one device segment as repeated cycles through its scans, from BeginTime to EndTime.
    /// CurrentPosition counts the cycles already emitted.
    /// </summary>
    public class PlayerSegment
    {
        private readonly DeviceSegment _deviceSegment;

        public PlayerSegment(DeviceSegment deviceSegment)
        {
            _deviceSegment = deviceSegment;

            BeginTime = deviceSegment.BeginTime * 60;
            if (deviceSegment.Scans.Length == 0)
            {
                IsEmpty = true;
                return;
            }

            IsEmpty = false;
            // One cycle lasts as long as all its scans together.
            OneCircleTime = deviceSegment.Scans.Select(a => a.ScanLength).Sum();
        }

        public void Init(double endTime)
        {
            if (IsEmpty)
            {
                Count = 1;
                EndTime = endTime;
                // An empty segment is one cycle that fills the whole span.
                OneCircleTime = EndTime - BeginTime;
                return;
            }

            // The span is rounded up to whole cycles, with at least one. Begin 0, end 100 and
            // cycle 30 gives Count 4 and EndTime 120.
            Count = Math.Max(1, (uint)Math.Ceiling((endTime - BeginTime) / OneCircleTime));
            EndTime = OneCircleTime * Count + BeginTime;
        }

        #region Readonly Props

        public double BeginTime { get; set; }

        public double EndTime { get; private set; }

        public double OneCircleTime { get; private set; }

        public uint CurrentPosition { get; set; }

        public uint Count { get; set; }

        /// <summary>
        /// Done when exactly Count cycles have been emitted.
        /// </summary>
        public bool IsFinished => CurrentPosition == Count;

        public double CurrentTime => CurrentPosition * OneCircleTime + BeginTime;

        public bool IsEmpty { get; set; }

        public DeviceScan[] Scans => _deviceSegment.Scans;

        #endregion
    }

    #endregion

    #region BuildedScan

    /// <summary>
    /// One emitted scan. ArX is filled only for centroid scans.
    /// </summary>
    public class BuildedScan
    {
        public float BeginTime { get; set; }

        public float SamplesPerMass { get; set; }

        public ushort NumScanInGroup { get; set; }

        public ushort NumSegment { get; set; }

        public float StartMass { get; set; }

        public float EndMass { get; set; }

        public float[] ArY { get; set; }

        public float[] ArX { get; set; }
    }

    #endregion
}
