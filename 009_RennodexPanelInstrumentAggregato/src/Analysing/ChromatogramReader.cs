/*
 * Serves chromatogram ids, channel lists and channel X/Y data by chromatogram id. Each
 * chromatogram is loaded at level All on first request and cached for later calls. Every entry
 * point goes through the indexer, which calls OpenToRead on the cached wrapper before returning
 * it. A missing chromatogram or channel yields an empty array rather than null.
 */
using System.Collections.Concurrent;
using System.Linq;
using Analytic4.Model;
using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;
using Rennodex.Panel.Instrument.Aggregator.Nc.Helpers;

namespace Rennodex.Panel.Instrument.Aggregator.Analysing
{
    public class ChromatogramReader
    {
        /// <summary>
        /// Cache keyed by chromatogram id. Under contention, ConcurrentDictionary.GetOrAdd may run
        /// the loader more than once for the same id, and it keeps only one result.
        /// </summary>
        private readonly ConcurrentDictionary<string, ChromatogramWrapper> _chromatograms = new ConcurrentDictionary<string, ChromatogramWrapper>();

        public ChromatogramReader()
        {
        }

        public string[] GetAnalyses()
        {
            return ChromatogramUploader.GetChromatograms();
        }

        public ChromatogramWrapper this[string chromatogramId]
        {
            get
            {
                var chromatogram = _chromatograms.GetOrAdd(chromatogramId, s => ChromatogramWrapper.Load(s, ChromatogramLoadLevels.All));
                // A chromatogram whose file is not written yet loads as null; it is not kept, so a later call loads it.
                if (chromatogram == null)
                {
                    _chromatograms.TryRemove(chromatogramId, out _);
                    return null;
                }
                chromatogram.OpenToRead();
                return chromatogram;
            }
        }

        /// <summary>
        /// RefreshChannelData is called on every channel on each call, so the array is rebuilt per
        /// request rather than cached.
        /// </summary>
        public A4Channel[] GetChannels(string chromatogramId)
        {
            var chromatogram = this[chromatogramId];
            return chromatogram != null
                       ? chromatogram.Channels.Select(ch => ch.RefreshChannelData()).ToArray()
                       : new A4Channel[0];
        }

        public double[] ReadChannelDataY(string chromatogramId, string channelId, int offset)
        {
            return ReadChannelData(chromatogramId, channelId, offset, (ch, o) => ch.ReadY(o));
        }

        public double[] ReadChannelDataX(string chromatogramId, string channelId, int offset)
        {
            return ReadChannelData(chromatogramId, channelId, offset, (ch, o) => ch.ReadX(o));
        }

        /// <summary>
        /// Shared by the X and Y readers: func picks the axis and offset is passed through
        /// unchanged. Channels are matched by exact id, and if several share an id the first one
        /// wins.
        /// </summary>
        private double[] ReadChannelData(string chromatogramId, string channelId, int offset, System.Func<ChromatogramChannelWrapper, int, double[]> func)
        {
            var chromatogram = this[chromatogramId];
            if (chromatogram == null)
            {
                return new double[0];
            }

            var channel = chromatogram.Channels.FirstOrDefault(ch => ch.Channel.id == channelId);
            return channel == null ? new double[0] : func(channel, offset);
        }
    }
}
