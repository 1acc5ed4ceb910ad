/*
 * An observable list of per-session ChannelsSettings collections, with no members of its own.
 */
using System.Collections.ObjectModel;

namespace Rennodex.Panel.Instrument.Aggregator.Nc
{
	public class SessionChannelsSettings : ObservableCollection<ChannelsSettings>
	{
		public SessionChannelsSettings()
		{
		}
	}
}
