/*
 * Converts setup scan descriptions into device scan records and conversion parameters, and packs
 * segment and scan numbers into scan identifiers. ToDeviceScans walks a setup scan's elementary
 * scans and numbers them with a counter that the caller shares by ref. Convert and
 * ToScanConvertParam both get their mass window from SetupMinMaxMass, where a scan Type other than
 * 2 is a SIM window around a centre mass and Type 2 is a mass range. GetScanId builds the
 * identifiers that MSDSettingsHelper uses to match device scans back to their original scans, and
 * a golden-section search for an extremum is also provided.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.A4MSD.Model.Classes;
using Rennodex.A4MSD.Model.Classes.Modes;

namespace Rennodex.A4MSD.Model.Utils
{
    public static class MSDHelper
    {
        /// <summary>
        /// Approximate golden ratio, used by GoldenRatio to place its two probe points.
        /// </summary>
        public const double FI = 1.618; //константа Фибоначчи

        public static uint GetScanId(this IScanDescription desc)
        {
            return GetScanId(desc.NumSegment, desc.NumScanInGroup);
        }

        /// <summary>
        /// Puts the segment number in the high 16 bits and the scan number in the low 16 bits, e.g.
        /// segment 2, scan 5 gives 0x20005 = 131077; scan numbers must stay below 65536 or they run
        /// into the segment bits.
        /// </summary>
        public static uint GetScanId(uint numSegment, uint numScanInGroup)
        {
            return numSegment << 16 | numScanInGroup;
        }

        #region Золотое сечение

        /// <summary>
        /// Возвращает точку экстремума
        /// </summary>
        public static double GoldenRatio(Func<double, double> func, double a, double b, double eps, bool max = false)
        {
            // Recursion ends once the interval is narrower than eps and returns its midpoint; eps
            // must be positive for this test to end the recursion.
            if (Math.Abs(a - b) < eps)
                return (a + b) / 2;

            // The probe points split [a, b] in the golden ratio, e.g. a = 0, b = 10 gives c ≈
            // 3.820 and d ≈ 6.180; each level calls func twice and shrinks the interval by about
            // 1/1.618.
            var c = b - (b - a) / FI;
            var d = a + (b - a) / FI;

            var aa = func(c);
            var bb = func(d);

            // When seeking a maximum and f(c) <= f(d), the extremum cannot lie left of c, so a
            // moves up to c; otherwise b moves down to d. The minimum case mirrors this.
            if (max && aa <= bb || !max && aa >= bb)
                a = c;
            else
                b = d;

            return GoldenRatio(func, a, b, eps, max);
        }

        #endregion

        public static int GetPolarityType(int ionizationType, int polarityType)
        {
            return polarityType;
        }

        /// <summary>
        /// Lazy: parameters are built only as the result is enumerated, and each one carries the
        /// isFastScan flag.
        /// </summary>
        public static IEnumerable<ScanConvertParam> ToScanConvertParam(SetupScan scan, bool isFastScan)
        {
            var isSim = scan.Type != 2;
            foreach (var elScan in scan.ElementaryScans)
            {
                var par = ToScanConvertParam(elScan, isSim);
                par.FastScan = isFastScan;
                yield return par;
            }
        }

        public static ScanConvertParam ToScanConvertParam(ElementaryScan elScan, bool isSim)
        {
            var res = new ScanConvertParam();
            res.ScanLength = elScan.ScanLength;
            SetupMinMaxMass(elScan, res, isSim);

            return res;
        }

        internal static DeviceScan[] ToDeviceScans(SetupScan scan, ushort numSegment, ushort numScanInClassicMode, ref int numScanInGroup)
        {
            var resScans = new List<DeviceScan>(scan.ElementaryScans.Length);
            foreach (var el in scan.ElementaryScans)
                resScans.Add(Convert((SetupScanEx)scan, el, numSegment, numScanInClassicMode, ref numScanInGroup));

            // Sorting by MinMass happens after numbering, so NumScanInGroup follows
            // ElementaryScans order, not mass order; numScanInGroup keeps counting across calls
            // that share it.
            return resScans.OrderBy(a => a.MinMass).ToArray();
        }

        private static DeviceScan Convert(SetupScanEx scan, ElementaryScan elScan, ushort numSegment, ushort numScanInClassicMode, ref int numScanInGroup)
        {
            var isSim = scan.Type != 2;
            var res = new DeviceScan
            {
                IsSim = isSim,
                NumSegment = numSegment,
                NumScanInGroup = (ushort)numScanInGroup++,
                NumScanInClassicMode = numScanInClassicMode,
                ScanLength = elScan.ScanLength,
                IsNegativeIons = scan.PolarityType == 2,
                SettingsId = scan.SettingsId,
                OriginalScanIndexes = scan.OriginalScanIndexes.ToArray(),
            };

            SetupMinMaxMass(elScan, res, isSim);

            return res;
        }

        private static void SetupMinMaxMass(ElementaryScan elScan, IMinMaxMass minMax, bool isSim)
        {
            if (isSim)
            {
                // SIM window: Mass is the centre and |MassOrSimWidth| the total width, e.g. Mass
                // 100, width 1 gives 99.5..100.5.
                var halfWidth = Math.Abs(elScan.MassOrSimWidth / 2);
                minMax.MinMass = elScan.Mass - halfWidth;
                minMax.MaxMass = elScan.Mass + halfWidth;
            }
            else
            {
                // Range scan: Mass and MassOrSimWidth are the two ends in either order, e.g. 300
                // and 50 give 50..300.
                minMax.MinMass = Math.Min(elScan.Mass, elScan.MassOrSimWidth);
                minMax.MaxMass = Math.Max(elScan.Mass, elScan.MassOrSimWidth);
            }
        }
    }
}
