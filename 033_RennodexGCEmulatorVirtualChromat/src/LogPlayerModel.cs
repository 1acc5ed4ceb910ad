/*
 * Three plain property holders with no behaviour: a typed interval with an address and start and
 * end times, a sequenced timestamped text frame with a length, and an array of activity counts
 * anchored at a start time with a bucket width.
 */
using System;

namespace Rennodex.GCEmulator.VirtualChromatograph
{
    public class LogInterval
    {
        public string Type { get; set; }
        public string Ip { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
    }

    public class LogPlayerFrame
    {
        public long Seq { get; set; }
        public DateTime Time { get; set; }
        public int Length { get; set; }
        public string Text { get; set; }
    }

    public class LogPlayerActivity
    {
        public DateTime Start { get; set; }
        public double BucketSeconds { get; set; }
        public int[] Buckets { get; set; }
    }
}
