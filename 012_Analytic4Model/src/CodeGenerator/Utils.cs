using System;

namespace Analytic4.Model.CodeGenerator
{
    public static class Utils
    {
        /// <summary>
        /// Ordinal replace-all that resumes searching after the inserted text, so a replacement
        /// containing search is not scanned again.
        /// </summary>
        public static string ReplaceEx(this string source, string search, string replace)
        {
            string target = source;
            var increment = 0;

            var iPos = target.IndexOf(search, 0, StringComparison.Ordinal);
            while (iPos > -1)
            {
                target = target.Substring(0, iPos) + replace + target.Substring(iPos + search.Length);
                increment = iPos + replace.Length;
                // The bound checks the current length, not the original one, so when replace is
                // longer than search, matches near the end of the grown string are still visited.
                if (increment < target.Length)
                {
                    iPos = target.IndexOf(search, increment, StringComparison.Ordinal);
                }
                else
                {
                    break;
                }
            }

            return target;

        }
    }
}
