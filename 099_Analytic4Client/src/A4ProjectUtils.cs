/*
 * Treats a nested project name as one string whose levels are joined by the "@_@" separator.
 * ToProjectsArray splits such a string into levels and drops empty ones, and Combine joins levels
 * back together. The other helpers split, trim or compare these level arrays and then rejoin them
 * through Combine. ReplaceSeparatorSymbols turns slash, backslash and pipe characters into the
 * separator, and PretifyProjectName shows the levels joined by slashes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Analytic4.Client
{
    public static class A4ProjectUtils
    {
        private static readonly string separator = "@_@";
        private static readonly char[] replacableBadSymbols = new char[] { '/', '\\', '|' };

        public static string[] ToProjectsArray(string fullProjectName)
        {
            if (!string.IsNullOrEmpty(fullProjectName))
                return fullProjectName.Split(new string[] { separator }, StringSplitOptions.RemoveEmptyEntries);
            else
                return new string[0];
        }

        public static bool IsNestedProject(string fullProjectName)
        {
            return !string.IsNullOrEmpty(fullProjectName) && fullProjectName.IndexOf(separator, StringComparison.InvariantCulture) > -1;
        }

        public static string Combine(IEnumerable<string> names, string symbol = null)
        {
            var smb = symbol ?? separator;
            // Each name is split before joining, so an entry that already contains separators adds
            // all of its levels. Empty levels disappear, and an empty sequence yields "".
            return names.SelectMany(ToProjectsArray).Aggregate("", (acc, c) => string.IsNullOrEmpty(acc) ? c : acc + smb + c);
        }

        public static string GetParentName(string fullProjectName)
        {
            var names = ToProjectsArray(fullProjectName);
            // An empty name or a single level has no parent, so the result is an empty string.
            if (names.Length < 2)
                return "";
            System.Array.Resize(ref names, names.Length - 1);
            return Combine(names);
        }

        public static string GetShortProjectName(string fullSourceProjectName, string fullProjectName)
        {
            var prj = ToProjectsArray(fullProjectName);
            var src = ToProjectsArray(fullSourceProjectName);

            int idx = 0;
            var n = Math.Min(src.Length, prj.Length);
            // Counts the leading levels that both names share. For example, source A@_@B and
            // project A@_@B@_@C stop at idx 2, which leaves C.
            while (idx < n)
            {
                if (src[idx] != prj[idx])
                    break;
                idx++;
            }

            // Identical names give an empty string, and a source with no shared prefix returns the
            // whole project name.
            return Combine(prj.Where((val, indx) => indx >= idx));
        }

        public static string ReplaceSeparatorSymbols(string fullProjectName)
        {
            string res = "";
            for (int i = 0; i < fullProjectName.Length; i++)
            {
                // Each slash, backslash or pipe becomes the three-character separator, so "a/b"
                // turns into "a@_@b".
                if (replacableBadSymbols.Any(a => a == fullProjectName[i]))
                    res += A4ProjectUtils.separator;
                else
                    res += fullProjectName[i];
            }
            return res;
        }

        public static string PretifyProjectName(string fullProjectName)
        {
            return Combine(fullProjectName.Split(new[] { separator }, System.StringSplitOptions.RemoveEmptyEntries), "/");
        }
    }
}
