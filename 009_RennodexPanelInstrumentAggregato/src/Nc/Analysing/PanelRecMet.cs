/*
 * A plain mutable record pairing a project id, an optional metId and an operation.
 */
namespace Rennodex.Panel.Instrument.Aggregator.Nc.Analysing
{
    public class PanelRecMet
    {

        public string projId { get; set; }
        public int? metId { get; set; }
        public PanelOperation operation { get; set; }
    }
}
