/*
 * Converts stored rule definitions into the builder rules that the channel builder runs. The
 * constructor numbers the classic segments in the order GetClassicSegments returns them and
 * precomputes the scan id of each setup scan. A classic definition is then expanded into one
 * ClassicRule per scan id across all segments, an ignore-segment definition becomes one rule keyed
 * by scan number, and a china definition becomes one rule for its component.
 */
using Rennodex.A4MSD.ChannelBuilder.BuilderClasses;
using Rennodex.A4MSD.ChannelBuilder.RangeClasses;
using Rennodex.A4MSD.ChannelBuilder.RuleDefs;
using Rennodex.A4MSD.Model.Classes;
using Rennodex.A4MSD.Model.Classes.Modes;
using Rennodex.A4MSD.Model.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using static Rennodex.A4MSD.Model.Utils.ModeConverter;
using static Rennodex.A4MSD.Model.Utils.MSDHelper;
using Range = Rennodex.A4MSD.ChannelBuilder.RangeClasses.Range;

namespace Rennodex.A4MSD.ChannelBuilder.Utils
{
    public class RuleDefinitonConverter
    {
        private readonly A4MSDSettings _settings;
        private readonly RuleSegment[] _segments;


        public RuleDefinitonConverter(A4MSDSettings settings)
        {
            _settings = settings;

            // A segment's position in this sequence, starting at 0, becomes its segment number.
            _segments = settings.GetClassicSegments(double.MaxValue)
                .Select((a, i) => new RuleSegment(a, (uint)i))
                .ToArray();
        }

        public RulesDefinition GetDefault(DeviceMethod method = null)
        {
            return RuleDefsUtils.Default(_settings, method);
        }

        public IEnumerable<BuilderRule> Convert(ClassicRuleDef classicDef)
        {
            // If the combined ranges are empty, this definition yields no rules.
            var massRanges = GetResult(classicDef);
            if (massRanges.Count > 0)
            {
                foreach (var segment in _segments)
                {
                    foreach (var scan in segment.ScanIds)
                    {
                        // Every rule produced from one definition shares the same range list
                        // instance.
                        yield return new ClassicRule(scan, massRanges);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the combined ranges are empty. ScanNumber is narrowed to short.
        /// </summary>
        public BuilderRule Convert(IgnoreSegmentRuleDef isRuleDef)
        {
            IList<Range> ranges = GetResult(isRuleDef);

            if (ranges.Count > 0)
            {
                return new IgnoreSegmentRule((short)isRuleDef.ScanNumber, ranges);
            }
            return null;
        }

        /// <summary>
        /// The range type follows the UseTik flag of the TSimChina mode settings, and the mass is
        /// the component's own mass.
        /// </summary>
        public BuilderRule Convert(ChinaRuleDef chinaRuleDef)
        {
            return new ChinaRule(
                chinaComponent: chinaRuleDef.Component,
                mass: chinaRuleDef.Component.Mass,
                rangeType: _settings.TSimChinaMode.UseTik ? TSimChinaRangeType.WithTik : TSimChinaRangeType.WithoutTik);
        }

        /// <summary>
        /// Also accepts IgnoreSegmentRuleDef, which derives from ClassicRuleDef.
        /// </summary>
        IList<Range> GetResult(ClassicRuleDef ruleDef)
        {
            return RangeUtils.GetResult(ruleDef.MainRanges, ruleDef.AdditionRanges, ruleDef.RangeOperation);
        }
    }

    /// <summary>
    /// Holds a segment and the first scan number of each of its setup scans. For example, setup
    /// scans with 2 and 3 elementary scans get scan numbers 0 and 2, each combined with the segment
    /// number by GetScanId.
    /// </summary>
    public class RuleSegment
    {
        public RuleSegment(Segment segment, uint numSegment)
        {
            Segment = segment;
            NumSegment = numSegment;

            uint scan = 0;

            List<uint> helpList = new List<uint>();

            foreach (SetupScan setupScan in segment.Scans)
            {
                helpList.Add(MSDHelper.GetScanId(numSegment, scan));
                scan += (uint)setupScan.ElementaryScans.Length;
            }
            ScanIds = helpList.ToArray();
        }
        public uint[] ScanIds { get; set; }

        public uint NumSegment { get; set; }

        public Segment Segment { get; private set; }
    }
}
