using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Rennodex.Panel.Common.Helpers
{
    /// <summary>
    /// Reads a param value as typed values. A value that is a collection gives one value per
    /// element, a string counts as one value, and null gives none. Conversion uses the invariant
    /// culture; an element that does not convert gives the default of T.
    /// </summary>
    public static class ParamValueHelper
    {
        /// <summary>
        /// Without a getter the assigned value is read.
        /// </summary>
        public static IEnumerable<T> GetValues<T>(this Param param, Func<Param, object> valueGetter = null)
        {
            var value = (valueGetter ?? (p => p.Assigned))(param);
            if (value == null) return new List<T>();
            if (value is IEnumerable enumerable and not string)
            {
                return enumerable.OfType<object>().Select(ConvertValue<T>).ToArray();
            }
            return new List<T> { ConvertValue<T>(value) };
        }

        /// <summary>
        /// The first value, or the default of T when there is none.
        /// </summary>
        public static T GetValue<T>(this Param param, Func<Param, object> valueGetter = null)
        {
            return param.GetValues<T>(valueGetter).FirstOrDefault();
        }

        /// <summary>
        /// The values as invariant text joined by "; ".
        /// </summary>
        public static string GetStringValue(this Param param, Func<Param, object> valueGetter = null)
        {
            return string.Join("; ", param.GetValues<string>(valueGetter));
        }

        private static T ConvertValue<T>(object source)
        {
            try
            {
                return (T)Convert.ChangeType(source, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
            }
            return default;
        }
    }
}
