/*
 * A session-level wrapper for one MSD channel. It builds the channel's MsdChannelInfo at
 * construction, and on each Start it builds a new MsdChannelWriter in the given storage folder. Id
 * is the channel's id as a string, which also names the writer's folder. ChannelWriter stays null
 * until Start is called. Disposing the channel disposes the current writer, and Stop does nothing.
 */
using System;
using Rennodex.A4MSD.ChannelBuilder.BuilderClasses;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Nc.Helpers;

namespace Rennodex.Panel.Instrument.Aggregator.Nc.Channels
{
    public class MsdSessionChannel : ISessionChannel, Rennodex.Panel.Common.Helpers.IIdentifiable<string>, IDisposable
    {
        private readonly MSDChannel _channel;
        private readonly IMSDInstrument _instrument;
        public MsdSessionChannel(MSDChannel channel, IMSDInstrument instrument)
        {
            _channel = channel;
            _instrument = instrument;
            Info = new MsdChannelInfo(channel, instrument);
        }

        public string Id => $"{_channel.Id}";

        public void Dispose()
        {
            ChannelWriter?.Dispose();
        }

        public IChannelInfo Info { get; }

        public IChannelWriter ChannelWriter { get; private set; }

        public void Start(double analysisTime, string storageFolder)
        {
            // Calling Start again disposes the previous writer before replacing it.
            ChannelWriter?.Dispose();
            ChannelWriter = new MsdChannelWriter(this, storageFolder);
        }

        public void Stop()
        {
        }
        public MSDChannel MsdChannel=>_channel;
    }
}
