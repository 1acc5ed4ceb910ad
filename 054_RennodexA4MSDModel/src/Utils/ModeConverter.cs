/*
 * Turns acquisition settings into a time-ordered array of Segment objects, each with a begin time,
 * cathode, emission and gain settings, and a list of setup scans. The settings entry point picks a
 * builder by ModeType. The classic builder copies segments as they are. The TSim builder groups
 * overlapping windows into segments and fills the gaps with empty, cathode-off segments. The China
 * builder cuts the time axis at every window edge and merges all masses active in each slice into
 * one scan. Cloned scans and China scans are SetupScanEx objects that carry the indexes of their
 * source scans, and old-version merging combines those indexes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.A4MSD.Model.Classes;
using Rennodex.A4MSD.Model.Classes.Modes;

namespace Rennodex.A4MSD.Model.Utils
{
    /// <summary>Конвертер режимов.</summary>
    public static class ModeConverter
    {
        /// <summary>Погрешность длины скана.</summary>
        public const double ScanLengthError = 1e-6;

        /// <summary>Преобразование режимов.</summary>
        public static Segment[] GetClassicSegments(this A4MSDSettings settings, double analysisTime = double.MaxValue, Func<ScanConvertParam, double> scanLengthConverter = null)
        {
            // Mode types 1 and 2 both go through the classic builder. Type 3 uses the China
            // builder with the settings' version, ionization and fast-scan flags, and any other
            // value throws MSDException.
            switch (settings.ModeType)
            {
                case 1:
                    return GetClassicSegments(settings.ClassicMode);
                case 2:
                    return GetClassicSegments(settings.ClassicMode);
                case 3:
                    return GetClassicSegments(settings.OldVersion, settings.TSimChinaMode, settings.IonizationType, settings.IsFastScan, analysisTime, scanLengthConverter);
                default:
                    throw new MSDException("Неизвестный тип режима");
            }
        }

        /// <summary>
        /// Returns a SetupScanEx rather than a plain SetupScan so the copy can carry
        /// OriginalScanIndexes, starting with the single index passed in. Elementary scans are
        /// copied as new objects, so later length changes leave the source untouched.
        /// </summary>
        private static SetupScan Clone(SetupScan scan, int originalScanIndex)
        {
            return new SetupScanEx
            {
                Type = scan.Type,
                ElementaryScans = Clone(scan.ElementaryScans),
                Name = scan.Name,
                PolarityType = scan.PolarityType,
                SettingsId = scan.SettingsId,
                OriginalScanIndexes = new List<int> { originalScanIndex }
            };
        }

        private static ElementaryScan[] Clone(IEnumerable<ElementaryScan> elScans)
        {
            // Only Mass, MassOrSimWidth and ScanLength are carried over into each new
            // ElementaryScan.
            return elScans.Select(elScan => new ElementaryScan
            {
                Mass = elScan.Mass,
                MassOrSimWidth = elScan.MassOrSimWidth,
                ScanLength = elScan.ScanLength
            }).ToArray();
        }

        /// <summary>Преобразование режимов.</summary>
        public static Segment[] GetClassicSegments(ClassicMode classicMode)
        {
            var result = new List<Segment>();

            // When the first segment starts after time 0, an empty cathode-off segment is put at 0
            // so the result covers the run from its start. An empty segment list yields an empty
            // array.
            if (classicMode.Segments.Any() && (classicMode.Segments[0].BeginTime > 0))
            {
                result.Add(CreateSegment(classicMode.Segments[0], 0, false));
            }

            // scanIndex runs across all segments, not per segment: with two segments of 2 and 3
            // scans, the clones get indexes 0, 1 and then 2, 3, 4.
            var scanIndex = 0;

            foreach (var classicSegment in classicMode.Segments)
            {
                var resultSegment = CreateSegment(classicSegment, classicSegment.BeginTime, classicSegment.IsCatodeOn);

                // The increment runs inside the lambda as ToArray enumerates, so indexes follow
                // the order of the scans within the segment.
                resultSegment.Scans = classicSegment.Scans.Select(a => Clone(a, scanIndex++)).ToArray();

                result.Add(resultSegment);
            }

            return result.ToArray();
        }

        /// <summary>Преобразование режимов.</summary>
        public static Segment[] GetClassicSegments(TSimMode simMode, int ionizationType, double analysisTime = double.MaxValue)
        {
            var result = new List<Segment>();

            var rangeList = new List<RangeSim<TSimScan>>();

            // Windows are taken in order of their start. Each one is folded into the first
            // existing range it touches, or else becomes a new range, so overlapping windows share
            // one segment.
            foreach (var rangeSim in simMode.Scans.Select(a => new RangeSim<TSimScan>(a)).OrderBy(a => a.Min))
            {
                var exist = rangeList.FirstOrDefault(a => a.IsIntersect(rangeSim));

                if (exist == null)
                {
                    rangeList.Add(rangeSim);
                    continue;
                }

                exist.Combine(rangeSim);
            }

            var lastPoint = 0.0;

            foreach (var range in rangeList)
            {
                // Each range becomes a segment starting at its Min, with the mode's own cathode
                // setting.
                var resultSegment = CreateSegment(simMode, range.Min);

                var setupScans = new List<SetupScan>();

                for (var i = 0; i < range.Scans.Count; i++)
                {
                    var tSimScan = range.Scans[i];

                    // Every scan built here gets Type 1, and ConvertFromTSim sets each elementary
                    // width to 1.
                    var setupScan = new SetupScan {Type = 1};

                    setupScan.PolarityType = MSDHelper.GetPolarityType(ionizationType, tSimScan.PolarityType);
                    setupScan.Name = tSimScan.Name;
                    setupScan.SettingsId = tSimScan.SettingsId;
                    setupScan.ElementaryScans = ConvertFromTSim(tSimScan.ElementaryScans);

                    setupScans.Add(setupScan);
                }

                // A gap between the previous range's end and this range's start is filled by an
                // empty cathode-off segment at lastPoint. For ranges [2, 4] and [6, 8], this
                // inserts one segment at 0 and one at 4.
                if (lastPoint < resultSegment.BeginTime)
                {
                    result.Add(CreateSegment(simMode, lastPoint, false));
                }

                resultSegment.Scans = setupScans.ToArray();

                result.Add(resultSegment);

                lastPoint = range.Max;
            }

            // With the default analysisTime of double.MaxValue, a trailing empty segment always
            // follows the last range. For ranges ending at 8 and analysisTime 10, it begins at 8.
            if (lastPoint < analysisTime)
            {
                result.Add(CreateSegment(simMode, lastPoint, false));
            }

            return result.OrderBy(a => a.BeginTime).ToArray();
        }

        private static ElementaryScan[] ConvertFromTSim(ElementaryScan[] scans)
        {
            // A null list of elementary scans gives an empty array instead of failing in Select.
            if (scans == null)
            {
                return new ElementaryScan[0];
            }

            return scans.Select(a => new ElementaryScan
            {
                Mass = a.Mass,
                MassOrSimWidth = 1,
                ScanLength = a.ScanLength
            }).ToArray();
        }

        /// <summary>Преобразование режимов.</summary>
        public static Segment[] GetClassicSegments(bool oldVersion, TSimChinaMode simChina, int ionizationType, bool isFastScan, double analysisTime = double.MaxValue, Func<ScanConvertParam, double> scanLengthConverter = null)
        {
            // pointSet collects the distinct cut points of the time axis, and each pair of
            // consecutive kept points later bounds one segment.
            var pointSet = new List<double>();

            var lastPoint = 0.0;
            var firstPoint = double.MaxValue;

            // Each China scan is wrapped with its position in simChina.Scans, which later ends up
            // in OriginalScanIndexes. Unlike the TSim builder, this builder does not merge
            // windows.
            var rangeList = simChina.Scans.Select((a, i) => new RangeSim<TSimChinaScanEx>(new TSimChinaScanEx(a, i))).OrderBy(a => a.Min).ToArray();

            foreach (var range in rangeList)
            {
                AddToList(pointSet, range.Min);
                AddToList(pointSet, range.Max);

                lastPoint = Math.Max(range.Max, lastPoint);
                firstPoint = Math.Min(range.Min, firstPoint);
            }

            // Tik scans are numbered after all China scans, so with 5 China scans the tik clones
            // get indexes 5, 6 and so on.
            var startTickIndex = simChina.Scans.Length;

            // tikInSegment is the earlier of the first window start and TikTime. With no scans,
            // firstPoint stays double.MaxValue.
            var tikInSegment = simChina.TikTime.HasValue ? Math.Min(firstPoint, simChina.TikTime.Value) : firstPoint;

            AddToList(pointSet, 0);

            // analysisTime is a cut point only when it lies past the last window end. Otherwise
            // the last window end closes the final segment.
            if (lastPoint < analysisTime)
            {
                AddToList(pointSet, analysisTime);
            }

            if (simChina.UseTik && simChina.TikTime.HasValue)
            {
                AddToList(pointSet, tikInSegment);
            }

            var points = pointSet.OrderBy(a => a).ToArray();

            pointSet.Clear();

            var lastIdx = 0;

            // Points closer than MinSegmentLength to the last kept point are dropped, and the
            // first point is always kept. With MinSegmentLength 0.1, the points 0, 1, 1.05, 3
            // become 0, 1, 3. The test is strict, so a gap exactly equal to MinSegmentLength is
            // dropped too.
            for (var i = 0; i < points.Length; i++)
            {
                if (i == 0)
                {
                    pointSet.Add(points[i]);
                }
                else if (points[i] - points[lastIdx] > simChina.MinSegmentLength)
                {
                    pointSet.Add(points[i]);

                    lastIdx = i;
                }
            }

            var result = new List<Segment>();

            // One segment is made per pair of neighbouring points, so n kept points give n - 1
            // segments, and the last point only closes a segment.
            for (var i = 0; i < (pointSet.Count - 1); i++)
            {
                var begin = pointSet[i];
                var end = pointSet[i + 1];

                var segment = CreateSegment(simChina, begin);

                result.Add(segment);

                var setupScans = new List<SetupScan>();

                // Tik scans go into every segment that ends after tikInSegment, ahead of the
                // combined scan.
                if (simChina.UseTik && (tikInSegment < end))
                {
                    setupScans.AddRange(simChina.Tik.Select((a, index) => Clone(a, index + startTickIndex)));
                }

                SetupScanEx scan = null;

                var originalScanIndexes = new List<int>();

                var scanTempList = new List<ElementaryScan>();

                // All windows in this segment share one SetupScanEx, built at most once per
                // segment. It holds the same originalScanIndexes list that the loop below keeps
                // filling.
                Func<SetupScanEx> createScan = () => new SetupScanEx
                {
                    Type = 1,
                    PolarityType = MSDHelper.GetPolarityType(ionizationType, simChina.PolarityType),
                    SettingsId = simChina.SettingsId,
                    OriginalScanIndexes = originalScanIndexes
                };

                for (var indxScan = 0; indxScan < rangeList.Length; indxScan++)
                {
                    var range = rangeList[indxScan];

                    // A window counts only if it overlaps the segment by more than 0.01, so window
                    // [2, 4] is not part of segment [4, 6], which merely touches it.
                    if (IsIntersect(begin, end, range.Min, range.Max))
                    {
                        if (scan == null)
                        {
                            setupScans.Add(scan = createScan());
                        }

                        foreach (var tChina in range.Scans)
                        {
                            // Masses from all overlapping windows are merged into one list, and
                            // each new mass takes SimLength as its length.
                            AddUnique(scanTempList, tChina.Masses, simChina.SimLength);

                            originalScanIndexes.Add(tChina.ScanIndex);
                        }
                    }
                }

                // When not in the old version, a segment that has tik scans but no window still
                // gets a scan with these three fixed masses.
                if (!oldVersion && simChina.UseTik && setupScans.Any() && (scan == null))
                {
                    setupScans.Add(scan = createScan());

                    AddUnique(scanTempList, new[] { 121.0, 104.0, 127.0 }, simChina.SimLength);
                }

                if (scan != null)
                {
                    // Elementary scans are ordered by mass before their lengths are fitted.
                    scan.ElementaryScans = scanTempList.OrderBy(a => a.Mass).ToArray();

                    if (scanLengthConverter != null)
                    {
                        SetupScanLength(scan, simChina.SimLength, isFastScan, scanLengthConverter);
                    }
                }

                segment.Scans = setupScans.ToArray();
            }

            // Old-version output folds each run of consecutive segments with identical scans into
            // the first segment of the run.
            if (oldVersion)
            {
                result = MergeSegments(result).ToList();
            }

            // An empty first or last segment gets its cathode turned off by CheckSegment.
            if (result.Any())
            {
                CheckSegment(result.First());
                CheckSegment(result.Last());
            }

            return result.ToArray();
        }

        private static void SetupScanLength(SetupScan scan, double scanLength, bool isFastScan, Func<ScanConvertParam, double> scanLengthConverter)
        {
            Func<SetupScan, double> setupScanLengthConverter = setScan => GetSetupScanLength(setScan, isFastScan, scanLengthConverter);

            // SetLength is handed to MSDHelper.GoldenRatio as a function of a candidate total
            // length between 0 and scanLength, with ScanLengthError as the tolerance. SetLength
            // writes into the scan on every call, so the lengths left on the scan are those of the
            // last evaluation.
            MSDHelper.GoldenRatio(a => SetLength(scan, setupScanLengthConverter, a, scanLength), 0, scanLength, ScanLengthError);
        }

        /// <summary>Определение приближённой длительности скана.</summary>
        public static double GetSetupScanLength(SetupScan setScan, bool isFastScan, Func<ScanConvertParam, double> scanLengthConverter)
        {
            // The approximate length is the sum of scanLengthConverter over the parameters that
            // MSDHelper.ToScanConvertParam derives from the scan.
            return MSDHelper.ToScanConvertParam(setScan, isFastScan).Select(scanLengthConverter).Sum();
        }

        private static double SetLength(SetupScan scan, Func<SetupScan, double> scanLengthConverter, double setLength, double destLength)
        {
            // The candidate total is split evenly: 0.9 over three elementary scans gives 0.3 each.
            // The return value is the distance between the converted length and the target.
            var l = setLength / scan.ElementaryScans.Length;

            foreach (var i in scan.ElementaryScans)
            {
                i.ScanLength = l;
            }

            return Math.Abs(scanLengthConverter(scan) - destLength);
        }

        private static IEnumerable<Segment> MergeSegments(IEnumerable<Segment> segments)
        {
            // currentSegment is the first segment of the run being merged. It is yielded only when
            // a different segment arrives or the input ends, and it keeps its own BeginTime, so it
            // spans the folded segments.
            Segment currentSegment = null;

            foreach (var segment in segments)
            {
                if (SameSegment(segment, currentSegment))
                {
                    // Only original indexes are moved, and the folded segment itself is dropped
                    // from the output.
                    MergeSegment(segment, currentSegment);

                    continue;
                }

                if (currentSegment != null)
                {
                    yield return currentSegment;
                }

                currentSegment = segment;
            }

            if (currentSegment != null)
            {
                yield return currentSegment;
            }
        }

        private static bool SameSegment(Segment segment1, Segment segment2)
        {
            // The first call from MergeSegments passes a null current segment, which counts as
            // different.
            if ((segment1 == null) || (segment2 == null))
            {
                return false;
            }

            var length = segment1.Scans.Length;

            if (length != segment2.Scans.Length)
            {
                return false;
            }

            // Scans are compared pairwise by position, so the same scans in another order count as
            // different.
            for (int i = 0; i < length; i++)
            {
                if (!SameScan(segment1.Scans[i], segment2.Scans[i]))
                {
                    return false;
                }
            }

            return true;
        }

        private static bool SameScan(SetupScan scan1, SetupScan scan2)
        {
            if (scan1.Type != scan2.Type)
            {
                return false;
            }

            var length = scan1.ElementaryScans.Length;

            if (length != scan2.ElementaryScans.Length)
            {
                return false;
            }

            for (int i = 0; i < length; i++)
            {
                var scan1Item = scan1.ElementaryScans[i];
                var scan2Item = scan2.ElementaryScans[i];

                if ((!Same(scan1Item.Mass, scan2Item.Mass)) ||
                    (!Same(scan1Item.MassOrSimWidth, scan2Item.MassOrSimWidth)) ||
                    (!Same(scan1Item.ScanLength, scan2Item.ScanLength)))
                {
                    return false;
                }
            }

            return true;
        }

        private static bool Same(double value1, double value2, int digits = 5)
        {
            // Values are compared after rounding to five decimals, so 0.123456 and 0.123459 both
            // round to 0.12346 and count as equal.
            return Math.Abs(Math.Round(value1, digits) - Math.Round(value2, digits)) < double.Epsilon;
        }

        private static void MergeSegment(Segment source, Segment dest)
        {
            var scansLength = dest.Scans.Length;

            for (int i = 0; i < scansLength; i++)
            {
                // The casts hold for the China builder, whose scans all come from Clone or
                // createScan as SetupScanEx.
                CopyOriginalIndex((SetupScanEx)source.Scans[i], (SetupScanEx)dest.Scans[i]);
            }
        }

        private static void CopyOriginalIndex(SetupScanEx source, SetupScanEx dest)
        {
            var sourceList = source.OriginalScanIndexes;
            var destList = dest.OriginalScanIndexes;

            // Missing indexes are appended in source order, with no duplicates.
            foreach (var value in sourceList)
            {
                if (!destList.Contains(value))
                {
                    destList.Add(value);
                }
            }

            dest.OriginalScanIndexes = destList;
        }

        private static void CheckSegment(Segment segment)
        {
            if (segment.Scans.Any())
            {
                return;
            }

            segment.IsCatodeOn = false;
        }

        private static void AddUnique(List<ElementaryScan> list, IEnumerable<double> masses, double scanLength)
        {
            foreach (var value in masses)
            {
                // A mass within 0.01 of one already in the list is skipped, so 100.0 followed by
                // 100.005 keeps only 100.0, and the first length given wins.
                var item = list.FirstOrDefault(a => Math.Abs(value - a.Mass) < 0.01);

                if (item != null)
                {
                    continue;
                }

                item = new ElementaryScan
                {
                    Mass = value,
                    MassOrSimWidth = 1,
                    ScanLength = scanLength
                };

                list.Add(item);
            }
        }

        private static void AddToList(List<double> list, double value)
        {
            // Points are deduplicated by exact equality only. Near-equal points are removed later
            // by the MinSegmentLength filter.
            if (list.Contains(value))
            {
                return;
            }

            list.Add(value);
        }

        private static bool IsIntersect(double segMin, double segMax, double scanMin, double scanMax)
        {
            if (segMin > scanMax)
            {
                return false;
            }

            if (segMax < scanMin)
            {
                return false;
            }

            // The early rejections treat both bounds as inclusive, but this final test needs more
            // than 0.01 of overlap on each side.
            return ((scanMax - segMin) > 0.01) && ((segMax - scanMin) > 0.01);
        }

        private static Segment CreateSegment(BaseSegment baseSegment, double beginTime, bool? isCatodeOn = null)
        {
            // When isCatodeOn is given, it overrides the base segment's cathode setting. Emission
            // and gain always come from the base, and the segment starts with no scans.
            return new Segment
            {
                BeginTime = beginTime,
                IsCatodeOn = isCatodeOn ?? baseSegment.IsCatodeOn,
                IsCustomEmissionCurrent = baseSegment.IsCustomEmissionCurrent,
                EmissionCurrent = baseSegment.EmissionCurrent,
                IsCustomGain = baseSegment.IsCustomGain,
                Gain = baseSegment.Gain,
                Scans = new SetupScan[0]
            };
        }
    }
}
