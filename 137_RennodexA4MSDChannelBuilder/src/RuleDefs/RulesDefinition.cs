using Rennodex.A4MSD.ChannelBuilder.BuilderClasses;
using Range = Rennodex.A4MSD.ChannelBuilder.RangeClasses.Range;

namespace Rennodex.A4MSD.ChannelBuilder.RuleDefs
{
    /// <summary>
    /// The channel rules of one MSD run; a null list means no rules of that kind.
    /// </summary>
    public class RulesDefinition
    {
        public ClassicRuleDef[] ClassicRules { get; set; }

        public IgnoreSegmentRuleDef[] IgnoreSegments { get; set; }

        public ChinaRuleDef[] ChinaRules { get; set; }
    }

    /// <summary>
    /// Channel summed over MainRanges combined with AdditionRanges by RangeOperation (RangeOperations codes).
    /// </summary>
    public class ClassicRuleDef
    {
        public Range[] MainRanges { get; set; }

        public Range[] AdditionRanges { get; set; }

        public int RangeOperation { get; set; }
    }

    /// <summary>
    /// Classic rule over the scan with this 1-based number in every segment.
    /// </summary>
    public class IgnoreSegmentRuleDef : ClassicRuleDef
    {
        public int ScanNumber { get; set; }
    }

    /// <summary>
    /// Channel of one component of the "China" SIM mode; ScanIds are the device scans built for it.
    /// </summary>
    public class ChinaRuleDef
    {
        public ChinaComponent Component { get; set; }

        public uint[] ScanIds { get; set; }
    }
}
