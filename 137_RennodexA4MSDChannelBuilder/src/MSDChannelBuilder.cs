/*
 * Turns a stream of scans into named intensity channels. Rule definitions are converted into
 * builder rules numbered from 1, and Init stores them and starts an empty channel map. Process
 * offers each scan to every rule, and a rule that matches appends the summed intensity over its
 * mass ranges to the channel keyed by its id. Init must run before Process or Clear, because they
 * read the rule array and the channel map it creates. GetChannels then returns the channels that
 * hold at least two values.
 */
using Rennodex.A4MSD.ChannelBuilder.BuilderClasses;
using Rennodex.A4MSD.ChannelBuilder.RangeClasses;
using Rennodex.A4MSD.ChannelBuilder.RuleDefs;
using Rennodex.A4MSD.ChannelBuilder.Utils;
using Rennodex.A4MSD.Data.Scans;
using Rennodex.A4MSD.Model.Classes;
using Rennodex.A4MSD.Model.Classes.Modes;
using Rennodex.A4MSD.Model.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Range = Rennodex.A4MSD.ChannelBuilder.RangeClasses.Range;

namespace Rennodex.A4MSD.ChannelBuilder
{
    public class MSDChannelBuilder
    {
        /// <summary>
        /// Holds one channel per rule, keyed by the rule's Id. GetChannel creates each entry the
        /// first time a scan matches that rule.
        /// </summary>
        Dictionary<int, MSDChannel> _dicChannels;

        /// <summary>
        /// True once at least one rule has been stored by Init.
        /// </summary>
        public bool IsInit { get => _rules != null && _rules.Any(); }

        /// <summary>
        /// Only the RulesDefinition overload of Init sets this. Without it, GetNameByScanId returns
        /// null and classic channels are named from their ranges.
        /// </summary>
        A4MSDSettings _settings;
        BuilderRule[] _rules;

        /// <summary>
        /// When true, classic channels take their names from the scan setup in the settings,
        /// falling back to the range text.
        /// </summary>
        public bool GenerateChannelNameByClassicSettings { get; set; }

        /// <summary>
        /// Rules are added in a fixed order: classic, then ignore-segment, then china. That order
        /// decides their ids. A single classic definition can expand to zero or many rules, while
        /// each ignore-segment or china definition adds exactly one.
        /// </summary>
        public static BuilderRule[] ConvertToBuilderRules(RulesDefinition rulesDef, A4MSDSettings settings)
        {
            RuleDefinitonConverter converter = new RuleDefinitonConverter(settings);

            List<BuilderRule> builderRules = new List<BuilderRule>();

            if (rulesDef.ClassicRules != null)
            {
                foreach (var rule in rulesDef.ClassicRules)
                {
                    builderRules.AddRange(converter.Convert(rule));
                }
            }
            if (rulesDef.IgnoreSegments != null)
            {
                foreach (var rule in rulesDef.IgnoreSegments)
                {
                    builderRules.Add(converter.Convert(rule));
                }
            }
            if (rulesDef.ChinaRules != null)
            {
                foreach (var rule in rulesDef.ChinaRules)
                {
                    builderRules.Add(converter.Convert(rule));
                }
            }

            var rules = builderRules.ToArray();

            // Ids run from 1 in array order, so two classic rules followed by one china rule get
            // ids 1, 2 and 3.
            SetupIds(rules);

            return rules;
        }

        /// <summary>
        /// Overwrites any ids the rules already carry.
        /// </summary>
        static void SetupIds(BuilderRule[] rules)
        {
            int id = 1;

            foreach (BuilderRule rule in rules)
            {
                rule.Id = id++;
            }
        }

        public void Init(RulesDefinition rulesDef, A4MSDSettings settings)
        {
            _settings = settings;
            // The converted rules are numbered here and numbered again by the other Init, which
            // gives the same ids.
            Init(ConvertToBuilderRules(rulesDef, settings));
        }

        /// <summary>
        /// Replaces the rules and discards every channel built so far. Because channel keys are
        /// rule ids, numbering the rules here keeps each rule's channel separate.
        /// </summary>
        public void Init(params BuilderRule[] rules)
        {
            _rules = rules;

            _dicChannels = new Dictionary<int, MSDChannel>();

            SetupIds(rules);
        }

        /// <summary>
        /// The query is lazy, so CorrectFreq runs on each matching channel every time the result is
        /// enumerated. Channels with a single value are left out.
        /// </summary>
        public IEnumerable<MSDChannel> GetChannels(bool correctFreq)
        {
            return _dicChannels
                .Where(a => a.Value.Y.Count > 1) //we need more than 1 values
                .Select(a =>
                {
                    if (correctFreq) a.Value.CorrectFreq();
                    return a.Value;
                });
        }

        public void ProcessAll(IEnumerable<IScan> scans)
        {
            foreach (var scan in scans)
            {
                Process(scan);
            }
        }

        /// <summary>
        /// x is BeginTime divided by 60, so a BeginTime of 90 gives x = 1.5. Every rule sees every
        /// scan, so one scan can feed several channels.
        /// </summary>
        public void Process(IScan scan)
        {
            uint scanId = MSDHelper.GetScanId(scan);
            float x = scan.BeginTime / 60.0f;

            foreach (var rule in _rules)
            {
                switch (rule.RuleType)
                {
                    case RuleTypes.Classic:
                        ProcessClassic(scan, x, scanId, (ClassicRule)rule);
                        break;
                    case RuleTypes.IgnoreSegment:
                        ProcessIgnoreSegment(scan, x, scanId, (IgnoreSegmentRule)rule);
                        break;
                    case RuleTypes.China:
                        ProcessChina(scan, x, scanId, (ChinaRule)rule);
                        break;
                }
            }
        }
        /// <summary>
        /// For SIM scans each elementary mass is listed on its own. Otherwise each entry is shown
        /// as a low-high span, ordered with Min and Max, so entries (100, 50) and (200, 300) give
        /// "50-100, 200-300". An empty array returns null, which lets the caller fall back to the
        /// range text.
        /// </summary>
        string GetScanAsString(ElementaryScan[] scans, bool isSim)
        {
            var str = new System.Text.StringBuilder();
            if (isSim)
            {
                foreach (var ss in scans)
                {
                    str.Append(ss.Mass.ToString() + ", ");
                }
            }
            else
            {
                foreach (var sc in scans)
                {
                    double min = Math.Min(sc.Mass, sc.MassOrSimWidth);
                    double max = Math.Max(sc.Mass, sc.MassOrSimWidth);

                    str.Append(min.ToString() + "-" + max.ToString() + ", ");
                }
            }

            // Drops the trailing ", " left by the loop.
            if (str.Length >= 2)
                return str.ToString(0, str.Length - 2);
            return null;
        }

        /// <summary>
        /// Rebuilds each setup scan's id from the classic segments, compares it with scanId, and
        /// returns the matching scan's text. It returns null when nothing matches.
        /// </summary>
        string GetNameByScanId(uint scanId)
        {
            if (_settings == null)
            {
                return null;
            }
            uint currSegment = 0;

            foreach (Segment segment in _settings.ClassicMode.Segments)
            {
                // If the first segment starts after time 0, numbering starts at 1. Segments
                // starting at 0 and 5 are numbered 0 and 1, while segments starting at 2 and 5 are
                // numbered 1 and 2.
                if (currSegment == 0 && segment.BeginTime > 0)
                {
                    currSegment++;
                }

                uint numScanInSegment = 0;

                foreach (SetupScan sScan in segment.Scans)
                {
                    if (MSDHelper.GetScanId(currSegment, numScanInSegment) == scanId)
                    {
                        return this.GetScanAsString(sScan.ElementaryScans, sScan.Type == ScanType.Sim);
                    }
                    else
                    {
                        // Scan numbers advance by the count of elementary scans, so setup scans
                        // with 3 and 2 elementary scans get numbers 0 and 3.
                        numScanInSegment += (uint)sScan.ElementaryScans.Length;
                    }
                }

                currSegment++;
            }

            return null;
        }

        /// <summary>
        /// Only the scan whose id equals the rule's ScanId contributes. Name, ranges and scan id
        /// are set when the first value arrives. Classic channels keep no X list, only StartTime
        /// and EndTime.
        /// </summary>
        void ProcessClassic(IScan scan, double x, uint scanId, ClassicRule classicRule)
        {
            if (classicRule.ScanId != scanId)
                return;

            var channel = GetChannel(x, classicRule.Id, 1);

            if (channel.Y.Count == 0)
            {
                if (GenerateChannelNameByClassicSettings)
                {

                    var name = GetNameByScanId(scanId);
                    if (name == null)
                    {
                        name = RangeUtils.ToString(classicRule.Ranges);
                    }

                    channel.Name = name;
                }
                else
                {
                    channel.Name = RangeUtils.ToString(classicRule.Ranges);
                }

                channel.Ranges = classicRule.Ranges;
                channel.ScanIds.Add(classicRule.ScanId);
            }

            channel.Y.Add(GetValue(scan, classicRule.Ranges));
            channel.EndTime = x;
        }

        /// <summary>
        /// Matches on the scan's number within classic mode, whatever its segment. Because matching
        /// scans can come from different segments, the id and time of every scan are recorded.
        /// </summary>
        void ProcessIgnoreSegment(IScan scan, double x, uint scanId, IgnoreSegmentRule isRule)
        {
            if (isRule.NumScanInClassicMode != scan.NumScanInClassicMode)
                return;

            // Rule type codes passed to GetChannel are 1 for classic, 2 for ignore-segment and 3
            // for china.
            var channel = GetChannel(x, isRule.Id, 2);

            if (channel.Y.Count == 0)
            {
                // Only ignore-segment channels get an explicit X list, with one entry per value.
                channel.X = new List<double>(100);
                channel.Name = RangeUtils.ToString(isRule.Ranges);
                channel.Ranges = isRule.Ranges;
            }

            channel.ScanIds.Add(scanId);
            channel.Y.Add(GetValue(scan, isRule.Ranges));
            channel.X.Add(x);
            channel.EndTime = x;
        }

        /// <summary>
        /// The time window is inclusive at both ends and compares the raw BeginTime, not the
        /// divided x, with the rule's StartTime and EndTime. The scan number within classic mode
        /// must also match.
        /// </summary>
        void ProcessChina(IScan scan, double x, uint scanId, ChinaRule chinaRule)
        {
            if (!(
                chinaRule.StartTime <= scan.BeginTime &&
                scan.BeginTime <= chinaRule.EndTime &&
                chinaRule.NumScanInClassicMode == scan.NumScanInClassicMode))
            {
                return;
            }

            var channel = GetChannel(x, chinaRule.Id, 3);

            if (channel.Y.Count == 0)
            {
                channel.Name = chinaRule.Component.Name;
                channel.Component = chinaRule.Component;
                channel.Ranges = new Range[] { chinaRule.Range };
            }

            channel.ScanIds.Add(scanId);
            channel.Y.Add(GetValue(scan, chinaRule.Range));
            channel.EndTime = x;
        }

        /// <summary>
        /// Creates the channel on first use, with StartTime set to the x of the first matching scan
        /// and Freq set to 1. Later calls return the same instance and ignore x and ruleType.
        /// </summary>
        MSDChannel GetChannel(double x, int channelId, int ruleType)
        {
            if (!_dicChannels.TryGetValue(channelId, out MSDChannel msdChannel))
            {
                msdChannel = _dicChannels[channelId] = new MSDChannel
                {
                    RuleType = ruleType,
                    StartTime = x,
                    Id = channelId,
                    Y = new List<double>(100),
                    Freq = 1,
                    ScanIds = new HashSet<uint>()
                };
            }
            return msdChannel;
        }

        /// <summary>
        /// Sums intensities starting at the index that GetIndexByLowMass returns for range.Start,
        /// stopping at the first mass above range.End. Masses equal to End are included. The early
        /// break sums only one contiguous run, so it relies on ArX being in ascending order.
        /// </summary>
        double GetValue(IScan scan, Range range)
        {   
            int index = scan.GetIndexByLowMass(range.Start);

            double summ = 0;

            for (int i = index; i < scan.Count; i++)
            {
                if (scan.ArX[i] > range.End)
                {
                    break;
                }
                summ += scan.ArY[i];
            }
            return summ;
        }

        /// <summary>
        /// Sums several ranges in one pass, so ranges must be sorted and non-overlapping, as Zip
        /// returns them, and must hold at least one entry. For example, with ranges [10,20] and
        /// [30,40] and masses 15, 25, 35, 45: 15 is summed, 25 moves to the next range and is
        /// skipped, 35 is summed, and 45 ends the loop.
        /// </summary>
        double GetValue(IScan scan, Range[] ranges)
        {
            int index = scan.GetIndexByLowMass(ranges[0].Start);

            double summ = 0;

            int i = index;
            int j = 0;

            bool needValue = false;

            while (i < scan.Count)
            {
                if (needValue)
                {
                    // Skips points lying in the gap before the next range starts.
                    if (scan.ArX[i] < ranges[j].Start)
                    {
                        i++;
                        continue;
                    }
                    else
                    {
                        needValue = false;
                        // Re-examines the same point against the new range without advancing,
                        // since it may already lie beyond that range's end.
                        continue;
                    }
                }
                else
                {
                    if (scan.ArX[i] > ranges[j].End)
                    {
                        j++;
                        needValue = true;
                        if (j == ranges.Length)
                        {
                            break;
                        }
                        continue;
                    }
                }

                summ += scan.ArY[i];
                i++;
            }

            return summ;
        }

        /// <summary>
        /// Removes the channels but keeps the rules and settings.
        /// </summary>
        public void Clear()
        {
            _dicChannels.Clear();
        }
    }
}
