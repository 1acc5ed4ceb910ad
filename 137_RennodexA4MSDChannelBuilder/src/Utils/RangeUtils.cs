/*
 * Provides helpers for mass ranges stored as Start/End pairs. A null collection is treated as
 * empty. Zip merges intersecting ranges into a sorted list, and GetResult combines a main set and
 * an additional set by union or by subtraction, built from Merge, Collapse and Sub.
 */
using Rennodex.A4MSD.ChannelBuilder.RangeClasses;
using Rennodex.A4MSD.ChannelBuilder.RuleDefs;
using Rennodex.A4MSD.Model.Utils;
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.A4MSD.ChannelBuilder.Utils
{
    public static class RangeUtils
    {
        /// <summary>
        /// Joins the string form of each range with spaces. A null input gives an empty string.
        /// </summary>
        public static string ToString(IEnumerable<Range> ranges)
        {
            return string.Join(" ", Valid(ranges));
        }

        /// <summary>
        /// Repeatedly finds the first intersecting pair, merges the later range into the earlier
        /// one, removes it and starts over, until no pair intersects. For example, [1,3], [5,7],
        /// [2,6] first becomes [1,6], [5,7] and then [1,7].
        /// </summary>
        public static IList<Range> Zip(IEnumerable<Range> ranges)
        {
            var rng = Valid(ranges).ToList();

            // A non-null start value makes the loop body run at least once.
            Range deleting = new Range();

            while (deleting != null)
            {
                deleting = null;

                for (int i = 0; i < rng.Count - 1; i++)
                {
                    if (deleting != null)
                        break;

                    for (int j = i + 1; j < rng.Count; j++)
                    {
                        if (IsIntersect(rng[i], rng[j]))
                        {
                            deleting = rng[j];
                            rng[i] = Merge(rng[i], deleting);
                            break;
                        }
                    }
                }

                // Removal waits until after the scan, so list indices do not shift while the loops
                // are running.
                if (deleting != null)
                {
                    rng.Remove(deleting);
                }
            }

            return rng.OrderBy(a => a.Start).ToArray();
        }

        /// <summary>
        /// Add unions both sets. Sub removes each additional range in turn from every current
        /// piece. Any other operation code returns only the zipped main set. For example,
        /// subtracting [3,4] from [0,10] leaves [0,3] and [4,10] when the two intersect.
        /// </summary>
        public static IList<Range> GetResult(IEnumerable<Range> range, IEnumerable<Range> additionRange, int rangeOperation)
        {
            range = Valid(range);
            additionRange = Valid(additionRange);

            switch (rangeOperation)
            {
                case RangeOperations.Add:
                    return Zip(range.Concat(additionRange));
                case RangeOperations.Sub:

                    var m1 = Zip(range);
                    var m2 = Zip(additionRange);

                    var list = new List<Range>();

                    foreach (var r in m2)
                    {
                        foreach (var r2 in m1)
                        {
                            list.AddRange(Sub(r2, r));
                        }
                        m1 = list.ToArray();
                        list.Clear();
                    }

                    return RangeUtils.Zip(m1);
            };
            return Zip(range);
        }

        static IEnumerable<Range> Valid(IEnumerable<Range> range)
        {
            return range ?? new Range[0];
        }

        public static IEnumerable<Range> Sum(Range range1, Range range2)
        {
            if (IsIntersect(range1, range2))
            {
                yield return Merge(range1, range2);
            }
            else
            {
                yield return range1;
                yield return range2;
            }
        }
        /// <summary>
        /// Yields the parts of range1 on either side of the overlap. If range2 covers range1
        /// entirely, it yields nothing.
        /// </summary>
        public static IEnumerable<Range> Sub(Range range1, Range range2)
        {
            if (IsIntersect(range1, range2))
            {
                Range collapsed = Collapse(range1, range2);
                if (collapsed.Start > range1.Start)
                {
                    yield return new Range(range1.Start, collapsed.Start);
                }
                if (collapsed.End < range1.End)
                {
                    yield return new Range(collapsed.End, range1.End);
                }
            }
            else
            {
                yield return range1;
            }
        }

        /// <summary>
        /// Returns the overlap of the two ranges. When they do not intersect, Start can exceed End,
        /// and Sub calls this only after IsIntersect succeeds.
        /// </summary>
        public static Range Collapse(Range range1, Range range2)
        {
            return new Range(
                start: System.Math.Max(range1.Start, range2.Start),
                end: System.Math.Min(range1.End, range2.End)
            );
        }

        public static bool IsIntersect(Range range1, Range range2)
        {
            return Validation.IsIntersect(range1.Start, range1.End, range2.Start, range2.End);
        }

        public static bool InRange(double value, Range range)
        {
            return Validation.InRange(value, range.Start, range.End);
        }

        public static bool IsIntersect(Range range, double min, double max)
        {
            return Validation.IsIntersect(range.Start, range.End, min, max);
        }

        /// <summary>
        /// Returns the smallest range that covers both inputs, even across a gap.
        /// </summary>
        public static Range Merge(Range range1, Range range2)
        {
            return new Range(
                start: System.Math.Min(range1.Start, range2.Start),
                end: System.Math.Max(range1.End, range2.End));
        }

        /// <summary>
        /// Returns one MassRange created with its default constructor, so its bounds come from that
        /// type.
        /// </summary>
        public static Range[] Tik()
        {
            return new Range[] { new MassRange() };
        }
    }
}
