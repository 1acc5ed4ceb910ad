using System;
using System.Collections.Concurrent;

namespace Rennodex.Chromatogram.Model.Helpers
{
    /// <summary>
    /// Operations the data system offers to plugins by name (e.g. "CacheAdd"), for plugins to attach to their
    /// messages; the data system registers them.
    /// </summary>
    public static class OperationManager
    {
        private static readonly ConcurrentDictionary<string, Action> Actions = new ConcurrentDictionary<string, Action>();

        public static void Register(string name, Action action)
        {
            Actions[name] = action;
        }

        /// <summary>The operation registered under name; null when there is none.</summary>
        public static Action GetAction(string name)
        {
            Action action;
            return Actions.TryGetValue(name, out action) ? action : null;
        }
    }
}
