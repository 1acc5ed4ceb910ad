/*
 * Maps time to value by piecewise-linear interpolation over (time, value) points kept sorted by
 * time and then by value. Outside the point range, values are either clamped to the end values or
 * extended along the end segment. Line supplies the two-point straight-line arithmetic used for
 * this.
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

    public class Line
    {
        private readonly double _x;
        private readonly double _y;
        private readonly double _k;

        /// <summary>
        /// Equal x values give an infinite or NaN slope.
        /// </summary>
        private static double K(double x1, double y1, double x2, double y2) => (y2 - y1) / (x2 - x1);

        public static double X2Y(double x1, double y1, double x2, double y2, double x) => (x - x1) * K(x1, y1, x2, y2) + y1;
        public double X2Y(double x) => (x - _x) * _k + _y;

        public static double Y2X(double x1, double y1, double x2, double y2, double y) => (y - y1) / K(x1, y1, x2, y2) + x1;
        /// <summary>
        /// Divides by the slope, so a horizontal line yields infinity or NaN.
        /// </summary>
        public double Y2X(double y) => (y - _y) / _k + _x;

        public Line(double x1, double y1, double x2, double y2)
        {
            _k = K(x1, y1, x2, y2);
            _x = x1;
            _y = y1;
        }
    }

    [Serializable]
    public class LinearChange : IEnumerable<KeyValuePair<double, double>>
    {
        [Serializable]
        private struct KeyValueComparer : IComparer<KeyValuePair<double, double>>
        {
            /// <summary>
            /// Orders by time, then by value, so two points at the same time with different values
            /// are both kept.
            /// </summary>
            public int Compare(KeyValuePair<double, double> pair1, KeyValuePair<double, double> pair2)
            {
                var result = pair1.Key.CompareTo(pair2.Key);
                if (result == 0) result = pair1.Value.CompareTo(pair2.Value);
                return result;
            }
        }

        /// <summary>
        /// Time2Value's segment search and Add's BinarySearch both depend on this list staying
        /// sorted by _comparer.
        /// </summary>
        private readonly List<KeyValuePair<double, double>> _pairs = new List<KeyValuePair<double, double>>();
        private readonly Extrapolation _extrapolation;
        private readonly KeyValueComparer _comparer;

        public double Time2Value(double time)
        {
            // With no points, the mapping is the identity.
            if (_pairs.Count <= 0)
                return time;

            //extrapolation
            if (_extrapolation == Extrapolation.Const) {
                // Const mode clamps values to the first and last points.
                if (time < _pairs[0].Key)
                    return _pairs[0].Value;
                if (time > _pairs[_pairs.Count - 1].Key)
                    return _pairs[_pairs.Count - 1].Value;
            }

            //at one point
            if (_pairs.Count == 1) {
                var pair = _pairs[0];
                // A single point away from time zero defines a line through the origin. For
                // example, point (2, 4) maps time 3 to 6. A single point at time zero gives a
                // constant.
                if (Math.Abs(pair.Key) >= double.Epsilon)
                    return Line.X2Y(0, 0, pair.Key, pair.Value, time);
                return pair.Value;
            }

            //two or more points
            var p2 = _pairs[0];
            var p1 = p2;

            // Stops at the first point whose time exceeds the input, so p1 and p2 bracket it. For
            // example, with points (0,0), (10,5) and (20,5), time 4 uses (0,0)–(10,5) and gives 2.
            // Times before the first point use the first segment, and times after the last point
            // use the last segment.
            for (var i = 1; i < _pairs.Count; i++) {
                p1 = p2;
                p2 = _pairs[i];

                if (p2.Key > time)
                    break;
            }

            return Line.X2Y(p1.Key, p1.Value, p2.Key, p2.Value, time);
        }

        public void Clear() => _pairs.Clear();
        public void Add(double time, double value)
        {
            var pair = new KeyValuePair<double, double>(time, value);
            // A pair that matches an existing time and value exactly is ignored. Otherwise the
            // pair is appended and the whole list is re-sorted.
            var index = _pairs.BinarySearch(pair, _comparer);

            if (index >= 0)
                return;

            _pairs.Add(pair);
            _pairs.Sort(_comparer);
        }

        public LinearChange(IEnumerable<KeyValuePair<double, double>> pairs = null, Extrapolation extrapolation = Extrapolation.Line)
        {
            if (pairs != null) {
                foreach (var pair in pairs) {
                    var index = _pairs.BinarySearch(pair, _comparer);

                    if (index >= 0)
                        continue;

                    _pairs.Add(pair);
                }

                // Sorting once after all points are added gives the order that Time2Value
                // requires.
                _pairs.Sort(_comparer);
            }

            _extrapolation = extrapolation;
        }

        IEnumerator<KeyValuePair<double, double>> IEnumerable<KeyValuePair<double, double>>.GetEnumerator()
            => _pairs.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator()
            => ((IEnumerable<KeyValuePair<double, double>>)this).GetEnumerator();
    }
}
