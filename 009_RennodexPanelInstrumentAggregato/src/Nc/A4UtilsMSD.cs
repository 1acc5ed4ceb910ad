/*
 * Converts a channel-builder RulesDefinition into the A4MS rule model used by the injection data.
 * The public ToA4MSRulesDefinition maps the classic, ignore-segment and china rule lists, and each
 * rule is passed through private extension helpers that map its ranges and component. Any null
 * collection becomes an empty array rather than null. Doubles that are infinite or NaN become null
 * through ToA4Double.
 */
using System;
using System.Linq;
using Analytic4.Model;
using Rennodex.A4MSD.ChannelBuilder.BuilderClasses;
using Rennodex.A4MSD.ChannelBuilder.RangeClasses;
using Rennodex.A4MSD.ChannelBuilder.RuleDefs;
using Range = Rennodex.A4MSD.ChannelBuilder.RangeClasses.Range;

namespace Rennodex.Panel.Instrument.Aggregator.Nc
{
    public static class A4UtilsMSD
    {
	    public static A4MSRulesDefinition ToA4MSRulesDefinition(this RulesDefinition rules)
	    {
		    return new A4MSRulesDefinition
		    {
			    classicRules = rules.ClassicRules == null
				    ? new A4MSClassicRuleDef[0]
				    : rules.ClassicRules.Select(a => a.ToA4MSClassicRuleDef()).ToArray(),
			    ignoreSegments = rules.IgnoreSegments == null
				    ? new A4MSIgnoreSegmentRuleDef[0]
				    : rules.IgnoreSegments.Select(a => a.ToA4MSIgnoreSegmentRuleDef()).ToArray(),
			    chinaRules = rules.ChinaRules == null
				    ? new A4MSChinaRuleDef[0]
				    : rules.ChinaRules.Select(a => a.ToA4MSChinaRuleDef()).ToArray(),
			};
	    }

	    private static A4MSClassicRuleDef ToA4MSClassicRuleDef(this ClassicRuleDef rule)
	    {
		    return new A4MSClassicRuleDef
		    {
			    rangeOperation = rule.RangeOperation,
			    mainRanges = rule.MainRanges.ToA4MSRanges(),
			    additionRanges = rule.AdditionRanges.ToA4MSRanges()
		    };
	    }

	    private static A4MSRange[] ToA4MSRanges(this Range[] ranges)
	    {
		    return ranges == null ? new A4MSRange[0] : ranges.Select(a => a.ToA4MSRange()).ToArray();
	    }

	    private static A4MSRange ToA4MSRange(this Range range)
	    {
		    var a4MsRange = new A4MSRange();
		    // Only a SingleMass carries a mass, so other range kinds leave mass unassigned; start
		    // and end are mapped for every range.
		    if (range is SingleMass singleMass)
			    a4MsRange.mass = singleMass.Mass.ToA4Double();
		    a4MsRange.start = range.Start.ToA4Double();
		    a4MsRange.end = range.End.ToA4Double();
		    return a4MsRange;
	    }

	    public static Nullable<double> ToA4Double(this double value)
	    {
		    // For example, 3.5 stays 3.5, while double.PositiveInfinity or double.NaN gives null.
		    return !double.IsInfinity(value) && !double.IsNaN(value) ? value : null;
	    }

	    private static A4MSIgnoreSegmentRuleDef ToA4MSIgnoreSegmentRuleDef(this IgnoreSegmentRuleDef rule)
	    {
		    return new A4MSIgnoreSegmentRuleDef
		    {
			    scanNumber = rule.ScanNumber,
			    rangeOperation = rule.RangeOperation,
			    mainRanges = rule.MainRanges.ToA4MSRanges(),
			    additionRanges = rule.AdditionRanges.ToA4MSRanges()
		    };
	    }

	    private static A4MSChinaRuleDef ToA4MSChinaRuleDef(this ChinaRuleDef rule)
	    {
		    return new A4MSChinaRuleDef
		    {
			    scanIds = rule.ScanIds == null ? new uint[0] : rule.ScanIds.ToArray(),
			    component = rule.Component.ToA4MSChinaComponent()
		    };
	    }

	    private static A4MSChinaComponent ToA4MSChinaComponent(this ChinaComponent component)
	    {
		    return new A4MSChinaComponent
		    {
			    name = component.Name,
			    mass = component.Mass.ToA4Double(),
			    retentionTime = component.RetentionTime.ToA4Double(),
			    windowWidth = component.WindowWidth.ToA4Double(),
			    supportMass = component.SupportMass == null ? new double[0] : component.SupportMass.ToArray()
		    };
	    }
	}
}
