/*
 * True when every character is an ASCII digit '0' to '9'; an empty string also returns true.
 */
using System;
using System.Linq;

namespace Rennodex.Panel.HPLC.Calnoren.RID
{
    internal static class StringHelper
    {
        #region Methods
        public static Boolean IsDigitsOnly(this string str) => str.All(c => c >= '0' && c <= '9');
        #endregion
    }
}
