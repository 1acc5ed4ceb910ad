/*
 * Builds a flat ChannelProxy from a SessionChannel, taking its identity and state from the
 * channel's Info and Settings.
 */
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Instrument.Aggregator.Nc.Channels;
using Rennodex.Panel.ProxyModel;

namespace Rennodex.Panel3.Model;

public class ChannelProxy
{
    public string Id { get; set; }

    public string Name { get; set; }

    public bool IsActive { get; set; }

    public bool IsValid { get; set; }

    public ParamProxy Param { get; set; }

    public virtual double[] History { get; set; }
}

internal static class ChannelHelper
{  
    public static ChannelProxy ToChannelProxy(this SessionChannel source)
    {
        // IsActive is false when Settings is null or lacks this channel's own Id; Param stays null
        // unless Info is a ChannelInfo with a SignalParam.
        return new ChannelProxy()
        {
            Id = source.Id,
            Name = source.Info.Name,
            IsActive = source.Settings != null && source.Settings.Contains(source.Id),
            IsValid = source.Info.IsInitialized,
            Param = (source.Info as ChannelInfo)?.SignalParam?.ToParamProxy()
        };
    }
}
