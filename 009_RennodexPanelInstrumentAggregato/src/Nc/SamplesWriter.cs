using System.IO;
using Analytic4.DBClient;
using Rennodex.Panel.Instrument.Aggregator.Nc.Helpers;

namespace Rennodex.Panel.Instrument.Aggregator.Nc
{
	/// <summary>
	/// Points to a channel's X or Y sample file. Any type other than x selects the Y file.
	/// </summary>
	public class SamplesWriter
	{
		public SamplesWriter(string channelDir, SamplesType samplesType)
		{
			FileName = Path.Combine(channelDir, samplesType == SamplesType.x
				? ChromatogramWrapper.ChannelXDataFileName
				: ChromatogramWrapper.ChannelYDataFileName);
		}

		public string FileName { get; }
	}
}
