/*
 * Wraps strings in Str as UTF-8 bytes and decodes them back; null is encoded as empty.
 */
using System;
using System.Text;

namespace Rennodex.Panel.MSD.Helpers
{
    public static class StrBuilder
    {
        public static Str ToStr(this string str) => new Str { Bytes = Encoding.UTF8.GetBytes(str ?? String.Empty) };

        public static string GetString(this Str str) => Encoding.UTF8.GetString(str.Bytes);
    }
}
