/*
 * Contract for a UPS client that exposes its latest data and connection state.
 */
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.PowerTools.UpsClients
{
    public interface IUpsClient : IPluginInfo
    {
        UpsClientData Data { get; }
        bool IsConnected { get; }
    }
}
