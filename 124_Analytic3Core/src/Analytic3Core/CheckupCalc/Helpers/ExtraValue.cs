/*
 * Reads and writes values in an Extras store under a key taken from the name of the calling
 * property accessor.
 */
using System.Reflection;
using Rennodex.Chromatogram.Model;

namespace Analytic3Core.CheckupCalc.Helpers
{
    static class ExtraValue
    {
        private const string PREFIX = "Checkup_";
        public static T GetValue<T>(this MethodBase method, Extras extras, T defaultValue, bool usePrefix = true)
        {
            // Substring(4) strips "get_" or "set_", so get_GraphMinX gives "GraphMinX", or
            // "Checkup_GraphMinX" when the prefix is used.
            string key = usePrefix ? PREFIX + method.Name.Substring(4) : method.Name.Substring(4);
            var extra = extras[key];
            if (extra != null)
            {
                if (extra.Value != null)
                {
                    // A missing entry, a null value or a value of another type all yield
                    // defaultValue instead of throwing.
                    return extra.Value is T ? (T) extra.Value : defaultValue;
                }
                return defaultValue;
            }
            return defaultValue;
        }

        public static void Setvalue<T>(this MethodBase method, Extras extras, T value, string description, bool usePrefix = true, string group = "")
        {
            string key = usePrefix ? PREFIX + method.Name.Substring(4) : method.Name.Substring(4);
            var extra = new Extra
            {
                Key = key,
                Value = value,
                Name = description,
                Group = group
            };
            // The entry returned by Item is the one updated, so its group and value are set again
            // after the lookup.
            extra = extras.Item(extra);
            extra.Group = group;
            extra.Value = value;
        }

        /// <summary>
        /// Same lookup, with default(T) as the fallback.
        /// </summary>
        public static T GetValue<T>(this MethodBase method, Extras extras, bool usePrefix = true)
        {
            return GetValue(method, extras, default(T), usePrefix);
        }
    }
}
