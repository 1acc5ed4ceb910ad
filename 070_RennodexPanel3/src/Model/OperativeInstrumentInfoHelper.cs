/*
 * Converts two sources into OperativeInstrumentInfo. One is an instrument paired with its
 * description; the other is a peripheral device, read through its communication channel. The
 * peripheral form leaves SerialNumber and CanUpdateTouchScreen at their defaults.
 */
using Rennodex.Panel.Aggregator.Scheduler.Communication;
using Rennodex.Panel.Common;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Peripheral.Common;
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.Panel3.Model;

public static class OperativeInstrumentInfoHelper
{
    /// <summary>
    /// Id, plugin and serial number come from the InstrumentInfo key. Connection state and
    /// touch-screen support come from the live instrument; support is true only when it implements
    /// ITouchScreenUpdater.
    /// </summary>
    public static OperativeInstrumentInfo ToOperativeInstrumentInfo(this KeyValuePair<InstrumentInfo, IInstrument> source)
    {
        return new OperativeInstrumentInfo
        {
            Id = source.Key.Id,
            PluginId = source.Key.PluginId,
            SerialNumber = source.Key.SerialNumber,
            IsConnected = source.Value.IsConnected,
            CanUpdateTouchScreen = source.Value is ITouchScreenUpdater
            
        };
    }
    public static OperativeInstrumentInfo ToOperativeInstrumentInfo(this IPeripheralDevice d)
    {
        return new OperativeInstrumentInfo
        {
            Id = (d.Communication.Channel as DirectPeripheralChannel)?.InstrumentId,
            IsConnected = d.Communication.Channel.IsConnected,
            PluginId = (d.Communication.Channel.Owner as IPluginMetadata)!.Id
        };
    }
}
