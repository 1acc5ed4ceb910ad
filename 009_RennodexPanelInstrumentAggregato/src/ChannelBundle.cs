/*
 * Groups what one channel needs while it is processed: its session channel and that channel's
 * writer, a chromatogram channel wrapper, the Y and X file streams, and settable flags, positions
 * and counts for each of the two files.
 */
using System.IO;
using Rennodex.Panel.Instrument.Aggregator.Nc.Channels;
using Rennodex.Panel.Instrument.Aggregator.Nc.Helpers;

namespace Rennodex.Panel.Instrument.Aggregator
{
    internal class ChannelBundle
    {
        /// <summary>
        /// Starts true; nothing in this class changes it.
        /// </summary>
        public bool Break { get; set; } = true;

        public ChannelBundle(ISessionChannel channel, ChromatogramChannelWrapper a4Channel, int? chromatogramId, FileStream fileY, FileStream fileX)
        {
            // The writer is read from the session channel once, here.
            ChannelWriter = channel.ChannelWriter;
            FileY = fileY;
            FileX = fileX;
            Channel = a4Channel;
            SessionChannel = channel;
        }

        public ISessionChannel SessionChannel { get; }
        public IChannelWriter ChannelWriter { get; }

        public ChromatogramChannelWrapper Channel { get; }

        public FileStream FileY { get; }

        public FileStream FileX { get; }

        public bool YCreatedOnServer { get; set; }

        public bool XCreatedOnServer { get; set; }

        public int LastPositionY { get; set; }
        
        public int LastPositionX { get; set; }

        public int CountY { get; set; }
        
        public int CountX { get; set; }
    }
}
