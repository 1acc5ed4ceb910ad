/*
 * Converts mass-spectrometer detector settings between a segment-and-scan form and window-based
 * SIM descriptions (TSim and its TSimChina variant), and checks the result. ToOriginalMSDSettings
 * expands a SIM description into time segments, using ToSegments for TSim or BuildSegmentsV2 for
 * TSimChina, and then FillErrors records length and scan-rate problems. ToSpecialMSDSettings goes
 * the other way, rebuilding SIM windows from segment boundaries through Convert. RangeSim holds
 * each SIM window as a time interval and can merge overlapping ones. Scan durations are fitted by
 * SetupLength, which looks for the scan length whose converted duration matches a target.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Rennodex.MSD.Settings.Properties;

namespace Rennodex.MSD.Settings
{
  public static class TSimConverter
  {
    /// <summary>
    /// Name given to padding scans; Convert skips scans with this name, so padding never turns into
    /// a SIM entry.
    /// </summary>
    public const string FakeName = "*-FAKESCAN-*";
    /// <summary>
    /// Mass used for the padding scans created by FillFake.
    /// </summary>
    public const int FakeMass = 123;

    /// <summary>
    /// Unless doNotClone is set, the input is deep-cloned first, so segment building and error
    /// filling change the copy and the caller's object stays as it was. A missing config is
    /// replaced by a default MSConfig.
    /// </summary>
    public static MSDSettings ToOriginalMSDSettings(MSDSettings newMsdSettings, MSConfig config = null, bool doNotClone = false)
    {
      config = config ?? new MSConfig();
      var settings = doNotClone ? newMsdSettings : DeepCloneEx(newMsdSettings);
      switch (settings.ScanType)
      {
        case ScanType.Normal:
          return FillErrors(settings, config);
        case ScanType.tSim:
          BuildSegments(settings, settings.TSim);
          return FillErrors(settings, config);
        case ScanType.China:
          BuildSegmentsV2(settings, settings.TSimChina, config);
          return FillErrors(settings, config);
      }
      // Reached only for a ScanType other than the three handled cases, and then null is returned.
      return null;
    }

    /// <summary>
    /// Runs the three checks in order and stores one formatted message for each failed check.
    /// Errors is replaced on every call, so it becomes an empty array when all checks pass.
    /// </summary>
    public static MSDSettings FillErrors(MSDSettings msdSettings, MSConfig config)
    {
      var errors = new List<string>();
      // convert is false here, so the segments are measured exactly as they stand and are not
      // rebuilt.
      var checkAnalyse = CheckLengthAnalyse(msdSettings, config, false);
      if(!ReferenceEquals(checkAnalyse, null))
      {
        errors.Add(string.Format(Resources.TSimConverter_FillErrors_Длительность_методики__0__больше_времени_анализа__1_, checkAnalyse.SegmentsLength, checkAnalyse.AnalyseLength));
      }
      var checkScan = CheckScanLength(msdSettings, config);
      if(!ReferenceEquals(checkScan, null))
      {
        errors.Add(string.Format(Resources.TSimConverter_FillErrors_Длительность_скана__0__больше_заданной__1__в_сегменте__2_, checkScan.ScanLength, checkScan.SetupLength, checkScan.Segment.BeginTime));
      }
      var checkScanRate = CheckScanRate(msdSettings);
      if(!ReferenceEquals(checkScanRate, null))
      {
        errors.Add(string.Format(Resources.TSimConverter_FillErrors_Скорость_сканирования__0__больше_максимальной__1__в_сегменте__2_, checkScanRate.ScanRate, checkScanRate.MaxRate, checkScanRate.Segment.BeginTime));
      }
      msdSettings.Errors = errors.ToArray();
      return msdSettings;
    }

    /// <summary>
    /// Returns a result only when the measured segment time exceeds LengthAnalysis. For example,
    /// with LengthAnalysis 10 and MaxSegmentsTime returning 12, both values are returned; with 12
    /// and 10 the result is null.
    /// </summary>
    private static CheckAnalyseLength CheckLengthAnalyse(MSDSettings msdSettings, MSConfig config,
                                                                bool convert) 
    {
      var check = new CheckAnalyseLength();
      // When convert is true, tSim and China settings are first expanded into segments so their
      // length can be measured. Without segments there is nothing to measure and null is returned.
      var settings = msdSettings.ScanType != ScanType.Normal && convert 
                     ? ToOriginalMSDSettings(msdSettings, config) 
                     : msdSettings;
      var segments = settings.Segments;
      if (ReferenceEquals(segments, null)) return null;
      if (!segments.Any()) return null;
      check.AnalyseLength = settings.LengthAnalysis;
      check.SegmentsLength = settings.MaxSegmentsTime(config, false);
      if (check.AnalyseLength < check.SegmentsLength) return check;
      return null;
    }

    /// <summary>
    /// Walks adjacent pairs and returns the first segment whose converted scan total does not fit
    /// before the next segment starts. For example, a segment at 1.0 with scans totalling 0.6,
    /// followed by one at 1.5, leaves a gap of 0.5 &lt; 0.6, so the segment at 1.0 is returned.
    /// </summary>
    private static Segment CheckSegmentLength(MSDSettings msdSettings, MSConfig config)
    {
      Segment prev = null;
      foreach (var segment in msdSettings.Segments)
      {
        if (!ReferenceEquals(prev, null))
        {
          var prevLength = GetSegmentsLength(prev, config);
          var time = segment.BeginTime - prev.BeginTime;
          if (time < prevLength)
          {
            return prev;
          }
        }
        prev = segment;
      }
      return null;
    }

    /// <summary>
    /// Applies only to China settings. It finds the longest list-valued scan, using the converted
    /// duration rounded to 2 places, and reports it when it exceeds the rounded SimLength. The
    /// segment recorded is the first one that holds that maximum.
    /// </summary>
    private static CheckScanLength CheckScanLength(MSDSettings msdSettings, MSConfig config)
    {
      if(msdSettings.ScanType == ScanType.China)
      {
        var sim = msdSettings.TSimChina;
        double maxScanLength = 0;
        Segment maxSegment = null;
        double scanTime;
        foreach (var segment in msdSettings.Segments)
        { 
          foreach (var scan in segment.Scans)
          {
            if(scan.Range is IListValue)
            {
              scanTime = Math.Round(config.Convert(scan.Range), 2);
              if(scanTime > maxScanLength)
              {
                maxSegment = segment;
                maxScanLength = scanTime;
              }
            }
          }
        }
        var simLength = sim.SimLength;
        if(maxScanLength > Math.Round(simLength, 2))
        {
          return new CheckScanLength
                 {
                   ScanLength = maxScanLength,
                   Segment = maxSegment,
                   SetupLength = simLength
                 };
        }
      }
      return null;
    }

    /// <summary>
    /// Applies only to China settings. Only the first entry of each list-valued scan is read, and a
    /// result comes back when the largest ScanRate found exceeds the fixed limit 20000.
    /// </summary>
    private static CheckScanRate CheckScanRate(MSDSettings msdSettings)
    {
      if (msdSettings.ScanType == ScanType.China)
      {
        double maxRate = 0;
        Segment maxSegment = null;
        SingleValue singleValue;
        foreach (var segment in msdSettings.Segments)
        {
          foreach (var scan in segment.Scans)
          {
            if (scan.Range is IListValue)
            {
              singleValue = ((IListValue) scan.Range).Value.FirstOrDefault();
              // An empty list has no first entry and is skipped, so it does not end the scan loop.
              if (ReferenceEquals(singleValue, null)) continue;
              if (singleValue.ScanRate > maxRate)
              {
                maxSegment = segment;
                maxRate = singleValue.ScanRate;
              }
            }
          }
        }
        if(maxRate > 20000)
        {
          return new CheckScanRate
                 {
                   Segment = maxSegment,
                   ScanRate = maxRate
                 };
        }
      }
      return null;
    }

    /// <summary>
    /// Sums the converted durations of all scans in the segment, including any padding scans.
    /// </summary>
    private static double GetSegmentsLength(Segment segment, MSConfig config)
    {
      double len = 0;
      foreach (var scan in segment.Scans)
      {
        len += config.Convert(scan.Range);
      }
      return len;
    }

    /// <summary>
    /// Repeats Replace until search no longer occurs, so matches created by an earlier pass are
    /// also replaced. For example, "aaa" with "aa"→"a" gives "aa" and then "a".
    /// </summary>
    internal static string ReplaceEx(this string value, string search, string replace)
    {
      string tmp = value;
      while(tmp.Contains(search))
      {
        tmp = tmp.Replace(search, replace);
      }
      return tmp;
    }

    /// <summary>
    /// Pads every segment shorter than the longest one with a fake scan, so all segments reach the
    /// same total time. For example, segment totals 0.5 and 0.8 get a 0.3 fake scan added to the
    /// first segment.
    /// </summary>
    private static void FillFake(MSDSettings settings, MSConfig config)
    {
      const int fakeMass = FakeMass;
      // Without a config, each scan's stored Duration is used in place of a converted length.
      var timeList = settings.Segments.Select(segment => segment.Scans.Sum(scan => !ReferenceEquals(config, null) ? config.Convert(scan.Range) : scan.Range.Duration));
      // The extra 0 keeps Max from throwing when there are no segments.
      var maxTime = timeList.Concat(new[] {0d}).Max();
      foreach(var segment in settings.Segments)
      {
        var len = segment.Scans.Sum(scan => !ReferenceEquals(config, null) ? config.Convert(scan.Range) : scan.Range.Duration);
        // The fake scan copies polarity and tune file from the segment's last scan; Last throws if
        // a segment has no scans.
        var lastScan = segment.Scans.Last();
        // Comparing values rounded to 3 places means near-equal totals such as 0.7999 and 0.8 get
        // no padding.
        if(Math.Round(len, 3, MidpointRounding.AwayFromZero) < Math.Round(maxTime, 3, MidpointRounding.AwayFromZero))
        {
          var scan = new Scan
                     {
                       IonPolarity = lastScan.IonPolarity,
                       Name = FakeName,
                       Range = new SingleValue {Mass = fakeMass, SimWidth = 1},
                       TuneFilename = lastScan.TuneFilename
                     };
          SetupLength(scan.Range, config, maxTime - len);
          segment.Scans.Add(scan);
        }
      }
    }

    /// <summary>
    /// Splits the timeline at every distinct window edge, builds one segment per interval, puts the
    /// tik scans first and then a single list scan holding every mass whose window covers the
    /// interval. It then drops consecutive duplicate segments and links each remaining sim scan
    /// back to the MSD scan that measures it.
    /// </summary>
    public static void BuildSegmentsV2(MSDSettings settings, TSimChina tSimChina,
                                              MSConfig config)
    {
      var segments = new List<Segment>();
      var rangeSims = tSimChina.Scans.Select(simScan => new RangeSim(simScan)).ToArray();
      var times = new List<double>();
      foreach(var rangeSim in rangeSims)
      {
        var sim = rangeSim;
        AddToList(times, sim.Min);
        AddToList(times, sim.Max);
      }
      // сортируем время
      var ordered = times.OrderBy(a => a).ToList();
      times.Clear();
      // объединяем время
      var prev = 0;
      // Edges closer than this tolerance to the last kept edge are merged, with a tighter
      // tolerance when NotNeedDelete5 is set.
      var err = tSimChina.NotNeedDelete5
                  ? 0.008
                  : 0.08;
      // prev indexes the last kept edge, not the previous one. For example, ordered [0, 1.05, 1.1,
      // 2.0] with tolerance 0.08 keeps 0, 1.05 and 2.0, since 1.1 is only 0.05 past 1.05.
      for(int i = 0; i < ordered.Count; i++)
      {
        if(i == 0)
          times.Add(ordered[i]);
        else
          if(ordered[i] - ordered[prev] > err)
        {
          times.Add(ordered[i]);
          prev = i;
        }
      }
      // заполняем настройки с времени
      for(int i = 0; i < times.Count - 1; i++)
      {
        var beginTime = times[i];
        var endTime = times[i + 1];
        var segment = FromTSim(tSimChina);
        segments.Add(segment);
        segment.BeginTime = beginTime;
        // Tik scans are added before the sim scan, so the sim list scan sits at index 1 when tik
        // scans exist.
        UpdateChina(segment, tSimChina);
        Scan scan = null;
        ListValue range = null;
        var names = new StringBuilder();
        // An interval touched by no window ends up with only its tik scans.
        foreach(var sim in rangeSims.Where(a => IsIntersect(beginTime, endTime, a.Min, a.Max)))
        {
          if(ReferenceEquals(scan, null))
          {
            scan = new Scan();
            segment.Scans.Add(scan);
            scan.IonPolarity = tSimChina.IonPolarity;
            scan.TuneFilename = string.IsNullOrEmpty(tSimChina.Settings)
                                  ? null
                                  : tSimChina.Settings;
            range = new ListValue();
            scan.Range = range;
          }
          foreach(var simScan in sim.Scans)
          {
            names.Append(simScan.Name + ", ");
            var values = FromTSimScan(simScan);
            // AddRangeUnique and Order merge masses from all overlapping windows into one sorted
            // list.
            range.AddRangeUnique(values);
          }
          range.Order();
        }
        if(!ReferenceEquals(scan, null))
        {
          // Stretches the combined list scan so its converted duration matches SimLength.
          if (!ReferenceEquals(config, null))
            SetupLength(scan, tSimChina.SimLength, config);
        }
      }
      settings.Segments.Clear();
      Segment seg0 = null;
      foreach(var segment in segments)
      {
        // seg0 is updated on every pass, so each segment is compared only with the one just before
        // it. The first one is always kept because SameSegment returns false for null.
        if(!SameSegment(segment, seg0))
          settings.Segments.Add(segment);
        seg0 = segment;
      }
      for(int i = 0; i < settings.Segments.Count; i++)
      {
        // Chooses the scan that holds the sim masses: index 1 when tik scans lead the segment,
        // index 0 otherwise. Segments with fewer scans are skipped.
        int re = tSimChina.HaveTik ? 2 : 1;
        if(settings.Segments[i].Scans.Count < re) continue;
        var scan = settings.Segments[i].Scans[re - 1];
        var beginTime = settings.Segments[i].BeginTime;
        var endTime = i < settings.Segments.Count - 1 
                        ? settings.Segments[i + 1].BeginTime 
                        : double.PositiveInfinity;
        foreach(var sim in rangeSims.Where(a => IsIntersect(beginTime, endTime, a.Min, a.Max)))
        {
          foreach(var simScan in sim.Scans)
          {
            // The RangeSim objects hold the TSimChina's own TSimScan instances, so this writes the
            // links into the settings being converted.
            var scans = simScan.MSDScans ?? new List<Scan>();
            scans.Add(scan);
            simScan.MSDScans = scans;
          }
        }
      }
    }

    /// <summary>
    /// Segments match when they have the same scan count and each pair of scans matches by mass;
    /// timing and scan lengths are not compared.
    /// </summary>
    private static bool SameSegment(Segment segment1, Segment segment2)
    {
      if(ReferenceEquals(segment1, null) || ReferenceEquals(segment2, null)) return false;
      int count = segment1.Scans.Count;
      if(count != segment2.Scans.Count) return false;
      for(int i = 0; i < count; i++)
      {
        if(!SameScan(segment1.Scans[i], segment2.Scans[i]))
          return false;
      }
      return true;
    }

    /// <summary>
    /// Range and single scans compare masses; lists compare masses entry by entry in order, so the
    /// same masses in a different order do not match.
    /// </summary>
    private static bool SameScan(Scan scan1, Scan scan2)
    {
      var type1 = GetRangeType(scan1);
      var type2 = GetRangeType(scan2);
      if(type1 != type2) return false;
      switch(type1)
      {
        case RangeType.RangeValue:
          var range1 = (IRangeValue) scan1.Range;
          var range2 = (IRangeValue) scan2.Range;
          return Same(range1.MinMass, range2.MinMass, 5) &&
                 Same(range1.MaxMass, range2.MaxMass, 5);
        case RangeType.SingleValue:
          var single1 = (ISingleValue) scan1.Range;
          var single2 = (ISingleValue) scan2.Range;
          return Same(single1.Mass, single2.Mass, 5);
      }
      var list1 = (IListValue) scan1.Range;
      var list2 = (IListValue) scan2.Range;
      var count = list1.Value.Count;
      if(count != list2.Value.Count) return false;
      for(int i = 0; i < count; i++)
      {
        if(!Same(list1.Value[i].Mass, list2.Value[i].Mass, 5)) return false;
      }
      return true;
    }

    /// <summary>
    /// Rounds both values to the given digits and needs the rounded values to be equal. For
    /// example, 100.000001 and 100.000004 both round to 100.0 and match.
    /// </summary>
    private static bool Same(double value1, double value2, int digits = 5)
    {
      return Math.Abs(Math.Round(value1, digits) - Math.Round(value2, digits)) < double.Epsilon;
    }

    /// <summary>
    /// Any range that is neither an IRangeValue nor an ISingleValue is treated as a list.
    /// </summary>
    private static RangeType GetRangeType(Scan scan)
    {
      if(scan.Range is IRangeValue) return RangeType.RangeValue;
      if(scan.Range is ISingleValue) return RangeType.SingleValue;
      return RangeType.ListValue;
    }

    /// <summary>
    /// Estimates a size as 12 per segment plus 34 per plain scan or per list entry. For example,
    /// one segment with a single-mass scan and a three-entry list scan gives 12 + 34 + 102 = 148.
    /// </summary>
    public static double CalcSize(IEnumerable<Segment> segments)
    {
      double result = 0;
      foreach(var segment in segments)
      {
        result += 12;
        foreach(var scan in segment.Scans)
        {
          var listValue = scan.Range as ListValue;
          if(ReferenceEquals(listValue, null)) result += 34;
          else
          {
            result += listValue.Value.Count*34;
          }
        }
      }
      return result;
    }

    #region private methods

    /// <summary>
    /// Besides overlapping at all, each side must reach more than 0.01 into the other. For example,
    /// segment [1, 2] and window [1.995, 3] overlap by only 0.005 and are rejected.
    /// </summary>
    private static bool IsIntersect(double segMin, double segMax, double scanMin, double scanMax)
    {
      if(segMin > scanMax) return false;
      if(segMax < scanMin) return false;
      return scanMax - segMin > 0.01 && segMax - scanMin > 0.01;
    }

    /// <summary>
    /// Skips exact duplicates only; near-equal times are merged later by the tolerance pass.
    /// </summary>
    private static void AddToList(List<double> list, double value)
    {
      if(list.Contains(value)) return;
      list.Add(value);
    }

    /// <summary>
    /// Searches on a clone, using Help.GoldenRatio with an error function equal to the distance
    /// between the converted scan duration and the target time. The length found is then written to
    /// the real scan.
    /// </summary>
    public static void SetupLength(Scan scan, double time, MSConfig config)
    {
      const int steps = 0;
      var clone = scan.DeepCloneEx();
      var part = Help.GoldenRatio(origin => SetTime(clone, config, origin, time), steps, time, 1e-6, false);
      SetTime(scan, config, part, 1);
    }

    /// <summary>
    /// Sets the scan length, splitting it evenly across list entries (for example 0.3 over 3
    /// entries gives 0.1 each). It resets Duration to NaN, then returns how far the converted
    /// duration is from originalTime.
    /// </summary>
    private static double SetTime(Scan scan, MSConfig config, double time, double originalTime)
    {
      var scanRange = scan.Range as SingleValue;
      if(!ReferenceEquals(scanRange, null)) scanRange.ScanLength = time;
      else
      {
        var range = scan.Range as IRangeValue;
        if(!ReferenceEquals(range, null)) range.ScanLength = time;
        else
        {
          var list = scan.Range as IListValue;
          if(!ReferenceEquals(list, null))
          {
            var part = time/list.Value.Count;
            foreach(var item in list.Value)
            {
              item.ScanLength = part;
            }
          }
        }
      }
      scan.Range.Duration = double.NaN;
      var value = config.Convert(scan.Range);
      return Math.Abs(value - originalTime);
    }

    #endregion
    #region old methods

    /// <summary>
    /// Replaces the segments with those built from tSim up to LengthAnalysis. If none are produced,
    /// a single default segment is added so the list is never empty.
    /// </summary>
    public static void BuildSegments(MSDSettings settings, TSim tSim)
    {
      settings.Segments.Clear();
      var segments = ToSegments(tSim, settings.LengthAnalysis);
      if(segments.Any())
      {
        var list = settings.Segments;
        list.Clear();
        foreach(var segment in segments)
        {
          list.Add(segment);
        }
      }
      else
      {
        settings.Segments.Add(new Segment());
      }
    }

    /// <summary>
    /// Sorts windows by start time and merges each one into the first existing group it overlaps,
    /// so a group spans the union of its windows. Each group becomes one segment starting at the
    /// group's minimum, and filler segments are added before gaps and after the last group up to
    /// analyseTime.
    /// </summary>
    public static List<Segment> ToSegments(TSim tSim, double analyseTime)
    {
      var china = tSim as TSimChina;
      var result = new List<Segment>();
      var simScans = tSim.Scans;
      var rangeSims = simScans.Select(simScan => new RangeSim(simScan)).OrderBy(a => a.Min).ToList();
      var ranges = new List<RangeSim>();
      // For example, windows [2,4], [3,5] and [7,8] form groups [2,5] and [7,8]. With analyseTime
      // 10 the segments then begin at 0 (filler), 2, 5 (filler), 7 and 8 (filler).
      foreach(var rangeSim in rangeSims)
      {
        var sim = rangeSim;
        var range = ranges.FirstOrDefault(a => a.IsIntersect(sim));
        if(ReferenceEquals(range, null)) ranges.Add(sim);
        else range.Combine(sim);
      }
      var lastTime = 0d;
      foreach(var rangeSim in ranges)
      {
        var segment = FromTSim(tSim);
        segment.BeginTime = rangeSim.Min;
        UpdateChina(segment, china);
        foreach(var scan in rangeSim.Scans)
        {
          var nextScan = new Scan();
          // Each source scan keeps a reference to the MSD scan built from it.
          scan.MSDScan = nextScan;
          // EI ionization always yields positive polarity, whatever the source scan says.
          nextScan.IonPolarity = tSim.TypeIonization == TypeIonization.EI ? Polarity.Positive : scan.IonPolarity;
          nextScan.Name = scan.Name;
          nextScan.TuneFilename = string.IsNullOrEmpty(scan.Settings) ? null : scan.Settings;
          var singleValues = FromTSimScan(scan);
          // A single mass becomes a SingleValue and several masses become a ListValue.
          if(singleValues.Count() == 1) nextScan.Range = singleValues.First();
          else
          {
            var range = new ListValue();
            range.AddRange(singleValues);
            nextScan.Range = range;
          }
          segment.Scans.Add(nextScan);
        }
        if(lastTime < segment.BeginTime) InsertZeroSegment(result, tSim, lastTime);
        result.Add(segment);
        lastTime = rangeSim.Max;
      }
      if(lastTime < analyseTime) InsertZeroSegment(result, tSim, lastTime);
      // Filler segments are added in time order already, but the final sort by BeginTime ensures
      // ascending order.
      return result.OrderBy(a => a.BeginTime).ToList();
    }

    /// <summary>
    /// For plain TSim the filler is a cathode-off segment. For TSimChina, a filler after time 0
    /// carries cloned tik scans and keeps the cathode setting, while the one at time 0 has no scans
    /// and the cathode off.
    /// </summary>
    private static void InsertZeroSegment(List<Segment> list, TSim tSim, double lastTime)
    {
      var china = tSim as TSimChina;
      Segment segment;
      if(ReferenceEquals(china, null))
      {
        segment = FromTSim(tSim);
        segment.IsCatodeOn = false;
        segment.BeginTime = lastTime;
        list.Add(segment);
      }
      else
      {
        segment = FromTSim(china);
        segment.BeginTime = lastTime;
        if(lastTime > 0)
        {
          foreach(var scan in china.Tik)
          {
            segment.Scans.Add(scan.DeepCloneEx());
          }
        }
        else
        {
          segment.IsCatodeOn = false;
        }
        list.Add(segment);
      }
    }

    /// <summary>
    /// Adds the tik scans themselves, not copies, so segments built this way share those scan
    /// objects; a null china adds nothing.
    /// </summary>
    private static void UpdateChina(Segment segment, TSimChina china)
    {
      if(ReferenceEquals(china, null)) return;
      foreach(var scan in china.Tik)
      {
        segment.Scans.Add(scan);
      }
    }

    /// <summary>
    /// Builds one SingleValue per mass with width 1, reading MassesCount entries from both Mass and
    /// Length. Masses are rounded to integers with banker's rounding, so 69.6 gives 70 and 68.5
    /// gives 68.
    /// </summary>
    public static IEnumerable<SingleValue> FromTSimScan(TSimScan simScan)
    {
      var length = simScan.MassesCount;
      var result = new SingleValue[length];
      for(int i = 0; i < length; i++)
      {
        var mass = simScan.Mass[i];
        var time = simScan.Length[i];
        result[i] = new SingleValue
                    {
                      Mass = (int) Math.Round(mass),
                      ScanLength = time,
                      SimWidth = 1
                    };
      }
      return result;
    }

    /// <summary>
    /// Copies only the four instrument fields; the new segment has no scans and its BeginTime is
    /// left at the default.
    /// </summary>
    private static Segment FromTSim(TSim tSim)
    {
      return new Segment
             {
               EmissionCurrent = tSim.EmissionCurrent,
               Gain = tSim.Gain,
               IsCatodeOn = tSim.IsCatodeOn,
               XFilter = tSim.XFilter
             };
    }

    /// <summary>
    /// Makes a deep copy by a BinaryFormatter round trip through memory with the Clone streaming
    /// context; references shared inside the object graph stay shared in the copy.
    /// </summary>
    public static T DeepCloneEx<T>(this T original)
    {
      // не забыть, что класс должен быть сериализумый
      using(var stream = new MemoryStream())
      {
        var f = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter
                {
                  Context = new System.Runtime.Serialization.StreamingContext(System.Runtime.Serialization.StreamingContextStates.Clone)
                };
        f.Serialize(stream, original);
        stream.Position = 0;
        return (T) f.Deserialize(stream);
      }
    }

    /// <summary>
    /// The search starts from half the target time. Without a config there is no search, and the
    /// target time is used directly as the scan length.
    /// </summary>
    public static void SetupLength(RangeParameter range, MSConfig config, double time)
    {
      var origin = time/2;
      var clone = range.DeepCloneEx();
      var part = ReferenceEquals(config, null)
                   ? time
                   : Help.GoldenRatio(orig => SetTime(clone, config, orig, time), origin, time, 1e-6, false);
      SetTime(range, config, part, 1);
    }

    /// <summary>
    /// With a config, this returns the absolute distance between the converted duration and
    /// originalTime; without one, it returns the signed difference time − originalTime.
    /// </summary>
    public static double SetTime(RangeParameter range, MSConfig config, double time, double originalTime)
    {
      var scanRange = range as SingleValue;
      if(!ReferenceEquals(scanRange, null)) scanRange.ScanLength = time;
      else
      {
        var simRange = range as IRangeValue;
        if(!ReferenceEquals(simRange, null)) simRange.ScanLength = time;
        else
        {
          var list = range as IListValue;
          if(!ReferenceEquals(list, null))
          {
            var part = time/list.Value.Count;
            foreach(var item in list.Value)
            {
              item.ScanLength = part;
            }
          }
        }
      }
      range.Duration = double.NaN;
      return ReferenceEquals(config, null) ? time - originalTime : Math.Abs(config.Convert(range) - originalTime);
    }

    #endregion

    /// <summary>
    /// Only Normal settings are converted; settings of any other scan type come back unchanged,
    /// apart from cloning. The type of the rebuilt SIM object decides whether the result becomes
    /// China or tSim.
    /// </summary>
    public static MSDSettings ToSpecialMSDSettings(MSDSettings settings, bool doNotClone = false)
    {
      var result = doNotClone ? settings : DeepCloneEx(settings);
      if(result.ScanType != ScanType.Normal) return result;
      var tSim = Convert(result);
      if(tSim is TSimChina)
      {
        result.TSimChina = (TSimChina) tSim;
        result.ScanType = ScanType.China;
        return result;
      }
      if(!ReferenceEquals(tSim, null))
      {
        result.TSim = tSim;
        result.ScanType = ScanType.tSim;
        return result;
      }
      return result;
    }

    /// <summary>
    /// A RangeValue in the first scan position of a segment is taken as the shared full-range scan,
    /// and across segments these are merged into one range with the widest masses and the longest
    /// scan length. Every other non-fake, non-range scan becomes one SIM entry whose window spans
    /// its segment.
    /// </summary>
    private static TSim Convert(MSDSettings settings)
    {
      // ищем скан, который не изменяет массу - у него должен быть одинаковый ббольшую часть пределов
      Scan commonScan = null;
      var list = new List<TSimScan>();
      for(int i = 0; i < settings.Segments.Count; i++)
      {
        var segment = settings.Segments[i];
        var j = i + 1;
        // The last segment's window runs up to LengthAnalysis.
        var nextTime = j < settings.Segments.Count
                         ? settings.Segments[j].BeginTime
                         : settings.LengthAnalysis;
        var equalIndex = -1;
        foreach(var scan in segment.Scans)
        {
          equalIndex++;
          if(equalIndex == 0)
          {
            var range0 = scan.Range as RangeValue;
            if (!ReferenceEquals(range0, null))
            {
              if(ReferenceEquals(commonScan, null)) commonScan = scan.DeepCloneEx();
              else
              {
                var range = (RangeValue)commonScan.Range;
                commonScan.Range = new RangeValue
                               {
                                 MinMass = Math.Min(range.MinMass, range0.MinMass),
                                 MaxMass = Math.Max(range.MaxMass, range0.MaxMass),
                                 ScanLength = Math.Max(range.ScanLength, range0.ScanLength)
                               };
              }
              // The shared range scan is consumed here and never becomes a SIM entry.
              continue;
            }
          }
          // исключаем ложные сканы
          if(scan.Name == FakeName) continue;
          // переводим в старый формат
          if(scan.Range is RangeValue) continue;
          var simScan = new TSimScan();
          list.Add(simScan);
          simScan.Name = scan.Name;
          simScan.IonPolarity = scan.IonPolarity;
          simScan.Settings = scan.TuneFilename;          
          // The window is centred on the segment, so RangeSim rebuilds the same bounds. For
          // example, a segment at 2.0 followed by one at 3.0 gives RetentionTime 2.5 and
          // WindowWidth 1.0, that is [2.0, 3.0]; a negative span is clamped to 0.
          var fragment = nextTime - segment.BeginTime;
          simScan.RetentionTime = segment.BeginTime + Math.Max(fragment/2, 0);
          simScan.WindowWidth = Math.Max(fragment, 0);
          var singleValue = scan.Range as SingleValue;
          if(!ReferenceEquals(singleValue, null))
          {
            simScan.Mass = new[] {singleValue.Mass};
            simScan.Length = new[] {singleValue.ScanLength};
          }
          else
          {
            var listValue = scan.Range as ListValue;
            if(!ReferenceEquals(listValue, null))
            {
              var masses = new List<double>();
              var lengths = new List<double>();
              var rates = new List<double>();
              foreach(var value in listValue.Value)
              {
                masses.Add(value.Mass);
                lengths.Add(value.ScanLength);
                rates.Add(value.SimWidth);
              }
              simScan.Mass = masses.ToArray();
              simScan.Length = lengths.ToArray();
            }
          }
        }
      }
      // Finding a shared range scan yields a TSimChina with that scan as its only tik scan;
      // otherwise a plain TSim is returned.
      if(!ReferenceEquals(commonScan, null))
      {
        var china = new TSimChina();
        if(china.Tik.Any()) china.Tik.Clear();
        china.Tik.Add(commonScan);
        FillScans(china, list);
        return china;
      }
      var sim = new TSim();
      FillScans(sim, list);
      return sim;
    }

    /// <summary>
    /// Adds all scans between BeginUpdate and EndUpdate.
    /// </summary>
    private static void FillScans(TSim sim, IEnumerable<TSimScan> simScans)
    {
      sim.BeginUpdate();
      foreach(var simScan in simScans)
      {
        sim.Scans.Add(simScan);
      }
      sim.EndUpdate();
    }
  }

  /// <summary>
  /// A time window built from one or more SIM scans, used to find and merge overlapping windows.
  /// </summary>
  public class RangeSim
  {
    public List<TSimScan> Scans
    {
      get;
      private set;
    }
    public double Min
    {
      get;
      private set;
    }
    public double Max
    {
      get;
      private set;
    }

    /// <summary>
    /// The window is RetentionTime ± WindowWidth/2, with the start clamped at 0. For example,
    /// RetentionTime 0.5 and width 2 give [0, 1.5].
    /// </summary>
    public RangeSim(TSimScan tSimScan)
    {
      Scans = new List<TSimScan> {tSimScan};
      var width = tSimScan.WindowWidth/2;
      Min = tSimScan.RetentionTime - width;
      if(Min < 0) Min = 0;
      Max = tSimScan.RetentionTime + width;
    }

    public bool IsIntersect(RangeSim rangeSim)
    {
      return IsIntersect(rangeSim.Min, rangeSim.Max);
    }

    /// <summary>
    /// Returns true when either end of one interval lies within the other, as tested by Helper.In.
    /// </summary>
    public bool IsIntersect(double min, double max)
    {
      if(!Helper.In(min, Min, Max) && !Helper.In(max, Min, Max) && !Helper.In(Max, min, max) && !Helper.In(Min, min, max)) return false;
      return true;
    }

    /// <summary>
    /// Widens this window to the union of both and takes over the other window's scans; the other
    /// window is left as it was.
    /// </summary>
    public void Combine(RangeSim rangeSim)
    {
      Min = Math.Min(rangeSim.Min, Min);
      Max = Math.Max(rangeSim.Max, Max);
      Scans.AddRange(rangeSim.Scans);
    }
  }
}
