/*
 * LINQ-style extensions over instrument pairs keyed by InstrumentInfo. One narrows a mixed set to
 * a single instrument type, and the other runs an action on each pair, either inline or through
 * the panel's thread helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel.Instrument.Aggregator.Helpers
{
    internal static class InstrumentsHelper
    {
        public static void AllInstruments<T>(this IEnumerable<KeyValuePair<InstrumentInfo, T>> instruments, Action<InstrumentInfo, T> action, bool isAsync = false) where T: IInstrument
        {
            foreach (var instrument in instruments)
            {
                var tmpInstrument = instrument;
                // In async mode the method returns before the actions run, and they may run in any
                // order or at the same time.
                if (isAsync)
                {
                    PanelThreadHelper.QueueUserWorkItem(() => action(tmpInstrument.Key, tmpInstrument.Value));
                }
                else
                {
                    action(instrument.Key, instrument.Value);
                }
            }
        }

        public static IEnumerable<KeyValuePair<InstrumentInfo, T>> ToInstruments<T>(this IEnumerable<KeyValuePair<InstrumentInfo, IInstrument>> instruments) where T: IInstrument
        {
            // Entries whose value is not a T, including nulls, are dropped. The query is lazy and
            // re-reads the source on each enumeration.
            return instruments.Where(i => i.Value is T).Select(i => new KeyValuePair<InstrumentInfo, T>(i.Key, (T)i.Value));
        }
    }
}
