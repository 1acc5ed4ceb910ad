/*
 * Broadcasts a named value to every subscriber of the static OnEvent; with none attached,
 * RaiseEvent does nothing.
 */
using System;

namespace Rennodex.Panel.Common.Primitives.Helpers
{
    public static class GlobalEvents
    {
        public static event Action<string, object> OnEvent;

        public static void RaiseEvent(string name, object value)
        {
            OnEvent?.Invoke(name, value);
        }
    }
}
