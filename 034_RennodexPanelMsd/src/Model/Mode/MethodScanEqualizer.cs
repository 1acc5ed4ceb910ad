/*
 * Compares and groups method scans and turns a UI method into a DeviceMethod for the device.
 * IsSame matches two SIM scans whose acquisition settings all agree, and Group uses it to bucket
 * scans. ToDeviceMethod converts times from 10-microsecond units, copies temperatures, calibration
 * and CI gas settings, and builds one DeviceSegment per segment with one DeviceScan per scan. It
 * then calls SetupMatchingIds, which gathers device scan ids by original scan index into
 * MatchingIds and rejects gaps in the indexes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Rennodex.A4MSD.Model.Classes;
using Rennodex.A4MSD.Model.Utils;
using Rennodex.Panel.MSD.Helpers;

namespace Rennodex.Panel.MSD.Model.Mode
{
    static class MethodScanEqualizer
    {
        /// <summary>
        /// A non-SIM scan never matches, not even itself. The Double.Epsilon tolerance makes the
        /// double comparisons effectively exact, and TuneKey is compared by its decoded text.
        /// </summary>
        public static bool IsSame(this MethodScan left, MethodScan right)
        {
            return left.IsSim 
                && right.IsSim
                && left.ResolutionQ1 == right.ResolutionQ1 
                && Math.Abs(left.CollisionEnergy - right.CollisionEnergy) < Double.Epsilon
                && left.Duration10us == right.Duration10us
                && left.IonizationPolarity == right.IonizationPolarity
                && Math.Abs(left.MassesQ1.Min - right.MassesQ1.Min) < Double.Epsilon
                && Math.Abs(left.MassesQ1.Max - right.MassesQ1.Max) < Double.Epsilon
                && Math.Abs(left.MassesQ2.Min - right.MassesQ2.Min) < Double.Epsilon
                && Math.Abs(left.MassesQ2.Max - right.MassesQ2.Max) < Double.Epsilon
                && left.ResolutionQ2 == right.ResolutionQ2
                && left.IsIonGuideQ1 == right.IsIonGuideQ1
                && left.IsIonGuideQ2 == right.IsIonGuideQ2
                && left.TuneKey.GetString() == right.TuneKey.GetString();
        }

        /// <summary>
        /// Groups follow the order in which each leading scan first appears. For example, A (SIM),
        /// B (full scan) and C (same as A) give A leading [A, C] and adding C to accumulated; B
        /// forms [B] alone; C is skipped. The result is [[A, C], [B]]. Every non-SIM scan ends up
        /// alone.
        /// </summary>
        public static List<List<MethodScan>> Group(this MethodScan[] source)
        {
            List<List<MethodScan>> result = new List<List<MethodScan>>();
            List<MethodScan> accumulated = new List<MethodScan>();

            foreach (var methodScan in source)
            {
                if(accumulated.Contains(methodScan))
                    continue;

                var group = new List<MethodScan>();
                result.Add(@group);

                @group.Add(methodScan);
                var sameItems =  source.Where(s => s != methodScan && s.IsSame(methodScan)).ToArray();
                @group.AddRange(sameItems);
                accumulated.AddRange(sameItems);
            }

            return result;
        }

        public static DeviceMethod ToDeviceMethod(this UiMsdMethod settings)
        {
            var result = new DeviceMethod();

            var totalTime = settings.MsdMethod.AnalysisTime10us.ToNormalTimeMinutes();
            result.AnalysisTime = totalTime;
            // Both Centroid and Hybrid scan formats count as centroid on the device side.
            result.IsCentroid = settings.MsdMethod.ScanFormat == (byte)ScanFormat.Centroid || settings.MsdMethod.ScanFormat == (byte)ScanFormat.Hybrid;
            result.SamplesPerMass = 15;

            result.IonSourceTemperature = settings.MsdMethod.IonSourceTemperature;
            result.TransitionLineTemperature = settings.MsdMethod.TransferLineTemperature;

            result.CalibrationGas = settings.MsdMethod.CalGasFlow;
            // The CI block is set only for chemical ionization; otherwise it keeps its default.
            if(settings.IonizationType.Code == IonizationType.ChemicalIonization)
            {
                result.ChemicalIonization = new DeviceChemicalIonization()
                {
                    GasReagent = settings.MsdMethod.Ci.Gas,
                    GasReagentInlet = settings.MsdMethod.Ci.Inlet,
                    GasReagentFlow = settings.MsdMethod.Ci.Flow
                };
            }

            var segments = settings.MsdMethod.Segments;
            // numSegment is the zero-based position of the segment in the list.
            result.Segments = segments.Select((a, numSegment) => new DeviceSegment()
            {
                BeginTime = a.BeginTime10us.ToNormalTimeMinutes(),
                EmissionCurrent = a.EmissionCurrent,
                Gain = a.DetectorGain,
                IsCatodeOn = a.IsCatodeOn,
                
                Scans = a.Scans.Select((s, i) =>
                {
                    var scan = new DeviceScan();

                    // The device mass range is taken from the Q2 masses, not Q1.
                    scan.MinMass = s.MassesQ2.Min;
                    scan.MaxMass = s.MassesQ2.Max;

                    scan.IsSim = s.IsSim;
                    scan.IsNegativeIons = s.IonizationPolarity == (byte)IonizationPolarity.Negative;

                    scan.NumScanInClassicMode = 1;
                    // NumScanInGroup is one-based within its segment and NumSegment zero-based:
                    // the third scan of the first segment gets 3 and 0.
                    scan.NumScanInGroup = (UInt16)(1 + i);
                    scan.NumSegment = (UInt16)numSegment;

                    // Scan length is in seconds, while segment begin times and analysis time are
                    // in minutes.
                    scan.ScanLength = s.Duration10us.ToNormalTimeSeconds();
                    scan.SettingsId = s.TuneKey;
                    // Every scan here gets an empty index list, so SetupMatchingIds finds no
                    // indexes and sets MatchingIds to an empty array.
                    scan.OriginalScanIndexes = new int[0];

                    return scan;

                }).ToArray()
            }).ToArray();

            SetupMatchingIds(result);
        
            return result;
        }

        /// <summary>
        /// Maps each original scan index to the ids (from MSDHelper.GetScanId) of the device scans
        /// that list it. Sorted by index, these lists become MatchingIds, and each list is sorted.
        /// </summary>
        private static void SetupMatchingIds(DeviceMethod deviceMethod)
        {
            var dict = new  Dictionary<Int32,List<UInt32>>();

            foreach (var deviceScan in deviceMethod.Segments.SelectMany((a) => a.Scans))
            {
                foreach (var originalId in deviceScan.OriginalScanIndexes)
                {
                    List<UInt32> matchIds;
                    if (!dict.TryGetValue(originalId, out matchIds))
                        dict[originalId] = matchIds = new List<UInt32>();

                    matchIds.Add(MSDHelper.GetScanId(deviceScan));
                }
            }

            var array = dict.OrderBy(a => a.Key).ToArray();

            if (array.Length > 0)
            {
                // The fold starts at -1 and keeps a key only when it is one more than the previous
                // one, so keys must run 0, 1, 2 and so on. For keys 0, 1, 3 it goes -1, 0, 1 and
                // then -1, since 3 - 1 is 2; keys starting at 1 fail at once.
                var flag = array.Select(a => a.Key).Aggregate(-1, (acc, c) => (c - acc) == 1 ? c : -1);
                if (flag < 0)
                {
                    throw new MSDException("Ошибка в методике - индексы сканов имеют пропуск");
                }
            }

            // Row i holds the ascending scan ids for the i-th index in sorted order.
            deviceMethod.MatchingIds = array.Select(a => a.Value.OrderBy(b => b).ToArray()).ToArray();
        }
    }
}
