/*
 * Passes each raised EventBundle, a name plus any value, synchronously to every OnEvent handler;
 * with no handlers it does nothing.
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
            OnEvent?.Invoke(value);
        }
    }
}
