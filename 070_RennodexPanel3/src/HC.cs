/*
 * Keeps one settable hub context per hub type, since each HC<T> has its own static.
 */
namespace Rennodex.Panel3
{
	using Rennodex.Panel3.Communication;
	using Microsoft.AspNetCore.SignalR;

	public static class HC<T> where T : Hub
	{
		public static IHubContext<T> Context { get; set; }
	}
}
