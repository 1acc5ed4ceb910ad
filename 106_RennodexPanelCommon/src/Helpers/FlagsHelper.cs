using System;

namespace Rennodex.Panel.Common.Helpers
{
    public static class FlagsHelper
    {
        /// <summary>
        /// The value with the flag set (set is true) or cleared.
        /// </summary>
        public static T SetFlag<T>(this T value, T flag, bool set) where T : struct, Enum
        {
            var bits = Convert.ToUInt64(value);
            var flagBits = Convert.ToUInt64(flag);
            return (T)Enum.ToObject(typeof(T), set ? bits | flagBits : bits & ~flagBits);
        }
    }
}
