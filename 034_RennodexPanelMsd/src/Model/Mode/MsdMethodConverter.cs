/*
 * Converts MSD method settings between the UI model (UiMsdMethod), the archive packet
 * (MethodPacket with segments and scans) and the A4 device settings. ToOriginalMethodEx picks a
 * segment builder by CurrentScanMode: classic segments are copied field by field, while the mrm
 * and tsim modes cut the analysis time into segments at component window edges, fill each with TIC
 * and SIM scans, and record in an MrmWritable which component owns each scan id. A scan id packs
 * the segment index into the upper 16 bits and the scan's position into the lower 16, so every
 * step that merges, drops or moves scans (CheckMrmSegment, Unite) must remap the ids it
 * registered. Both packet writers also store the whole UI method as zipped JSON in Extra, which
 * ToUiMethod prefers when it reads a packet back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rennodex.Panel.MSD.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.MSD;
using Rennodex.Panel.MSD.Model;
using Rennodex.Panel.Common;
using ArchiveMethodSegment = Rennodex.Panel.MSD.MethodSegment;
using ArchiveMethodScan = Rennodex.Panel.MSD.MethodScan;
using Rennodex.Panel.Common.Helpers;
using Rennodex.A4MSD.Model.Classes;
using Rennodex.A4MSD.Model.Classes.Modes;
using Rennodex.Panel.MSD.Model.MRM;
using Constants = Rennodex.Panel.Common.Primitives.Constants.Constants;

namespace Rennodex.Panel.MSD.Model.Mode
{
    public static class MsdMethodConverter
	{
		/// <summary>
		/// Numbered from 1, so chrom, directInput and custom are 1, 2 and 3; ToA4Settings casts
		/// them to int for A4MSDSettings.AnalysisLengthType.
		/// </summary>
		private enum AnalysisLengthType
		{
			chrom = 1,
			directInput,
			custom
		}

		/// <summary>
		/// sim is 1 and range is 2; CreateA4MsdScan and CreateTSimChinaMode cast these to int for
		/// SetupScan.Type.
		/// </summary>
		private enum ScanType
		{
			sim = 1,
			range
		}

		/// <summary>
		/// Minimum gap in minutes between two segment boundaries in the mrm/tsim layout; it is
		/// compared with minute times in GetChinaSegments and is also sent to the device as
		/// TSimChinaMode.MinSegmentLength.
		/// </summary>
		public const double ChinaMinSegmentLength = 0.008;
        public const double MinScanLength = .002;
        public const double MaxScanLength = 300;

        public const double ChinaSimLength = .5;
        public const double simDiapasonDelta = .5;

        /// <summary>
        /// Fills target, or a new packet when target is null, from source.MsdMethod, builds
        /// Segments for the current scan mode and appends the serialized UI method. mrmWritable is
        /// non-null only for the mrm and tsim modes and carries the scan id to component map that
        /// matches the returned segments.
        /// </summary>
        public static MethodPacket ToOriginalMethodEx(this UiMsdMethod source, IMSDInstrument instrument, MethodPacket target, bool isTriple, out MrmWritable mrmWritable)
        {
            if (target == null)
            {
                target = new MethodPacket();
            }

            var method = source.MsdMethod;
            target.IonSourceTemperature = method.IonSourceTemperature;
            target.TransferLineTemperature = method.TransferLineTemperature;
            target.AnalysisTime10us = method.AnalysisTime10us;
            target.Ci = method.Ci;
            target.Q1Temperature = method.Q1Temperature;
            target.Q2Temperature = method.Q2Temperature;
            target.ScanFormat = method.ScanFormat;
            target.CalGasFlow = method.CalGasFlow;
            target.CcGasFlow = method.CcGasFlow;
            target.Segments = GetSegments(instrument, source, isTriple, out mrmWritable);

            var savedMethod = source.MsdMethod;
            // The full UI method, not only the fields copied above, goes into Extra as compressed
            // JSON so that ToUiMethod can restore it exactly.
            target.Extra = ZipHelper.Compress(Serializer.JsonSerializeToByteArray(
                new MsdMethodPackage()
                {
                    UISettings = source.JsonSerializeToString()
                }));
            source.MsdMethod = savedMethod;

            return target;
        }

        /// <summary>
        /// Dispatches on the scan mode string; an unknown mode yields null segments and leaves
        /// mrmWritable null. mrm and tsim share one builder and differ only in the isMrm flag.
        /// </summary>
        private static ArchiveMethodSegment[] GetSegments(IMSDInstrument instrument, UiMsdMethod source, bool isTriple, out MrmWritable mrmWritable)
        {
            mrmWritable = null;
            switch (source.CurrentScanMode)
            {
                case "standard":
                    return GetClassicSegments(source);
                case "mrm":
                    return GetChinaSegments(instrument, source, isTriple, true, out mrmWritable);
                case "tsim":
                    return GetChinaSegments(instrument, source, isTriple, false, out mrmWritable);
                case "tmrm":
                    return GetTMRMSegments(instrument, source, isTriple);
            }

            return null;
        }

        /// <summary>
        /// One archive segment per UI segment and one archive scan per UI scan, in the same order;
        /// null gain or emission current becomes 0, and an empty or null tune key becomes an empty
        /// byte array.
        /// </summary>
        private static ArchiveMethodSegment[] GetClassicSegments(UiMsdMethod source)
        {
            var list = new List<ArchiveMethodSegment>();

            foreach (var methodSegmentUi in source.MsdMethod.Segments)
            {
	            ArchiveMethodSegment segment = new ArchiveMethodSegment
	            {
		            BeginTime10us = methodSegmentUi.BeginTime10us,
		            DetectorGain = methodSegmentUi.DetectorGain ?? 0,
		            EmissionCurrent = methodSegmentUi.EmissionCurrent ?? 0,
		            IsCatodeOn = methodSegmentUi.IsCatodeOn,
		            ScanQ = methodSegmentUi.ScanQ
	            };
	            list.Add(segment);

                var scanList = new List<ArchiveMethodScan>();
                foreach (var methodScanUi in methodSegmentUi.Scans)
                {
	                ArchiveMethodScan scan = new ArchiveMethodScan()
	                {
		                CollisionEnergy = methodScanUi.CollisionEnergy,
		                Duration10us = methodScanUi.Duration10us,
		                IsSim = methodScanUi.IsSim,
		                MassesQ1 = methodScanUi.MassesQ1,
		                MassesQ2 = methodScanUi.MassesQ2,
		                TuneKey =
		                {
			                Bytes = string.IsNullOrEmpty(methodScanUi.TuneKey)
				                ? new byte[] { }
				                : Encoding.UTF8.GetBytes(methodScanUi.TuneKey)
		                },
		                ResolutionQ1 = methodScanUi.ResolutionQ1,
		                ResolutionQ2 = methodScanUi.ResolutionQ2,
		                IsIonGuideQ1 = methodScanUi.IsIonGuideQ1,
		                IsIonGuideQ2 = methodScanUi.IsIonGuideQ2
	                };
	                scanList.Add(scan);
                }

                segment.Scans = scanList.ToArray();
            }

            return list.ToArray();
        }

        private static ArchiveMethodSegment[] GetTMRMSegments(IMSDInstrument instrument, UiMsdMethod source, bool isTriple)
        {
            return Array.Empty<ArchiveMethodSegment>();
        }

        /// <summary>
        /// Builds the segment table for the mrm (isMrm true) and tsim modes. Component windows are
        /// turned into time boundaries, boundaries closer than ChinaMinSegmentLength are merged,
        /// each interval becomes a segment holding an optional TIC scan and one SIM scan per
        /// component mass, and the scan ids are registered in mrmWritable. Segments whose scans
        /// cannot fit in their time span are then merged with the next one until no merge happens.
        /// </summary>
        private static ArchiveMethodSegment[] GetChinaSegments(IMSDInstrument instrument, UiMsdMethod source, bool isTriple, bool isMrm, out MrmWritable mrmWritable)
        {
            mrmWritable = new MrmWritable() { IsQ3 = isMrm };
            var mrmScan = source.MrmScan;

            // Minutes, the same unit as the component window bounds and ChinaMinSegmentLength.
            var analysisLength = MsdTimeHelper.ToNormalTimeMinutes(source.MsdMethod.AnalysisTime10us);
            var segments = new List<ArchiveMethodSegment>();
            // Each component keeps its original list position i, passed into MrmComponentEx,
            // before the array is sorted by the start of its window.
            var comps = source.MrmScan.Components
                .Select((a, i) => new MrmComponentRange<MrmComponentEx>(new MrmComponentEx(a, i, isTriple)))
                .OrderBy(a => a.Min)
                .ToArray();

            var segmentsList = new List<Double>();

            var allMassStart = double.MaxValue;
            var allMassEnd = double.MinValue;

            // Time 0 is always a boundary, so the first segment starts at the beginning of the
            // analysis.
            segmentsList.Add(0);

            foreach (var comp in comps)
            {
                segmentsList.Add(comp.Min);
                segmentsList.Add(comp.Max);
                allMassStart = Math.Min(comp.Min, allMassStart);
                allMassEnd = Math.Min(comp.Max, allMassEnd);
            }

            // comX1 is the earlier of the first component start and the full ion current begin
            // time; with no begin time set it equals allMassStart.
            var comX1 = Math.Min(allMassStart, mrmScan.FullIonCurrentScanBeginTime ?? allMassStart);

            // A TIC start earlier than every component window becomes an extra boundary, giving a
            // segment that holds only the TIC scan.
            if (mrmScan.IsFullIonCurrent && comX1 < allMassStart)
                segmentsList.Add(comX1);

            // Adds the analysis length as a closing boundary when allMassEnd lies below it.
            if (allMassEnd < analysisLength)
                segmentsList.Add(analysisLength);

            // Distinct drops exact duplicates, such as two components starting at the same time,
            // before the near-duplicate filter below.
            var sortedTimes = segmentsList.Distinct().OrderBy(t => t).ToArray();
            segmentsList.Clear();
            int tsmin = 0;

            for (int i = 0; i < sortedTimes.Length; i++)
            {

                if (i == 0)
                    segmentsList.Add(sortedTimes[i]);
                else
                {
                    // Each time is compared with the last kept boundary, not with its direct
                    // neighbour. Example with times 0, 1.0, 1.005, 1.01 and a 0.008 limit: 1.0 is
                    // kept, 1.005 is dropped (0.005 from 1.0), 1.01 is kept (0.01 from 1.0).
                    if (sortedTimes[i] - sortedTimes[tsmin] > ChinaMinSegmentLength)
                    {
                        segmentsList.Add(sortedTimes[i]);
                        tsmin = i;
                    }
                }
            }

            // Each pair of neighbouring boundaries becomes one segment, so n boundaries give n - 1
            // segments and the last boundary only closes the last segment.
            for (int i = 0; i < segmentsList.Count - 1; i++)
            {
                var beginTime = segmentsList[i];
                var endTime = segmentsList[i + 1];
                // Passing false makes every segment start with the cathode off; after the loop the
                // cathode is switched on from the first segment that has scans.
                var segment = CreateSegment(source, beginTime, false, isTriple);
                segments.Add(segment);

                var scans = new List<ArchiveMethodScan>();
                // A new TIC clone per segment, so the reference comparisons with fullCurrentScan
                // below match only this segment's TIC.
                MethodScan fullCurrentScan = Clone(mrmScan.Scan, source);
                fullCurrentScan.IsTic = true;
                fullCurrentScan.Duration10us -=
                    MsdTimeHelper.FromSecondsTo10UsTime(GetScanDelay(instrument)); //лишняя задержка на последний таик
                // The TIC is placed only in segments that end after comX1.
                if (mrmScan.IsFullIonCurrent && (comX1 < endTime))
                    scans.Add(fullCurrentScan);
                for (var j = 0; j < comps.Length; j++)
                {
                    var comp = comps[j];
                    // Only components that IsIn accepts for this segment's bounds get scans here;
                    // a component spanning several segments is scanned in each.
                    if (!comp.IsIn(beginTime, endTime))
                        continue;

                    MrmWritableComponent writableComponent = null;
                    foreach (var writable in comp.Scans)
                    {
                        if (mrmWritable != null)
                        {
                            // One MrmWritableComponent per component name, reused across segments;
                            // a new one gets the next sequential Id, starting at 0.
                            writableComponent = mrmWritable.Components.FirstOrDefault(c => c.Name == writable.Component.Name);
                            if (writableComponent == null)
                            {
                                writableComponent = new MrmWritableComponent()
                                {
                                    Name = writable.Component.Name,
                                    Id = mrmWritable.Components.Count,
                                    RetentionTime = writable.RetentionTime,
                                    WindowWidth = writable.WindowWidth
                                };
                                mrmWritable.Components.Add(writableComponent);
                            }
                        }
                        for (var k = 0; k < writable.Scans.Length; k++)
                        {
                            var componentScan = writable.Scans[k];

                            var scan = new MethodScan()
                            {
                                CollisionEnergy = componentScan.CollisionEnergy ?? 0,
                                MassesQ1 = (isMrm == false && isTriple) ? new Range() { Max = 0, Min = 0 } : new Range() { Max = MassToRange(componentScan.MassQ1.Max), Min = MassToRange(componentScan.MassQ1.Min) },
                                MassesQ2 = isMrm == false ? new Range() { Max = MassToRange(componentScan.MassQ2.Min) + .5d, Min = MassToRange(componentScan.MassQ2.Min) - .5d } : new Range() { Max = MassToRange(componentScan.MassQ2.Max), Min = MassToRange(componentScan.MassQ2.Min) },
                                IsSim = true,
                                TuneKey = new Str() { Bytes = Encoding.UTF8.GetBytes(GetTuneKey(source, writable.Component.Polarity)) },
                                ResolutionQ1 = componentScan.ResolutionQ1,
                                ResolutionQ2 = componentScan.ResolutionQ2,
                                IsIonGuideQ1 = !isMrm
                            };
                            // With a writable component, AddScan appends without the
                            // near-duplicate check, so scans.Count - 1 below is the index of this
                            // scan.
                            AddScan(scans, scan, writableComponent != null);
                            if (writableComponent != null)
                            {
                                // Segment index in the upper 16 bits, scan position in the lower
                                // 16: segment 2, scan 3 gives 0x00020003 = 131075. A segment needs
                                // fewer than 65536 scans for the index to stay in its bits.
                                uint scanId = (((uint)(segments.Count - 1) << 16) | (uint)(scans.Count - 1));

                                writableComponent.Scans.Add(new MrmWritableScan()
                                {
                                    SegmentNumber = segments.Count - 1,
                                    NumberInSegment = scans.Count - 1,
                                    Masses = isTriple ? new Range() { Min = scan.MassesQ2.Min, Max = scan.MassesQ2.Max } : new Range() { Min = scan.MassesQ1.Min, Max = scan.MassesQ1.Max },
                                    Precursors = isTriple ? new Range() { Min = scan.MassesQ1.Min, Max = scan.MassesQ1.Max } : null,
                                    CollisionEnergy = scan.CollisionEnergy,
                                    MassNumber = k,
                                    Id = scanId
                                });
                                mrmWritable.AddComponentByScan(scanId, writableComponent);
                            }
                        }
                    }
                }


                // When the TIC is the only scan in a segment, a SIM clone of the base scan lasting
                // SIMScanDuration is added and registered as a fake scan, so that the segment
                // holds a SIM scan besides the TIC.
                if ((scans.Count == 1) && scans.All(s => s == fullCurrentScan) && mrmWritable != null)
                {
                    var fakeScan = Clone(mrmScan.Scan, source);
                    fakeScan.Duration10us = MsdTimeHelper.FromSecondsTo10UsTime(mrmScan.SIMScanDuration ?? 0);
                    scans.Add(fakeScan);

                    uint scanId = (((uint)(segments.Count - 1) << 16) | (uint)(scans.Count - 1));
                    mrmWritable.AddFakeScan(scanId);
                }

                segment.Scans = scans.ToArray();

                if (mrmWritable != null)
                    CheckMrmSegment(segment, segments.Count - 1, mrmWritable);
                else
                    segment.Scans = segment.Scans
                            .Where(s => s == fullCurrentScan)
                            .Concat(segment.Scans
                            .Where(s => s != fullCurrentScan).OrderBy(s => s.MassesQ1.Min))
                        .ToArray();

                // Only SIM scans share SIMScanDuration; the TIC keeps its own duration.
                var simScans = segment.Scans.Where(s => s != fullCurrentScan).ToArray();
                AlignTimes(simScans, mrmScan.SIMScanDuration ?? 0, GetScanDelay(instrument));
            }



            // SkipWhile passes over leading segments with no scans; the cathode is set on for the
            // first segment with scans and every segment after it, whether or not those have
            // scans.
            segments.SkipWhile(s => s.Scans == null || s.Scans.Length == 0).ProcessAll(s => s.IsCatodeOn = true);


            // Each pass merges overfull segments with the next one and reports whether anything
            // changed; passes repeat until a pass makes no change. A missing SIM duration is
            // passed as double.MaxValue.
            while (CheckSegmentsLength(segments, mrmScan.SIMScanDuration ??
                double.MaxValue, analysisLength, instrument, mrmWritable))

            { }
            return segments.ToArray();

        }

        /// <summary>
        /// Folds scans that MethodScanEqualizer puts in one group into the group's first scan, so
        /// one acquisition feeds several components. Removed scans' writable entries become copies
        /// of the main scan's entry keeping their own MassNumber, and are registered under the main
        /// id. If anything was removed, the remaining scans are renumbered to their new contiguous
        /// positions.
        /// </summary>
        private static void CheckMrmSegment(ArchiveMethodSegment methodSegment, int segIndex, MrmWritable mrmWritable)
        {
            var resultScans = methodSegment.Scans.ToList();
            // sourceScans keeps the order in which ids were assigned, while resultScans loses the
            // removed scans; positions in sourceScans give the old ids.
            var sourceScans = methodSegment.Scans.ToList();
            var scansGroups = MethodScanEqualizer.Group(methodSegment.Scans);
            var changed = false;
            foreach (var scansGroup in scansGroups)
            {
                if (scansGroup.Count < 2)
                    continue;
                changed = true;
                var mainScan = scansGroup[0];
                // The id is rebuilt from the untouched copy, which keeps the order used when the
                // ids were assigned.
                var mainScanId = (uint)(segIndex << 16 | sourceScans.IndexOf(mainScan));
                var mainComponents = mrmWritable[mainScanId];
                for (var si = 1; si < scansGroup.Count; si++)
                {
                    var scan = scansGroup[si];
                    uint scanId = (uint)(segIndex << 16) | (uint)sourceScans.IndexOf(scan);
                    var components = mrmWritable[scanId];
                    // A duplicate with no registered component, such as a fake scan, stays in the
                    // segment.
                    if (components == null || components.Count == 0)
                        continue;
                    resultScans.Remove(scan);
                    var writableScan = components[0].Scans.FirstOrDefault(s => s.Id == scanId);
                    if (writableScan != null)
                    {
                        var scanIndex = components[0].Scans.IndexOf(writableScan);
                        var newScan = new MrmWritableScan();
                        mainComponents[0].Scans.FirstOrDefault(s => s.Id == mainScanId).CopyTo(newScan);
                        newScan.MassNumber = writableScan.MassNumber;
                        components[0].Scans[scanIndex] = newScan;
                        mrmWritable.RemoveComponentByScan(scanId);
                        mrmWritable.AddComponentByScan(mainScanId, components[0]);
                    }
                }
            }
            methodSegment.Scans = resultScans.ToArray();
            if (changed)
            {
                // Positions after a removed scan move down, so every remaining scan's old id is
                // mapped to its new index; fake scans only move their id.
                for (var si = 0; si < resultScans.Count; si++)
                {
                    var scan = resultScans[si];
                    var oldScanId = (uint)((segIndex << 16) | sourceScans.IndexOf(scan));
                    var newScanId = (uint)((segIndex << 16) | si);
                    var components = mrmWritable[oldScanId];
                    if (components == null)
                    {
                        if (mrmWritable.IsFakeScan(oldScanId))
                        {
                            mrmWritable.RemoveFakeScan(oldScanId);
                            mrmWritable.AddFakeScan(newScanId);
                        }
                        continue;
                    }
                    mrmWritable.RemoveComponentByScan(oldScanId);
                    foreach (var component in components)
                    {
                        var writableScan = component.Scans.FirstOrDefault(s => s.Id == oldScanId);
                        writableScan.NumberInSegment = si;
                        writableScan.SegmentNumber = segIndex;
                        writableScan.Id = newScanId;
                        mrmWritable.AddComponentByScan(newScanId, component);
                    }
                }
            }
        }

        /// <summary>
        /// Runs CheckMrmSegment on every segment, passing the list position as the segment index
        /// used in the ids.
        /// </summary>
        private static void CheckMrmSegments(IList<ArchiveMethodSegment> segments, MrmWritable mrmWritable)
        {
            for (int i = 0; i < segments.Count; i++)
            {
                CheckMrmSegment(segments[i], i, mrmWritable);
            }
        }

        /// <summary>
        /// Clamps a mass to the range 1..1200 by default, e.g. 0.5 becomes 1 and 1500 becomes 1200.
        /// Double.CompareTo orders NaN below every number, so NaN becomes min.
        /// </summary>
        private static double MassToRange(double mass, double min = 1d, double max = 1200d)
        {
            if (mass.CompareTo(min) < 0)
                return min;
            if (mass.CompareTo(max) > 0)
                return max;
            return mass;
        }

        /// <summary>
        /// Builds a two character tune key, 'E' for EI or 'C' for CI followed by '+' for positive
        /// polarity and '-' for any other; other ionization types give null.
        /// </summary>
        private static string GetTuneKey(UiMsdMethod method, int polarity)
        {
            var p = polarity == Constants.Polarity.Positive ? "+" : "-";
            switch (method.IonizationType.Code)
            {
                case IonizationType.EII:
                    return "E" + p;
                case IonizationType.CII:
                    return "C" + p;
                default:
                    return null;
            }

        }

        /// <summary>
        /// One merge pass: for each segment with scans except the last, compares its time span up
        /// to the next segment's start with the total duration of its scans, both in minutes, and
        /// unites it with the next segment when the scans do not fit. Example: starts at 1.000 and
        /// 1.004 min give 0.004 min, and scans totalling 0.5 s = 0.0083 min do not fit, so the two
        /// merge.
        /// </summary>
        private static bool CheckSegmentsLength(List<ArchiveMethodSegment> segments, double simDuration, double analysisTime, IMSDInstrument instrument, MrmWritable mrmWritable)
        {
            var doChange = false;
            for (var i = 0; i < segments.Count - 1; i++)
            {
                var segment = segments[i];
                if (segment.Scans.Length == 0)
                    continue;
                var nextSegment = segments.Count > i + 1 ? segments[i + 1] : null;
                var beginTime = MsdTimeHelper.ToNormalTimeMinutes(segment.BeginTime10us);
                var nextTime = nextSegment != null ? MsdTimeHelper.ToNormalTimeMinutes(nextSegment.BeginTime10us) : analysisTime;
                var scansTime = segment.Scans.Sum(s => MsdTimeHelper.ToNormalTimeMinutes(s.Duration10us));
                var length = nextTime - beginTime;
                if (length < scansTime)
                {
                    // Unite removes segments[i + 1], so the loop continues on the shorter list and
                    // the merged segment is compared with its new neighbour on the next pass.
                    Unite(segments, segment, segments[i + 1], mrmWritable);
                    // Keeps one TIC at the front, then every SIM scan, and recomputes SIM
                    // durations for the larger scan count.
                    segment.Scans = segment.Scans.Where(s => s.IsTic).Take(1).Concat(segment.Scans.Where(s => !s.IsTic)).ToArray();
                    AlignTimes(segment.Scans.Where(s => !s.IsTic).ToArray(), simDuration, GetScanDelay(instrument));
                    doChange = true;
                }
            }
            return doChange;
        }

        /// <summary>
        /// Moves seg2's scans onto the end of seg1, skipping seg2's TIC when seg1 already has one,
        /// and removes seg2 from the list. With a writable map, moved scans get ids in seg1, and
        /// every later segment's ids move down one segment index.
        /// </summary>
        private static void Unite(List<ArchiveMethodSegment> segments, ArchiveMethodSegment seg1, ArchiveMethodSegment seg2, MrmWritable mrmWritable)
        {
            var targetScans = new List<ArchiveMethodScan>(seg1.Scans);
            var index1 = segments.IndexOf(seg1);
            var index2 = segments.IndexOf(seg2);

            for (uint i = 0; i < seg2.Scans.Length; i++)
            {
                var scan = seg2.Scans[i];
                if (scan.IsTic && targetScans.Any(s => s.IsTic))
                    continue;
                // When mrmWritable is null AddScan may drop a near-duplicate scan, but no ids are
                // tracked then, so the index below is not used.
                AddScan(targetScans, scan, mrmWritable != null);
                if (mrmWritable != null)
                {
                    // Ids in seg2 use its loop position i, which matches the position at which
                    // they were registered.
                    uint sourceScanId = ((uint)(index2) << 16) | i;
                    uint newScanId = ((uint)(index1) << 16) | (uint)(targetScans.Count - 1);
                    var components = mrmWritable[sourceScanId];
                    if (components == null)
                    {
                        if (mrmWritable.IsFakeScan(sourceScanId))
                        {
                            mrmWritable.RemoveFakeScan(sourceScanId);
                            mrmWritable.AddFakeScan(newScanId);
                        }
                        continue;
                    }

                    mrmWritable.RemoveComponentByScan(sourceScanId);
                    foreach (var component in components)
                    {
                        var writableScan = component.Scans.FirstOrDefault(s => s.Id == sourceScanId);
                        writableScan.NumberInSegment = targetScans.Count - 1;
                        writableScan.SegmentNumber = index1;
                        writableScan.Id = newScanId;
                        mrmWritable.AddComponentByScan(newScanId, component);
                    }
                }
            }
            if (mrmWritable != null)
            {
                // Runs in ascending order so that segment i moves into the slot i - 1 already
                // vacated, and before seg2 is removed, so i is still the old index.
                for (int i = index2 + 1; i < segments.Count; i++)
                {
                    var segment = segments[i];
                    for (uint j = 0; j < segment.Scans.Length; j++)
                    {
                        uint oldScanId = ((uint)(i) << 16) | j;
                        uint newScanId = ((uint)(i - 1) << 16) | j;
                        var components = mrmWritable[oldScanId];
                        if (components == null)
                        {
                            if (mrmWritable.IsFakeScan(oldScanId))
                            {
                                mrmWritable.RemoveFakeScan(oldScanId);
                                mrmWritable.AddFakeScan(newScanId);
                            }
                            continue;
                        }

                        mrmWritable.RemoveComponentByScan(oldScanId);
                        foreach (var component in components)
                        {
                            var writableScan = component.Scans.FirstOrDefault(s => s.Id == oldScanId);
                            writableScan.NumberInSegment = (int)j;
                            writableScan.SegmentNumber = i - 1;
                            writableScan.Id = newScanId;
                            mrmWritable.AddComponentByScan(newScanId, component);
                        }
                    }
                }
            }

            segments.Remove(seg2);
            seg1.Scans = targetScans.ToArray();
        }


        /// <param name="simDuration">длительность всех сканов, не считая таиков</param>
        /// <param name="scanDelay">задержка сканов</param>
        private static void AlignTimes(ArchiveMethodScan[] simScans, double simDuration, double scanDelay)
        {
            // Splits simDuration, in seconds, evenly over the scans after one scanDelay per scan.
            // Example: 0.5 s, 0.01 s delay and 4 scans give (0.5 - 0.04) / 4 = 0.115 s per scan.
            if (simScans.Length == 0)
                return;

            var analysisSimDuration = simDuration - (scanDelay * simScans.Length);

            var scanDuration = analysisSimDuration / simScans.Length; //длительность на скан

            simScans.ProcessAll(s =>
            {
                s.Duration10us = MsdTimeHelper.FromSecondsTo10UsTime(scanDuration);
            });
        }

        private static double GetScanDelay(IMSDInstrument instrument)
        {
            return instrument.ScanDelay;
        }

        /// <summary>
        /// The isMrm flag turns off de-duplication. Otherwise a scan is skipped when all four Q1
        /// and Q2 bounds are within 0.1 of an existing scan's, e.g. Q1 100.05 against 100.0 with
        /// equal Q2.
        /// </summary>
        private static void AddScan(ICollection<ArchiveMethodScan> scans, ArchiveMethodScan scan, bool isMrm)
        {
            if (!isMrm && scans.Any(s => Math.Abs(s.MassesQ1.Min - scan.MassesQ1.Min) < 0.1 &&
                                         Math.Abs(s.MassesQ2.Min - scan.MassesQ2.Min) < 0.1 &&
                                         Math.Abs(s.MassesQ1.Max - scan.MassesQ1.Max) < 0.1 &&
                                         Math.Abs(s.MassesQ2.Max - scan.MassesQ2.Max) < 0.1))
            {
                return;
            }

            scans.Add(scan);
        }

        /// <summary>
        /// Copies the base MRM scan into an archive scan; an empty tune key is replaced by the one
        /// GetTuneKey derives from the ionization type and the scan's polarity.
        /// </summary>
        private static ArchiveMethodScan Clone(MethodScanUi scan, UiMsdMethod method)
        {
            return new ArchiveMethodScan()
            {
                Duration10us = scan.Duration10us,
                CollisionEnergy = scan.CollisionEnergy,
                IsSim = scan.IsSim,
                MassesQ1 = scan.MassesQ1,
                MassesQ2 = scan.MassesQ2,
                IsIonGuideQ1 = scan.IsIonGuideQ1,
                IsIonGuideQ2 = scan.IsIonGuideQ2,
                TuneKey = { Bytes = Encoding.UTF8.GetBytes(!string.IsNullOrEmpty(scan.TuneKey) ? scan.TuneKey : GetTuneKey(method, scan.IonizationPolarity)) }
            };
        }

        /// <summary>
        /// Gain, emission current and cathode state come from the MrmScan settings rather than per
        /// segment; ScanQ is 2 for triple instruments and 1 otherwise.
        /// </summary>
        private static ArchiveMethodSegment CreateSegment(UiMsdMethod source, double beginTime, bool? isCatodeOn, bool isTriple)
        {
            return new ArchiveMethodSegment
            {
                BeginTime10us = MsdTimeHelper.FromMinutesTo10UsTime(beginTime),
                EmissionCurrent = source.MrmScan.EmissionCurrent ?? 0,
                DetectorGain = source.MrmScan.DetectorGain ?? 0,
                IsCatodeOn = isCatodeOn ?? source.MrmScan.IsCatodeOn,
                Scans = Array.Empty<ArchiveMethodScan>(),
                ScanQ = (byte)(isTriple ? 2 : 1)
            };
        }

        /// <summary>
        /// Appends value only when the list does not already hold it.
        /// </summary>
        private static void AddToList(List<double> list, double value)
        {
            if (list.Contains(value))
                return;
            list.Add(value);
        }

        /// <summary>
        /// Same header copy and classic segment copy as ToOriginalMethodEx, without dispatching on
        /// scan mode; ResolutionQ1 and ResolutionQ2 are not copied to the scans here.
        /// </summary>
        public static MethodPacket ToOriginalMethod(this UiMsdMethod source, MethodPacket target)
        {
            if (target == null)
            {
                target = new MethodPacket();
            }

            var method = source.MsdMethod;
            target.IonSourceTemperature = method.IonSourceTemperature;
            target.TransferLineTemperature = method.TransferLineTemperature;
            target.AnalysisTime10us = method.AnalysisTime10us;
            target.Ci = method.Ci;
            target.Q1Temperature = method.Q1Temperature;
            target.Q2Temperature = method.Q2Temperature;
            target.ScanFormat = method.ScanFormat;
            target.CalGasFlow = method.CalGasFlow;
            target.CcGasFlow = method.CcGasFlow;

            var segments = new List<ArchiveMethodSegment>();
            foreach (var methodSegmentUi in method.Segments)
            {
                var segment = new ArchiveMethodSegment
                {
                    BeginTime10us = methodSegmentUi.BeginTime10us,
                    DetectorGain = methodSegmentUi.DetectorGain ?? 0,
                    EmissionCurrent = methodSegmentUi.EmissionCurrent ?? 0,
                    IsCatodeOn = methodSegmentUi.IsCatodeOn,
                    ScanQ = methodSegmentUi.ScanQ
                };
                segments.Add(segment);

                var scans = new List<ArchiveMethodScan>();
                foreach (var methodScanUi in methodSegmentUi.Scans)
                {
                    var scan = new ArchiveMethodScan()
                    {
                        CollisionEnergy = methodScanUi.CollisionEnergy,
                        Duration10us = methodScanUi.Duration10us,
                        IsSim = methodScanUi.IsSim,
                        MassesQ1 = methodScanUi.MassesQ1,
                        MassesQ2 = methodScanUi.MassesQ2,
                        TuneKey = { Bytes = string.IsNullOrEmpty(methodScanUi.TuneKey) ? new byte[] { } : Encoding.UTF8.GetBytes(methodScanUi.TuneKey) },
                        IsIonGuideQ1 = methodScanUi.IsIonGuideQ1,
                        IsIonGuideQ2 = methodScanUi.IsIonGuideQ2
                    };
                    scans.Add(scan);
                }

                segment.Scans = scans.ToArray();
                target.Segments = segments.ToArray();
            }

            target.Extra = ZipHelper.Compress(Serializer.JsonSerializeToByteArray(
                new MsdMethodPackage()
                {
                    UISettings = source.JsonSerializeToString()
                }));
            return target;
        }

        /// <summary>
        /// Restores a UI method from a packet. The JSON stored in Extra is preferred and only
        /// AnalysisTime10us and Type are taken from the packet then; otherwise the UI method is
        /// rebuilt from the packet fields.
        /// </summary>
        public static UiMsdMethod ToUiMethod(this MethodPacket src, MSDType msdType, bool force = false)
        {
            UiMsdMethod method = null;
            if (src.Extra != null && src.Extra.Length > 0)
            {
                try
                {
                    var package = Serializer.JsonDeserializeFromByteArray<MsdMethodPackage>(ZipHelper.Decompress(src.Extra));
                    if (package != null)
                        method = Serializer.JsonDeserializeFromString<UiMsdMethod>(package.UISettings);
                }
                catch (Exception e)
                {
                    // A failed decompression or deserialization is logged and the rebuild path
                    // below is used instead.
                    Converter.Logger.EventsLogger.Error("MsdMethodConverter", e, "{1590cdaa-cd5d-4985-af68-4aec84c7dc75}",
                        Array.Empty<object>());
                }
            }

            if (method != null && method.MsdMethod != null)
            {
                method.MsdMethod.AnalysisTime10us = src.AnalysisTime10us;
                method.Type = msdType;
                return method;
            }

            // Covers both a missing UI method and a restored one without MsdMethod.
            method ??= new UiMsdMethod() { MsdMethod = new MethodUi(), Type = msdType };
            method.MsdMethod ??= new MethodUi();

            var mo = method.MsdMethod;
            mo.IonSourceTemperature = src.IonSourceTemperature;
            mo.TransferLineTemperature = src.TransferLineTemperature;
            mo.AnalysisTime10us = src.AnalysisTime10us;
            mo.Ci = src.Ci;    // Gas Reagent
            mo.Q1Temperature = src.Q1Temperature;
            mo.Q2Temperature = src.Q2Temperature;
            mo.ScanFormat = src.ScanFormat;
            mo.CalGasFlow = src.CalGasFlow;
            mo.CcGasFlow = src.CcGasFlow;

            var uiSegments = new List<MethodSegmentUi>();

            if (src.Segments != null)
            {
                foreach (var segment in src.Segments)
                {
                    var uiSegment = new MethodSegmentUi
                    {
                        BeginTime10us = segment.BeginTime10us,
                        DetectorGain = double.IsNormal(segment.DetectorGain) ? segment.DetectorGain : null,
                        EmissionCurrent = double.IsNormal(segment.EmissionCurrent) ? segment.EmissionCurrent : null,
                        IsCatodeOn = segment.IsCatodeOn,
                        ScanQ = segment.ScanQ,
                    };
                    uiSegments.Add(uiSegment);

                    var uiScans = new List<MethodScanUi>();
                    foreach (var scan in segment.Scans)
                    {
                        var uiScan = new MethodScanUi
                        {
                            CollisionEnergy = scan.CollisionEnergy,
                            Duration10us = scan.Duration10us,
                            IsSim = scan.IsSim,
                            MassesQ1 = scan.MassesQ1,
                            MassesQ2 = scan.MassesQ2,
                            TuneKey = Encoding.UTF8.GetString(scan.TuneKey.Bytes),
                            ResolutionQ1 = scan.ResolutionQ1,
                            ResolutionQ2 = scan.ResolutionQ2,
                            IsIonGuideQ1 = scan.IsIonGuideQ1,
                            IsIonGuideQ2 = scan.IsIonGuideQ2
                        };

                        uiScans.Add(uiScan);
                    }

                    uiSegment.Scans = uiScans.ToArray();
                    mo.Segments = uiSegments.ToArray();
                }
            }


            // A zero temperature is replaced by 125.
            if (mo.IonSourceTemperature == 0)
            {
                mo.IonSourceTemperature = 125d;
            }

            if (mo.TransferLineTemperature == 0)
            {
                mo.TransferLineTemperature = 125d;
            }

            return method;
        }


        //метод конвертирует внутренний формат в формат Атрибута для устройства
        public static A4MSDSettings ToA4Settings(this UiMsdMethod method, bool isTriple, bool isDirectInput)
        {
            // The device settings carry both modes: the one matching CurrentScanMode is filled and
            // the other gets an empty placeholder.
            var a4Method = new A4MSDSettings();

            var methodUi = method.MsdMethod;

            var isClassic =
                method.CurrentScanMode == "standard"; // two mods = classic (standard) and ES (is not classic)

            //analysis length
            a4Method.UserAnalysisLength = MsdTimeHelper.ToNormalTimeMinutes(methodUi.AnalysisTime10us);
            // Only chrom and custom are used here; custom applies whenever the analysis time is
            // not taken from the chromatograph.
            a4Method.AnalysisLengthType = method.IsChromAnalysisTime
                ? (int)AnalysisLengthType.chrom
                : (int)AnalysisLengthType.custom;

            //cal
            a4Method.CalibrationGasType = GetCalibrationGasType(methodUi.CalGasFlow);

            a4Method.GasReagentFlow = methodUi.Ci.Flow;    // type
            a4Method.GasReagentInlet = methodUi.Ci.Inlet;  // port
            a4Method.GasReagentType = methodUi.Ci.Gas;   // reagentType

            a4Method.IonSourceTemp = methodUi.IonSourceTemperature; //temperatures
            a4Method.TransferLineTemp = methodUi.TransferLineTemperature;

            a4Method.IsFastScan = false;

            // CI maps to 2 and EI to 1; any other ionization type also maps to 2.
            a4Method.IonizationType = method.IonizationType.Code == IonizationType.CII
                ? 2
                : method.IonizationType.Code == IonizationType.EII
                    ? 1
                    : 2;

            a4Method
                .ModeType = isClassic
                    ? Rennodex.A4MSD.Model.Classes.ModeType.TSim
                    : Rennodex.A4MSD.Model.Classes.ModeType.TSimChina; //if classic - default spot (sim), if not - china mode.
            if (isClassic)
            {
	            a4Method.TSimChinaMode = new TSimChinaMode()
	            {
		            Scans = Array.Empty<TSimChinaScan>(),
		            Tik = Array.Empty<SetupScan>()
	            };

                a4Method.ClassicMode = CreateA4MsdClassicMode(method);
            }
            else
            {
	            a4Method.ClassicMode = new ClassicMode()
	            {
		            RegistrationType =
			            GetMethodScanFormat(methodUi.ScanFormat),
		            Segments = Array.Empty<Segment>()
	            };

                a4Method.TSimChinaMode = CreateTSimChinaMode(method, isTriple);
            }

            // Without direct input a type 1 entry with no isotherms is sent.
            if (isDirectInput)
            {
                a4Method.DirectInput = method.DirectInput;
            }
            else
            {
                a4Method.DirectInput = new DirectInput()
                {
                    Type = 1,
                    Isoterms = Array.Empty<Isoterm>()
                };
            }

            return a4Method;
        }

        /// <summary>
        /// Converts one UI segment to an A4 segment; gain and emission current count as custom when
        /// their value is non-zero, with null treated as 0.
        /// </summary>
        public static Segment CreateA4MsdSegment(MethodSegmentUi segment)
        {
	        Segment a4Segment = new Segment
	        {
		        BeginTime = MsdTimeHelper.ToNormalTimeMinutes(segment.BeginTime10us),
		        Gain = segment.DetectorGain ?? 0,
		        IsCatodeOn = segment.IsCatodeOn,
		        IsCustomEmissionCurrent = Math.Abs(segment.EmissionCurrent ?? 0) > double.Epsilon,
		        IsCustomGain = Math.Abs(segment.DetectorGain ?? 0) > double.Epsilon,
		        EmissionCurrent = segment.EmissionCurrent ?? 0
	        };

	        var scans = new List<SetupScan>();
            foreach (var scan in segment.Scans)
            {
                scans.Add(CreateA4MsdScan(scan));
            }

            a4Segment.Scans = scans.ToArray();
            return a4Segment;
        }

        /// <summary>
        /// Converts one UI scan to an A4 scan with a single elementary scan; the duration goes from
        /// 10 µs units to seconds.
        /// </summary>
        public static SetupScan CreateA4MsdScan(MethodScanUi scan)
        {
	        SetupScan a4Scan = new SetupScan
	        {
		        Type = (int)(scan.IsSim ? ScanType.sim : ScanType.range),
		        PolarityType = (scan.IonizationPolarity == 0x2d ? PolarityType.Negative : PolarityType.Positive),
		        SettingsId = scan.TuneKey
	        };

	        var eScans = new List<ElementaryScan>
	        {
		        new ElementaryScan()
		        {
			        // A SIM window is sent as centre and width, e.g. Q1 99.5..100.5 gives mass 100
			        // and width 1; a range scan sends Q1 Min as the mass and Q1 Max in the width
			        // field.
			        Mass = scan.IsSim
				        ? (scan.MassesQ1.Max + scan.MassesQ1.Min) / 2
				        : scan.MassesQ1.Min,
			        MassOrSimWidth = scan.IsSim
				        ? scan.MassesQ1.Max - scan.MassesQ1.Min
				        : scan.MassesQ1.Max,
			        ScanLength = MsdTimeHelper.ToNormalTimeSeconds(scan.Duration10us)
		        }
	        };

	        a4Scan.ElementaryScans = eScans.ToArray();

            return a4Scan;
        }

        /// <summary>
        /// Takes RegistrationType from the method's scan format and converts every UI segment in
        /// order.
        /// </summary>
        private static ClassicMode CreateA4MsdClassicMode(UiMsdMethod method)
        {
            var classicMode = new ClassicMode();
            var segments = new List<Segment>();
            classicMode.RegistrationType = GetMethodScanFormat(method.MsdMethod.ScanFormat);
            foreach (var methodSegmentUi in method.MsdMethod.Segments)
            {
                segments.Add(CreateA4MsdSegment(methodSegmentUi));
            }

            classicMode.Segments = segments.ToArray();

            return classicMode;
        }

        /// <summary>
        /// Describes the mrm/tsim layout to the device as settings: one TIC scan plus one entry per
        /// component with its masses, retention time and window width, leaving segmentation to the
        /// device with the same minimum segment length.
        /// </summary>
        public static TSimChinaMode CreateTSimChinaMode(UiMsdMethod method, bool isTriple)
        {
            var mrmScan = method.MrmScan;

            var tsimChina = new TSimChinaMode()
            {
                EmissionCurrent = mrmScan.EmissionCurrent ?? 0,
                Gain = mrmScan.DetectorGain ?? 0,
                IsCatodeOn = mrmScan.IsCatodeOn,
                IsCustomEmissionCurrent = Math.Abs(mrmScan.EmissionCurrent ?? 0) > double.Epsilon,
                IsCustomGain = Math.Abs(mrmScan.DetectorGain ?? 0) > double.Epsilon,
                MinSegmentLength = ChinaMinSegmentLength,
                SimLength = method.MrmScan.SIMScanDuration ?? 0,
                Tik = Array.Empty<SetupScan>()
            };

            var tik = new SetupScan
            {
                PolarityType = mrmScan.Scan.IonizationPolarity == Constants.Polarity.Negative
                    ? 0
                    : PolarityType.Positive,
                ElementaryScans = new[]
                {
                    new ElementaryScan()
                    {
                        // Triple instruments take the TIC range from Q2, single quadrupoles from
                        // Q1; Min is sent as the mass and Max in the width field, as for range
                        // scans.
                        Mass = isTriple ? method.MrmScan.Scan.MassesQ2.Min : method.MrmScan.Scan.MassesQ1.Min,
                        MassOrSimWidth =
                            isTriple ? method.MrmScan.Scan.MassesQ2.Max : method.MrmScan.Scan.MassesQ1.Max,
                        ScanLength = MsdTimeHelper.ToNormalTimeSeconds(method.MrmScan.Scan.Duration10us)
                    }
                },
                Type = (int)ScanType.range
            };
            tsimChina.Tik = new[] {tik};//раньше - зависело от переключателя, но мы сказали - пусть всегда будет!
            // The TIC scan is always sent; UseTik tells whether it is used.
            tsimChina.UseTik = method.MrmScan.IsFullIonCurrent;

            var scans = new List<TSimChinaScan>();
            foreach (var comp in mrmScan.Components)
            {
                var c = new TSimChinaScan();

                var masses = new List<double>();
                foreach (var scan in comp.Scans)
                {
                    // Each component mass is the upper bound of Q2 on triple instruments and of Q1
                    // otherwise.
                    masses.Add(isTriple ? scan.MassQ2.Max : scan.MassQ1.Max);
                }

                c.Masses = masses.ToArray();
                c.Name = comp.Name;
                c.RetentionTime = comp.RetentionTime;
                c.WindowWidth = comp.WindowWidth;
                scans.Add(c);
            }

            tsimChina.Scans = scans.ToArray();

            return tsimChina;
        }

        /// <summary>
        /// Scan formats 0 and 1 map to profile, 2 and 3 to centroid; any other value gives 0.
        /// </summary>
        private static int GetMethodScanFormat(byte format)
        {
            switch (format)
            {
                case 0:
                case 1:
                    return RegistrationType.Profile;
                case 2:
                case 3:
                    return RegistrationType.Centroid;
            }

            return 0;
        }

        /// <summary>
        /// Flows 0, 1 and 2 map to off, small and big calibration gas flow; any other value gives
        /// 0.
        /// </summary>
        private static int GetCalibrationGasType(byte calGasFlow)
        {
            switch (calGasFlow)
            {
                case 0: return CalibrationGasType.Off;
                case 1: return CalibrationGasType.SmallFlow;
                case 2: return CalibrationGasType.BigFlow;
            }

            return 0;
        }

        /// <summary>
        /// Returns, for each segment and scan position, the id built by GetScanId, so ids[s][k] is
        /// the id of scan k in segment s.
        /// </summary>
        public static uint[][] CreateMatchingIds(ArchiveMethodSegment[] segments)
        {
            var ids = new uint[segments.Length][];
            for (uint si = 0; si < segments.Length; si++)
            {
                var seg = segments[si];
                var arr = new uint[seg.Scans.Length];
                ids[si] = arr;
                for (uint sci = 0; sci < seg.Scans.Length; sci++)
                {
                    arr[sci] = GetScanId(si, sci);
                }
            }

            return ids;
        }

        /// <summary>
        /// Example: segment 1, scan 5 gives 0x00010005 = 65541; both parts must fit in 16 bits.
        /// </summary>
        public static uint GetScanId(uint segmentNum, uint scanNumInGroup) => (segmentNum << 16) | scanNumInGroup;

        /// <summary>
        /// Builds the A4 settings without direct input and reads the matching ids from the device
        /// method that MSDSettingsHelper derives from them.
        /// </summary>
        public static uint[][] GenerateMatchingIds(UiMsdMethod method, bool isTriple)
        {
            var a4 = Rennodex.A4MSD.Model.Utils.MSDSettingsHelper.ToDeviceMethod(method.ToA4Settings(isTriple, false));
            return a4.MatchingIds;
        }
    }
}
