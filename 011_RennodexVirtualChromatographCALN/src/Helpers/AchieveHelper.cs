/*
 * Retries an action until a condition holds, and reports whether the condition held before the
 * attempt budget ran out.
 */
using System;

namespace Rennodex.VirtualChromatograph.CALNOREN.Helpers
{
    internal static class AchieveHelper
    {
        #region Methods
        public static bool Achieve(
            Action work,
            Func<bool> predicate,
            int attemptsCount)
        {
            while (!predicate() && attemptsCount-- > 0)
            {
                work();
            }
            // With 2 attempts and a condition that is never true, the count ends at -1, so the
            // result is false.
            return attemptsCount >= 0;
        }
        #endregion
    }
}
