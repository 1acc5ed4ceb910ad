/*
 * Moves peripheral settings in both directions between IPeripheralSettings and
 * PeripheralSettingsProxy using ObjectCopy.CopyTo.
 */
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Peripheral.Common;

namespace Rennodex.Panel.Aggregator.Scheduler.Proxy
{
    public class PeripheralSettingsProxy
    {
        public string ModeState { get; set; }

        public string AnalysisState { get; set; }

        public int StartChannel { get; set; }

        public int VialNumber { get; set; }

        public double Volume { get; set; }

        public double AnalysisTime { get; set; }
    }

    internal static class PeripheralSettingsProxyHelper
    {

        /// <summary>
        /// Each call creates a new proxy, so edits to it reach the source only through
        /// ToPeripheralSettings.
        /// </summary>
        public static PeripheralSettingsProxy ToProxy(this IPeripheralSettings source)
        {
            var result = new PeripheralSettingsProxy();
            ObjectCopy.CopyTo(source, result);
            return result;
        }

        /// <summary>
        /// Writes into the caller's existing settings object instead of creating a new one, so the
        /// target keeps its identity.
        /// </summary>
        public static void ToPeripheralSettings(this PeripheralSettingsProxy source, IPeripheralSettings target)
        {
            ObjectCopy.CopyTo(source, target);
        }
    }
}
