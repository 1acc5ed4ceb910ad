/*
 * Piecewise-linear mapping from time to value, defined by breakpoints kept sorted by key and then
 * by value; an exact duplicate pair is not added again. Time2Value finds the segment that holds
 * the time and interpolates with Line.X2Y. With Const extrapolation, times outside the breakpoint
 * range clamp to the first or last value. With Line extrapolation, the nearest end segment is
 * extended.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Rennodex.GCEmulator.VirtualChromatograph.Helpers
{
    public enum Extrapolation
    {
        Line,
        Const
    }

    [Serializable]
    public class LinearChange : IEnumerable<KeyValuePair<double, double>>
    {
        private readonly Extrapolation _extrapolation;
        private readonly KeyValueComparer _comparer;

        public double Time2Value(double time)
        {
            // With no breakpoints the mapping is the identity: time is returned unchanged.
            if (_pairs.Count <= 0) return time;

            if (_extrapolation == Extrapolation.Const)
            {
                var pair = _pairs[0];
                if (time < pair.Key) return pair.Value;

                pair = _pairs[_pairs.Count - 1];
                if (time > pair.Key) return pair.Value;
            }

            // A single breakpoint defines a line through the origin, so (2,10) maps time 3 to 15.
            // A breakpoint at time zero gives a constant instead.
            if (_pairs.Count == 1)
            {
                var pair = _pairs[0];
                if (Math.Abs(pair.Key) < double.Epsilon)
                {
                    return pair.Value;
                }

                return Line.X2Y(0, 0, pair.Key, pair.Value, time);
            }

            // The loop stops at the first breakpoint whose key is beyond time, leaving prev and
            // cur as the ends of that segment. A time before the first key uses the first segment,
            // and a time past the last key uses the last one. With (0,0), (10,100) and (20,100),
            // time 5 gives 50.
            var cur = _pairs[0];
            var prev = cur;
            for (int i = 1; i < _pairs.Count; i++)
            {
                prev = cur;
                cur = _pairs[i];

                if (cur.Key > time) break;
            }

            return Line.X2Y(prev.Key, prev.Value, cur.Key, cur.Value, time);
        }

        private readonly List<KeyValuePair<double, double>> _pairs =
            new List<KeyValuePair<double, double>>();

        public void Clear()
        {
            _pairs.Clear();
        }

        public void Add(double time, double value)
        {
            var pair = new KeyValuePair<double, double>(time, value);

            // BinarySearch depends on the list staying sorted with this comparer. An identical
            // time-value pair is ignored, while the same time with a different value is kept.
            if (_pairs.BinarySearch(pair, _comparer) >= 0) return;

            _pairs.Add(pair);
            // Re-sorts after every add, so later searches and Time2Value see ordered keys.
            _pairs.Sort(_comparer);
        }

        public LinearChange(IEnumerable<KeyValuePair<double, double>> pairs = null, Extrapolation extrapolation = Extrapolation.Line)
        {
            if (pairs != null)
            {
                foreach (var pair in pairs)
                {
                    if (_pairs.BinarySearch(pair, _comparer) < 0) _pairs.Add(pair);
                }
                // Sorts once, after all the supplied pairs are added.
                _pairs.Sort(_comparer);
            }
            _extrapolation = extrapolation;
        }

        IEnumerator<KeyValuePair<double, double>> IEnumerable<KeyValuePair<double, double>>.GetEnumerator()
        {
            return _pairs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<KeyValuePair<double, double>>)this).GetEnumerator();
        }

        [Serializable]
        private struct KeyValueComparer : IComparer<KeyValuePair<double, double>>
        {
            public int Compare(KeyValuePair<double, double> pair1, KeyValuePair<double, double> pair2)
            {
                var result = pair1.Key.CompareTo(pair2.Key);
                if (result == 0) // В случае совпадения ключей сравниваем по значениям
                    result = pair1.Value.CompareTo(pair2.Value);
                return result;
            }
        }
    }
}
