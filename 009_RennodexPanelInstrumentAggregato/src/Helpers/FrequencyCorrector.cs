/*
 * Once a second, estimates each marked channel's actual rate from its writer position and smooths
 * it into the channel info. The constructor starts a thread-pool timer and a stopwatch, and each
 * tick walks the shared channel list, skipping unmarked channels and those without a writer.
 * Dispose stops both.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Nc.Channels;

namespace Rennodex.Panel.Instrument.Aggregator.Helpers
{
    public class FrequencyCorrector : IDisposable
    {
        readonly Timer _timer;
        readonly IList<SessionChannel> _channels;

        const int CorrectionInterval = 1000;

        readonly Stopwatch _stopWatch;

        public FrequencyCorrector(IList<SessionChannel> channels)
        {
            _channels = channels;
            _timer = new Timer(CorrectFrequency);
            _timer.Change(CorrectionInterval, CorrectionInterval);
            _stopWatch = new Stopwatch();
            _stopWatch.Start();
        }

        void CorrectFrequency(object state)
        {
            _channels.ProcessAll(CorrectChannelFrequency);
        }

        void CorrectChannelFrequency(SessionChannel channel)
        {
            if (!channel.Info.Marker)
            {
                return;
            }

            if (channel.ChannelWriter == null)
            {
                return;
            }

            // The rate is position over seconds since construction, then averaged with the old
            // value: position 5000 at 2500 ms gives 2000, and an old value of 1000 becomes 1500.
            var calculatedFrequency = channel.ChannelWriter.Position / (_stopWatch.ElapsedMilliseconds / 1000.0);
            channel.Info.ActualFrequency = (calculatedFrequency + channel.Info.ActualFrequency) / 2;
        }

        public void Dispose()
        {
            _timer.Dispose();
            _stopWatch.Stop();
        }
    }
}
