using System;
using System.Globalization;
using System.Linq;

namespace Rennodex.Chromatogram.Model.Helpers
{
    public static class ExtrasHelper
    {
        public static Extra GetExtra(this Extras extras, string key)
        {
            return extras == null ? null : extras.FirstOrDefault(e => e.Key == key);
        }

        public static bool IsExtraExist(this Extras extras, string key)
        {
            return extras.GetExtra(key) != null;
        }

        /// <summary>
        /// Replaces the value of the extra with the same key, or adds the extra.
        /// </summary>
        public static void AddOrSet(this Extras extras, Extra extra)
        {
            var old = extras.GetExtra(extra.Key);
            if (old == null) extras.Add(extra);
            else old.Value = extra.Value;
        }

        public static void AddOrSet(this Extras extras, string key, object value)
        {
            extras.AddOrSet(new Extra { Key = key, Value = value });
        }

        /// <summary>
        /// The value under key converted to T; defaultValue when the key is absent or the value
        /// does not convert.
        /// </summary>
        public static T GetExtraValue<T>(this Extras extras, string key, T defaultValue)
        {
            var extra = extras.GetExtra(key);
            if (extra == null || extra.Value == null) return defaultValue;
            if (extra.Value is T) return (T)extra.Value;
            try
            {
                var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                if (type.IsEnum) return (T)Enum.Parse(type, extra.Value.ToString());
                return (T)Convert.ChangeType(extra.Value, type, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
    }
}
