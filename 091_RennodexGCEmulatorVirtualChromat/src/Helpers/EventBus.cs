/*
 * Static publish point: RaiseEvent passes a named value to every current OnEvent subscriber.
 */
using System;

namespace Rennodex.GCEmulator.VirtualChromatograph.Helpers
{
    public class EventBundle
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public static class EventBus
    {
        public static event Action<EventBundle> OnEvent;

        public static void RaiseEvent(EventBundle value)
        {
            // The local copy avoids a null call if the last handler detaches in between.
            var e = OnEvent;
            if (e != null) e(value);
        }
    }
}
