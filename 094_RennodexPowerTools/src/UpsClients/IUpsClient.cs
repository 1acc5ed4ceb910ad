/*
 * Contract for a UPS client: plugin identity, current data, connection state and disposal.
 */
using System;
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.PowerTools.UpsClients
{
	public interface IUpsClient : IPluginInfo, IPluginMetadata, IDisposable
	{
		UpsClientData Data { get; }

		bool IsConnected { get; }
	}
}
