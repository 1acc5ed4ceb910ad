/*
 * Turns arguments into strings, null items becoming empty strings; a null array returns null.
 */
using System.Linq;

namespace Rennodex.Panel.Common.Primitives.Helpers
{
    public static class Ph
    {
        public static string[] P(params object[] @params)
        {
            if (@params == null)
                return null;
            return @params.Select(p => p?.ToString() ?? "").ToArray();
        }
    }
}
