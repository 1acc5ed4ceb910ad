/*
 * Measures the strongest peak of a built scan: the mass of its centroid, its height, and its
 * widths at half and at one tenth of that height, given in mass units. CalcIntersectionIndex walks
 * out from the maximum in one direction and finds the fractional distance at which the values
 * first fall to a level. CalcWidth runs that walk to the left and to the right and adds the two
 * distances. Split cuts a scan into sub-scans, one for each interval that CentroidInterval finds
 * in its values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.A4MSD.Data;
using Rennodex.Msd.AutoTune.Helpers;
using Rennodex.Msd.Communication.Helpers;
using Rennodex.Msd.Communication.Scanning;

namespace Rennodex.Msd.AutoTune
{
    public static class CalcExtension
    {
        /// <summary>
        /// Returns how far from the first value the sequence first drops to level or below, found
        /// with Line.Y2X between the previous point and the crossing one. For [10, 6, 2] and level
        /// 5 it calls Y2X(1, 6, 2, 2, 5). It returns -1 when the first value is already at or below
        /// level, or when the sequence is empty. If the values never drop that far, it returns the
        /// last index.
        /// </summary>
        private static double CalcIntersectionIndex(this IEnumerable<double> values, double level)
        {
            var index = -1;
            var prev = double.NaN;
            foreach (double value in values)
            {
                if (value <= level)
                    return index == -1
                        ? -1
                        : Line.Y2X(index, prev, index + 1, value, level);

                index++;
                prev = value;
            }
            return index;
        }

        private static double CalcWidth(this IList<double> values, int indexMax, double level)
        {
            // Takes the values up to and including the maximum and reverses them, so this walk
            // runs leftward from the peak.
            var start = values.Take(indexMax + 1).Reverse().CalcIntersectionIndex(level);
            var end = values.Skip(indexMax).CalcIntersectionIndex(level);
            // Both walks begin at the peak value itself, so both give -1 together when the height
            // is at or below the level, for example a height of zero.
            if (start < 0 && end < 0)
            {
                return 0;
            }

            if (start < 0)
            {
                return double.NegativeInfinity;
            }

            if (end < 0)
            {
                return double.PositiveInfinity;
            }

            // The left and right distances are both in index units, so their sum is the full width
            // measured in points.
            return start + end;
        }

        public static PeakInfo CalcPeakInfo(this ScanBuilded scan)
        {
            // A default PeakInfo has Mass 0, so IsValid is false for a null scan or a scan without
            // a usable maximum.
            if (scan == null) return new PeakInfo();
            var values = scan.Values;
            var expectedIndexMax = values.IndexMax();
            if (expectedIndexMax < 0 || expectedIndexMax >= values.Count) return new PeakInfo();

            var toMass = scan.ValuesIndexToMass;
            var massMax = toMass(expectedIndexMax);

            // A SIM scan keeps all of its centroids in their stored order. Any other scan keeps
            // only the centroids within 1 mass unit of the maximum's mass, with the nearest one
            // first.
            IEnumerable<Centroid> centroids = scan.IsSim
                ? scan.Centroids
                : scan.Centroids.Where(centroid => Math.Abs(centroid.Mass - massMax) < 1)
                    .OrderBy(centroid => Math.Abs(centroid.Mass - massMax));
            var mass = centroids.FirstOrDefault().Mass;

            var height = values[expectedIndexMax];
            // Each width in index units is passed through the index-to-mass mapping, and MinMass
            // is then subtracted, which gives the width as a span from the scan's lowest mass.
            return new PeakInfo(mass, height, toMass(CalcWidth(values, expectedIndexMax, height/2)) - scan.MinMass, toMass(CalcWidth(values, expectedIndexMax, height/10)) - scan.MinMass);
        }

        public static IEnumerable<ScanBuilded> Split(this ScanBuilded scanBuilded)
        {
            if (scanBuilded == null) return new ScanBuilded[0];
            var indexToMass = scanBuilded.ValuesIndexToMass;
            return CentroidInterval.Split(scanBuilded.Values).Select(interval =>
            {
                // The end mass is taken at Index2 + 1, one point past the interval, so the
                // sub-scan's range also covers its last point.
                var result = new ScanBuilded(indexToMass(interval.Index1), indexToMass(interval.Index2 + 1));
                // Copies only the values whose index lies in Index1..Index2, with both ends
                // included.
                result.Values.AddRange(scanBuilded.Values.Where((_, index) => interval.Index1 <= index && !(index > interval.Index2)));
                return result;
            });
        }
    }
}
