/*
 * Collects calculation remarks as bit flags in the inherited set, and keeps a list of the objects
 * attached each time a flag was raised. Three flags are defined here. The first two form the
 * critical mask, and only they have message text. The third is queried on its own through
 * HaveCalcTryRemarks and CalcTryRemarks. ToString writes one line for each flag returned by
 * ToList.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rennodex.NaturalGas.Plugins.Base;
using Rennodex.NaturalGas.Plugins.Utils;

namespace Rennodex.NaturalGas.Calculations.GOST_P_53367_2009
{
    public class RemarksGost53367 : SetClass
    {
        #region Constants

        /// <summary>
        /// Powers of two, so several remarks can be combined in one value.
        /// </summary>
        public const uint DontHaveSera = 1;
        public const uint HaveDifferentComponents = 2;
        public const uint ConcecntrationIsNotTry = 4;

        /// <summary>
        /// Maps each raised flag to everything attached with it. Entries are created on demand and
        /// never removed here.
        /// </summary>
        readonly Dictionary<uint, List<object>> _remarksDic = new Dictionary<uint, List<object>>();
        /// <summary>
        /// Equals DontHaveSera | HaveDifferentComponents (1 | 2). For example, a state of 5 gives 5
        /// &amp; 3 = 1, which is critical, while a state of 4 gives 0, which is not.
        /// </summary>
        private const uint CriticalRemarks = 3;
        public Dictionary<uint, List<object>> RemarksDic { get { return _remarksDic; } }

        #endregion

        #region Methods

        /// <summary>
        /// Creates the list the first time a flag is used, so repeated calls with the same flag
        /// accumulate values. Each call also adds the flag to the inherited set.
        /// </summary>
        public void AddRemark(uint remark, object value)
        {
            if (!_remarksDic.ContainsKey(remark))
                _remarksDic.Add(remark, new List<object>());
            _remarksDic[remark].Add(value);
            Add(remark);
        }

        private bool IsIntersect(uint values)
        {
            return Intersect(values) != 0;
        }

        /// <summary>
        /// Bitwise AND of the current state with the mask. The result is 0 when no masked flag is
        /// set.
        /// </summary>
        private uint Intersect(uint values)
        {
            return State & values;
        }

        #endregion

        #region Properties

        public bool HaveCriticalRemarks { get { return IsIntersect(CriticalRemarks); } }

        public bool HaveCalcTryRemarks { get { return IsIntersect(ConcecntrationIsNotTry); } }

        /// <summary>
        /// Only flags inside the ConcecntrationIsNotTry mask are passed to ToList.
        /// </summary>
        public List<uint> CalcTryRemarks { get { return ToList(Intersect(ConcecntrationIsNotTry)); } }

        #endregion

        #region Operators

        /// <summary>
        /// Message text for each critical flag. Any other value, including ConcecntrationIsNotTry,
        /// gives an empty string.
        /// </summary>
        private static string ToString(uint value)
        {
            switch (value)
            {
                case DontHaveSera:
                    return @"В хротматограмме отсутсвуют серосодержащие компоненты";
                case HaveDifferentComponents:
                    return @"Хроматограммы имеют разнородный состав";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Modifies the source object and then returns a shallow copy of it. The copy shares the
        /// same remark dictionary, and a null source yields null.
        /// </summary>
        public static RemarksGost53367 operator +(RemarksGost53367 source, uint value)
        {
            if (ReferenceEquals(source, null))
                return null;
            source.Add(value);
            return (RemarksGost53367) source.MemberwiseClone();
        }

        /// <summary>
        /// Works like the + operator but removes the flag. It also modifies the source before
        /// returning the shallow copy.
        /// </summary>
        public static RemarksGost53367 operator -(RemarksGost53367 source, uint value)
        {
            if (ReferenceEquals(source, null))
                return null;
            source.Sub(value);
            return (RemarksGost53367)source.MemberwiseClone();
        }

        #endregion

        /// <summary>
        /// Each entry ends with "|" and a newline. A flag with no message produces only "|" on its
        /// line.
        /// </summary>
        public override string ToString()
        {
            var values = ToList();
            var builder = new StringBuilder();
            foreach (var value in values)
                builder.Append(string.Format("{0}|\n", ToString(value)));

            return builder.ToString();
        }
    }
}
