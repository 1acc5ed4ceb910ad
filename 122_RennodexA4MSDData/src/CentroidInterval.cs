/*
 * Splits a sampled signal into peak intervals: each interval runs from the sample where a rise
 * begins to the last sample reached by the fall that follows it.
 */
using System.Collections.Generic;

namespace Rennodex.A4MSD.Data
{
    public struct CentroidInterval
    {
        public readonly int Index1;
        public readonly int Index2;

        public static IEnumerable<CentroidInterval>? Split(IList<double> values)
        {
            // Fewer than two values yield no intervals.
            if (values.Count <= 1)
                yield break;
            // A positive first sample counts as already inside a peak, so an interval may start at
            // index 0.
            var curIx = values[0] > 0 ? 0 : -1;
            var lastNull = -1;
            for (var i = 1; i < values.Count; i++)
            {
                var delta = values[i] - values[i - 1];
                if (delta > double.Epsilon)
                {
                    // A rise after a fall closes the open peak: for 0,1,3,2,0,0,2,1 the rise at
                    // index 6 yields (0,4), and a new peak opens at 5.
                    if (curIx != -1 && curIx < lastNull)
                    {
                        yield return new CentroidInterval(curIx, lastNull);
                        curIx = -1;
                        lastNull = -1;
                    }

                    if (curIx == -1)
                        curIx = i - 1;
                }
                else if (delta < -double.Epsilon)
                {
                    lastNull = i;
                }
            }

            var idx = values.Count - 1;
            // A positive last sample closes the final peak at that index, giving (5,7) in the same
            // example.
            if (values[idx] > 0)
                lastNull = idx;
            if (curIx != -1 && curIx < lastNull)
                yield return new CentroidInterval(curIx, lastNull);
        }

        private CentroidInterval(int index1, int index2)
        {
            Index1 = index1;
            Index2 = index2;
        }
    }
}
