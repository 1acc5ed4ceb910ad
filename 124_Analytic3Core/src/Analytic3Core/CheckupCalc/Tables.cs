/*
 * Holds static lookup tables: per-detector constants, plus a table keyed by an integer count from
 * 3 to 20. Each table is built on first access. SensitivityCalculation reads DetNoises to decide
 * whether measured noise counts as normal; the other tables are exposed as plain lookups.
 */
using System.Collections.Generic;

namespace Analytic3Core.CheckupCalc
{
    /// <summary>
    /// Предоставляет таблицы кофициентов
    /// </summary>
    public static class Tables
    {
        #region зашумленность нуля

        /// <summary>
        /// Уровень шума детекторов
        /// </summary>
        public static Dictionary<DetectorType, double> DetNoises
        {
            get
            {
                // The ?? pattern creates the dictionary on the first get and returns that same
                // instance afterwards. The instance can be changed, so an edit by any caller is
                // seen by every later reader.
                return _detNoises ?? (_detNoises = new Dictionary<DetectorType, double>
                {
                    {DetectorType.Dtp,   2.0E-07},
                    {DetectorType.Dtx,   6.0E-06},
                    {DetectorType.Ezd,   1.0E-12},
                    {DetectorType.Fid,   1.0E-13},
                    {DetectorType.Hid,   1.3E-11},
                    {DetectorType.Pdd,   1.2E-04},
                    {DetectorType.Pfd,   2.0E-11},
                    {DetectorType.Pid,   2.0E-14},
                    {DetectorType.Tid,   2.0E-13},
                    {DetectorType.None,  0d}
                });
            }
        }

        /// <summary>
        /// Backing field; null until DetNoises is first read.
        /// </summary>
        private static Dictionary<DetectorType, double> _detNoises;

        /// <summary>
        /// Уровни дрейфа детекторов
        /// </summary>
        public static Dictionary<DetectorType, double> DetDrifts
        {
            get
            {
                // Same lazy pattern as DetNoises. Each drift entry is larger than the matching
                // noise entry, for example 2.0E-05 against 2.0E-07 for Dtp, except None, which is
                // 0 in both tables.
                return _detDrifts ?? (_detDrifts = new Dictionary<DetectorType, double>
                {
                    {DetectorType.Dtp,  2.0E-05},
                    {DetectorType.Dtx,  1.2E-04},
                    {DetectorType.Ezd,  8.0E-11},
                    {DetectorType.Fid,  2.0E-11},
                    {DetectorType.Hid,  1.3E-10},
                    {DetectorType.Pdd,  6.0E-03},
                    {DetectorType.Pfd,  4.0E-10},
                    {DetectorType.Pid,  4.0E-13},
                    {DetectorType.Tid,  2.0E-11},
                    {DetectorType.None, 0d}
                }
                );
            }
        }

        /// <summary>
        /// Backing field; null until DetDrifts is first read.
        /// </summary>
        private static Dictionary<DetectorType, double> _detDrifts;

        #endregion

        #region зашумленность детекторов

        /// <summary>
        /// Кофициенты для нахождения зашумленности детекторов
        /// </summary>
        public static Dictionary<DetectorType, double> DetCoefs
        {
            get
            {
                // Unlike the two tables above, None maps to a nonzero coefficient here, 4.0E+6,
                // the same as Hid, so a lookup for None still returns a nonzero factor.
                return _detCoefs ?? (_detCoefs = new Dictionary<DetectorType, double>
                {
                    {DetectorType.Dtp,   1.0E+3},
                    {DetectorType.Dtx,   1.0E+3},
                    {DetectorType.Ezd,   4.0E-10},
                    {DetectorType.Fid,   3.9E+9},
                    {DetectorType.Hid,   4.0E+6},
                    {DetectorType.Pdd,    0.5},
                    {DetectorType.Pfd,   7.2E+6},
                    {DetectorType.Pid,   3.9E+9},
                    {DetectorType.Tid,   3.9E+9},
                    {DetectorType.None,  4.0E+6}
                });
            }
        }

        /// <summary>
        /// Backing field; null until DetCoefs is first read.
        /// </summary>
        private static Dictionary<DetectorType, double> _detCoefs;

        #endregion

        #region экстремальные значения квантиля распределения Стьюдента
        /// <summary>
        /// Экстремальные значения квантиля распределения Стьюдента
        /// </summary>
        public static Dictionary<int, double> Anormals
        {
            get
            {
                // Keys run from 3 to 20 with no gaps, and the values rise with the key. Any other
                // count, such as 2 or 21, makes the indexer throw KeyNotFoundException, so callers
                // must stay within that range or use TryGetValue.
                return _anormals ?? (_anormals = new Dictionary<int, double>
                {
                    {3, 1.15},
                    {4, 1.46},
                    {5, 1.67},
                    {6, 1.82},
                    {7, 1.94},
                    {8, 2.03},
                    {9, 2.11},
                    {10, 2.18},
                    {11, 2.23},
                    {12, 2.29},
                    {13, 2.33},
                    {14, 2.37},
                    {15, 2.41},
                    {16, 2.44},
                    {17, 2.48},
                    {18, 2.5},
                    {19, 2.53},
                    {20, 2.56}
                });
            }
        }

        /// <summary>
        /// Backing field; null until Anormals is first read.
        /// </summary>
        private static Dictionary<int, double> _anormals;
        #endregion
    }
}
