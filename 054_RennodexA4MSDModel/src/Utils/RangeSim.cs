/*
 * Describes a time window around a scan's retention time and lets windows that touch be joined
 * into one range holding all their scans. The TSim builder merges overlapping ranges with
 * IsIntersect and Combine, while the China builder keeps one range per scan.
 */
using System;
using System.Collections.Generic;
using Rennodex.A4MSD.Model.Classes.Modes;

namespace Rennodex.A4MSD.Model.Utils
{
    /// <summary>Диапазон.</summary>
    internal class RangeSim<T> where T : ISimScan
    {
        /// <summary>Конструктор.</summary>
        public RangeSim(T scan)
        {
            Scans = new List<T> { scan };

            // The half-width is taken as an absolute value. Min is clamped at 0 but Max is not, so
            // retention 1 with width 4 gives the range [0, 3].
            var mean = Math.Abs(scan.WindowWidth / 2);

            Min = scan.RetentionTime - mean;

            if (Min < 0)
            {
                Min = 0;
            }

            Max = scan.RetentionTime + mean;
        }

        /// <summary>Минимум.</summary>
        public double Min { get; private set; }

        /// <summary>Максимум.</summary>
        public double Max { get; private set; }

        /// <summary>Сканы.</summary>
        public List<T> Scans { get; private set; }

        /// <summary>Пересекаются ли диапазоны.</summary>
        public bool IsIntersect(RangeSim<T> rangeSim)
        {
            return IsIntersect(rangeSim.Min, rangeSim.Max);
        }

        /// <summary>Пересекаются ли диапазоны.</summary>
        public bool IsIntersect(double min, double max)
        {
            // The intervals are closed, so ranges that only touch at an end count as intersecting.
            // The third test catches this range lying wholly inside the other.
            return In(min, Min, Max) || In(max, Min, Max) || In(Min, min, max);
        }

        /// <summary>Входит ли значение в диапазон.</summary>
        public static bool In(double value, double min, double max)
        {
            return (min <= value) && (value <= max);
        }

        /// <summary>Соединение диапазонов.</summary>
        public void Combine(RangeSim<T> rangeSim)
        {
            Min = Math.Min(rangeSim.Min, Min);
            Max = Math.Max(rangeSim.Max, Max);

            // The bounds become the union of both ranges, and the other range's scans are appended
            // after this one's.
            Scans.AddRange(rangeSim.Scans);
        }
    }
}
