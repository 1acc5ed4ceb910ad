/*
 * Contract for a maintenance operation: an activity flag, a counter against a maximum, its units,
 * reset and signaled state.
 */
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.Panel3.Maintenance
{
    public interface IMaintenanceOperation: IPluginInfo, IPluginMetadata
    {
        string ActionId { get; }
        bool IsActive { get; set; }
        string Units { get; }
        int Counter { get; }
        int MaxCount { get; set; }

        void Reset();
        
        bool IsSignaled { get; }
    }
}
