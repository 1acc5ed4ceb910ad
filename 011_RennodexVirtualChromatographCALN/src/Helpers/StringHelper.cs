using System.Linq;

namespace Rennodex.VirtualChromatograph.CALNOREN.Helpers
{
    internal static class StringHelper
    {
        /// <summary>
        /// True for an empty string. Only ASCII 0–9 count, unlike char.IsDigit.
        /// </summary>
        public static bool IsDigitsOnly(this string str)
        {
            return str.All(c => c >= '0' && c <= '9');
        }
    }
}
