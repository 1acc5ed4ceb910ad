/*
 * Builds a fresh A4Channel from a session channel's info. Each call gets a new id, is marked
 * permanent and starts with empty samples_data. Channels whose info is 3D also get DMD scan and
 * wavelength settings. When the info is an IMsdChannelInfo, its component id goes to the detector
 * and its ranges and scan go into extra values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Analytic4.Model;
using Rennodex.Panel.Instrument.Aggregator.Nc.Channels;

namespace Rennodex.Panel.Instrument.Aggregator.Nc.Helpers
{
    public static class ChannelConverter
    {
	    public static A4Channel ToA4Channel(this ISessionChannel sessionChannel)
	    {
		    var a4Channel = new A4Channel
		    {
			    id = Guid.NewGuid().ToString("N").ToUpperInvariant(),
			    is_integrable = sessionChannel.Info.Integrable,
			    is_permanent = true,
			    name = sessionChannel.Info.Name,
			    samples_info = new A4SamplesInfo
			    {
				    frequency = sessionChannel.Info.Frequency,
				    start_time = sessionChannel.Info.StartTime,
				    extra = new A4SamplesInfoExtra(),
				    response_unit = sessionChannel.Info.ResponseUnit
			    },
			    info = new A4ChannelInfo
			    {
				    original_id = sessionChannel.Id,
				    detector = new A4DetectorInfo
				    {
					    name = sessionChannel.Info.ShortId,
					    adds = sessionChannel.Info.Adds,
					    componentId = (sessionChannel.Info as IMsdChannelInfo)?.ComponentId
				    },
				    dmdInfo = sessionChannel.Info.Is3D
					    ? new A4DMDInfo
					    {
						    count_per_scan = sessionChannel.Info.CountPerScan!,
						    start_scan = sessionChannel.Info.StartScan!,
						    end_scan = sessionChannel.Info.EndScan!,
						    panel_channels = sessionChannel.Info.FixChannels
							    .Select(f => new A4DMDBuildChannel {wave = f.WaveLength!, waveWidth = f.ChannelWidth}).ToArray()
					    }
					    : null,
			    },
			    samples_data = Array.Empty<double?>()
		    };

		    // Channels whose info is not an IMsdChannelInfo leave extra unset.
		    var a4Ch = (sessionChannel.Info as IMsdChannelInfo);
		    if (a4Ch != null)
		    {
			    var extraVals = new Dictionary<string, object>();
			    a4Channel.extra = new A4ChannelExtra
			    {
				    values = extraVals
			    };
			    // The keys "msd-ranges" and "msd-scan" are how these values are found again in
			    // extra.
			    extraVals["msd-ranges"] = a4Ch.Ranges;
			    extraVals["msd-scan"] = a4Ch.Scan;
		    }

		    return a4Channel;
	    }
    }
}
