using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.A4MSD.Data;
using Rennodex.Msd.Communication.Web;

namespace Rennodex.Msd.Communication.Scanning
{
    /// <summary>
    /// A scan as it came from the detector: its readings (AdcValues), the intensities made of them (Values)
    /// spread evenly from MinMass to MaxMass, and where it stands in the method.
    /// </summary>
    public class ScanBuilded
    {
        public TimeSpan Time { get; set; }
        public int SegmentIndex { get; set; }
        public int ScanIndex { get; set; }
        public double MinMass { get; set; }
        public double MaxMass { get; set; }
        public bool IsSim { get; set; }
        public List<int> AdcValues { get; } = new List<int>();
        public List<double> Values { get; } = new List<double>();

        public ScanBuilded(double minMass, double maxMass, bool isSim = false)
        {
            MinMass = minMass;
            MaxMass = maxMass;
            IsSim = isSim;
        }

        public double SamplesPerMass
        {
            get { return MaxMass > MinMass ? Values.Count / (MaxMass - MinMass) : 0; }
        }

        public Func<double, double> ValuesIndexToMass
        {
            get
            {
                var minMass = MinMass;
                var samplesPerMass = SamplesPerMass;
                return index => samplesPerMass > 0 ? minMass + index / samplesPerMass : minMass;
            }
        }

        public double Tic
        {
            get { return Values.Sum(); }
        }

        /// <summary>
        /// One centroid for each peak (cut at the minima between peaks): the intensity-weighted mass and the top value.
        /// </summary>
        public IEnumerable<Centroid> Centroids
        {
            get
            {
                var toMass = ValuesIndexToMass;
                return CentroidInterval.Split(Values).Select(interval =>
                {
                    double sum = 0, weighted = 0, max = 0;
                    for (var i = interval.Index1; i <= interval.Index2; i++)
                    {
                        sum += Values[i];
                        weighted += Values[i] * toMass(i);
                        max = Math.Max(max, Values[i]);
                    }
                    return new Centroid(sum > 0 ? weighted / sum : toMass(interval.Index1), max);
                }).ToArray();
            }
        }

        public GraphSeq Intensities(uint color)
        {
            return Render.Intensities(this, color);
        }

        public void Clear()
        {
            Time = TimeSpan.Zero;
            SegmentIndex = 0;
            ScanIndex = 0;
            AdcValues.Clear();
            Values.Clear();
        }

        public ScanBuilded Clone()
        {
            var result = new ScanBuilded(MinMass, MaxMass, IsSim) { Time = Time, SegmentIndex = SegmentIndex, ScanIndex = ScanIndex };
            result.AdcValues.AddRange(AdcValues);
            result.Values.AddRange(Values);
            return result;
        }
    }

    /// <summary>
    /// A peak of a scan: its intensity-weighted mass and its top value.
    /// </summary>
    public struct Centroid
    {
        public readonly float Mass;
        public readonly float Value;

        public Centroid(double mass, double value)
        {
            Mass = (float)mass;
            Value = (float)value;
        }
    }

    public enum Spike3DFilterOp
    {
        None,
        And,
        Or,
    }
}
