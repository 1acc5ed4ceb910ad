using System.Collections.Generic;
using Range = Rennodex.A4MSD.ChannelBuilder.RangeClasses.Range;

namespace Rennodex.A4MSD.ChannelBuilder.BuilderClasses
{
    /// <summary>
    /// One chromatogram channel built from MSD scans. Times are minutes; X is kept only where the
    /// points are not evenly spaced (IsFreqFloat).
    /// </summary>
    public class MSDChannel
    {
        public int Id { get; set; }

        /// <summary>
        /// One of the RuleTypes codes.
        /// </summary>
        public int RuleType { get; set; }

        public string Name { get; set; }

        public Range[] Ranges { get; set; }

        public ChinaComponent Component { get; set; }

        public HashSet<uint> ScanIds { get; set; }

        public List<double> X { get; set; }

        public List<double> Y { get; set; }

        public double StartTime { get; set; }

        public double EndTime { get; set; }

        /// <summary>
        /// Points per minute.
        /// </summary>
        public double Freq { get; set; }

        public bool IsFreqFloat => X != null;

        /// <summary>
        /// Frequency from the points taken between StartTime and EndTime; unchanged while they
        /// span no time.
        /// </summary>
        public void CorrectFreq()
        {
            if (Y != null && Y.Count > 1 && EndTime > StartTime)
            {
                Freq = (Y.Count - 1) / (EndTime - StartTime);
            }
        }
    }
}
