/*
 * Lists every readable public property as a tab-indented name, padded to ten characters, and its
 * value, one per line joined with CRLF.
 */
using System.Linq;

namespace Rennodex.Panel.Common.Primitives.Helpers
{
    public static class ObjectToStringHelper
    {
        public static string Stringify(this object source)
        {
            var lines = source
                .GetType()
                .GetProperties()
                .Where(p => p.CanRead)
                .Select(p => $"\t{p.Name,-10} = {p.GetValue(source)}");
            return string.Join("\r\n", lines);
        }
    }
}
