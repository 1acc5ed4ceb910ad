/*
 * Repeats an action until a condition holds or the attempts run out.
 */
using System;

namespace Rennodex.Panel.HPLC.Calnoren.RID
{
    internal static class AchieveHelper
    {
        #region Methods
        public static Boolean Achieve(Action work, Func<Boolean> predicate, Int32 attemptsCount)
        {
            while(!predicate() && attemptsCount-- > 0)
                work();

            // When every attempt fails, the count ends at -1 and this is false.
            return attemptsCount >= 0;
        }
        #endregion
    }
}
