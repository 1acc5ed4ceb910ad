/*
 * Exposes SignalR hub contexts and the endpoint route builder as process-wide static properties,
 * so code without dependency injection can reach hub clients. Every property reads null until
 * assigned, so assignment must come first. Per-profile aggregator contexts sit in a concurrent
 * dictionary keyed by profile id, read through GetAggregator.
 */
namespace Rennodex.Panel3
{
	using System.Collections.Concurrent;
	using Rennodex.Panel3.Communication;
	using Microsoft.AspNetCore.Routing;
	using Microsoft.AspNetCore.SignalR;

	public static class HubContextProvider
	{
		private static readonly ConcurrentDictionary<string, IHubContext<AggregatorManagerChannel>> _aggregators
			= new ConcurrentDictionary<string, IHubContext<AggregatorManagerChannel>>();

		public static IHubContext<ProfileManagerChannel> ProfileManagerChannel { get; set; }

		public static IHubContext<AggregatorManagerChannel> AggregatorManagerChannel { get; set; }

		public static IHubContext<AggregatorManagerChannel> GetAggregator(string profileId)
		{
            // An unknown profile id returns null instead of throwing, while a null id makes
            // TryGetValue throw ArgumentNullException.
            if (!_aggregators.TryGetValue(profileId, out var aggregator))
            {
                return null;
            }

			return aggregator;
		}

		public static IEndpointRouteBuilder EndpointRouteBuilder { get; set; }
		public static IHubContext<AggregatorChannel> Aggregator { get; set; }
		public static IHubContext<SchedulerChannel> Scheduler { get; set; }
		public static IHubContext<MaintenanceChannel> Maintenance { get; set; }
		public static IHubContext<ServiceChannel> ServiceChannel { get; set; }
		public static IHubContext<MsdChannel> MsdChannel { get; set; }
		public static IHubContext<TunnelChannel> Tunnel { get; set; }
		public static IHubContext<ServiceOperationsChannel> ServiceOperationsChannel { get; set; }
	}
}
