/*
 * Holds one fixed detection channel: its wavelength, an optional name, and a width that stays 1
 * unless assigned.
 */
namespace Rennodex.Panel.Instrument.Aggregator
{
    public class FixChannel
    {
        public double WaveLength { get; set; }
        public double ChannelWidth
        {
            get => _channelWidth;
            set => _channelWidth = value;
        }

        private double _channelWidth = 1;

        public string Name { get; set; }
    }
}
