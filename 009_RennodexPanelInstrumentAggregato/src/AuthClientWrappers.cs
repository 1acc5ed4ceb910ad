/*
 * Lazily creates one shared instance that caches a single AuthClientWrapper per auth URL in a
 * concurrent dictionary, creating each wrapper on first request for that URL.
 */
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Instrument.Aggregator
{
	public class AuthClientWrappers
	{
		private static AuthClientWrappers _instance;
		public static AuthClientWrappers Instance => _instance ??= new AuthClientWrappers();

		private readonly System.Collections.Concurrent.ConcurrentDictionary<string, AuthClientWrapper> _wrappers = new();
		private AuthClientWrappers()
		{
			
		}

		public AuthClientWrapper this[string authUrl] =>
		_wrappers.GetOrAdd(authUrl, s => new AuthClientWrapper(authUrl));
	}
}
