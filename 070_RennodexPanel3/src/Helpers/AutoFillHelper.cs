/*
 * Builds a fill action from the first item's value, read through getter. Given an offset i and a
 * target item, the action writes that first value plus i through setter. Ints and doubles add i.
 * For strings, the last run of digits is replaced by that number plus i. Any other or null value
 * gives an action that does nothing. sources must not be empty, because sources[0] is read
 * directly.
 */
using System.Collections;
using System.Text.RegularExpressions;

namespace Rennodex.Panel3.Helpers;

public static class AutoFillHelper
{
    internal static Action<int, T> GetFillFunction<T>(IList<T> sources, Func<T, object?> getter, Action<T, object> setter)
    {
        var emptyAction = new Action<int, T>((int i, T? t) =>{ return; });

        var value0 = getter(sources[0]);
        if (value0 is int)
        {
            return new Action<int, T>((int i, T t) =>
            {
                setter(t, Convert.ToInt32(value0)+i);
                return;
            });
        }
        else if (value0 is double)
        {
            return new Action<int, T>((int i, T t) =>
            {
                setter(t, (double)value0 + i);
                return;
            });
        }
        else if (value0 is string)
        {
            // Each match swallows the non-digits around one digit run, so the last match's group 1
            // is the final number in the text.
            const string pattern = @"\D*(\d+)\D*";
            var regex = new Regex(pattern);
            var matches0 = regex.Matches((value0 as string)!);
            var matches1 = sources.Count > 1 ? regex.Matches((getter(sources[1])  as string)??"") : null;
            if (matches0.Count == 0)
                return emptyAction;
            if (!matches0.OfType<Match>().Last().Success)
                return emptyAction;
            var number = matches0.OfType<Match>().Last().Groups[1];
            // A digit run too large for an int makes Convert.ToInt32 throw OverflowException.
            var value = Convert.ToInt32(number.Value);
            if(matches1 == null||matches1.Count==0||!matches1.OfType<Match>().Last().Success)
            {
                return new Action<int, T>((int i, T t) =>
                {

                    // The index and length come from the first value. For "Vial 9" with i = 3, the
                    // "9" at index 5 is removed and "12" is inserted, giving "Vial 12".
                    setter(t, ((string)value0).Remove(number.Index, number.Length).Insert(number.Index, (value + i)+""));
                    return;
                });
            }
            else return new Action<int, T>((int i, T t) =>
            {

                setter(t, ((string)value0).Remove(number.Index, number.Length).Insert(number.Index, (value + i) + ""));
                return;
            });
        }
        return new Action<int,T>((int i,T wrapper)=>{return;});
    }

}
