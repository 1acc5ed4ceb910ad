/*
 * Plain settable values for one start channel: its number, analysis time, blowing time and waiting
 * time.
 */
namespace Rennodex.Panel.Instrument.Aggregator
{
    public class StartChannelSettings
    {
        public int Number { get; set; }

        public double AnalysisTime { get; set; }

        public double BlowingTime { get; set; }

        public double WaitingTime { get; set; }
    }
}
