/*
 * Keeps one settings entry per channel id, each linked to the current Param. Analysis-data params
 * attach to an existing entry or create one, and removing a param only detaches it.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Instrument.Aggregator.Nc.Channels;
using System.Collections.ObjectModel;
using System.Linq;

namespace Rennodex.Panel.Instrument.Aggregator.Nc
{
	public class ChannelsSettings : ObservableCollection<ChannelSettings>
	{
		public ChannelsSettings()
		{
		}

		/// <summary>
		/// Linear search that returns the first entry with this id, or null when none matches.
		/// </summary>
		public ChannelSettings this[string id] => this.FirstOrDefault((ch) => ch.Id == id);

		public ChannelSettings this[Param param] => this[SessionChannelId.GetChannelId(param)];

		public object Owner { get; set; }

		public void AddParam(Param param)
		{
			// Params without the AnalysisData flag are ignored, so they never get an entry.
			if (!param.Info.Category.HasFlag(ParamCategory.AnalysisData))
			{
				return;
			}
			var id = SessionChannelId.GetChannelId(param);
			var channelSettings = this[id];
			// If an entry with the same id exists, it takes the new Param instead of being
			// duplicated.
			if (channelSettings != null)
			{
				channelSettings.Param = param;
				return;
			}
			this.Add(new ChannelSettings { Param = param });
		}

		public void RemoveParam(Param param)
		{
			// The entry stays in the collection with a null Param, so its settings remain for a
			// later AddParam with the same id.
			var channelSettings = this.FirstOrDefault((ch) => ch.Param == param);
			if (channelSettings == null)
			{
				return;
			}
			channelSettings.Param = null;
		}
	}
}
