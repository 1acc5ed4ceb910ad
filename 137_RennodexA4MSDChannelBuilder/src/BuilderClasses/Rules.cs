using System.Collections.Generic;
using System.Linq;
using Range = Rennodex.A4MSD.ChannelBuilder.RangeClasses.Range;
using SingleMass = Rennodex.A4MSD.ChannelBuilder.RangeClasses.SingleMass;

namespace Rennodex.A4MSD.ChannelBuilder.BuilderClasses
{
    /// <summary>
    /// Sums the given ranges of the scan with one scan id.
    /// </summary>
    public class ClassicRule : BuilderRule
    {
        public ClassicRule(uint scanId, IEnumerable<Range> ranges)
        {
            RuleType = RuleTypes.Classic;
            ScanId = scanId;
            Ranges = ranges.ToArray();
        }

        public uint ScanId { get; private set; }

        public Range[] Ranges { get; private set; }
    }

    /// <summary>
    /// Sums the given ranges of the scan with this number in every segment.
    /// </summary>
    public class IgnoreSegmentRule : BuilderRule
    {
        public IgnoreSegmentRule(short numScanInClassicMode, IEnumerable<Range> ranges)
        {
            RuleType = RuleTypes.IgnoreSegment;
            NumScanInClassicMode = numScanInClassicMode;
            Ranges = ranges.ToArray();
        }

        public short NumScanInClassicMode { get; private set; }

        public Range[] Ranges { get; private set; }
    }

    /// <summary>
    /// Where a "China" segment's SIM scan stands: after the segment's TIC scan, or alone.
    /// The value is the scan's 1-based number in the segment.
    /// </summary>
    public enum TSimChinaRangeType : short
    {
        WithoutTik = 1,
        WithTik = 2
    }

    /// <summary>
    /// Takes one mass from the SIM scans inside the component's retention window. Times are seconds,
    /// as scan BeginTime is; the component's retention time and window are minutes.
    /// </summary>
    public class ChinaRule : BuilderRule
    {
        public ChinaRule(ChinaComponent chinaComponent, double mass, TSimChinaRangeType rangeType)
        {
            RuleType = RuleTypes.China;
            Component = chinaComponent;
            Range = new SingleMass(mass);
            NumScanInClassicMode = (short)rangeType;
            StartTime = (chinaComponent.RetentionTime - chinaComponent.WindowWidth / 2) * 60;
            EndTime = (chinaComponent.RetentionTime + chinaComponent.WindowWidth / 2) * 60;
        }

        public ChinaComponent Component { get; private set; }

        public Range Range { get; private set; }

        public short NumScanInClassicMode { get; private set; }

        public double StartTime { get; private set; }

        public double EndTime { get; private set; }
    }
}
