/*
 * Holds an analysis length and a total segment length as plain doubles.
 */
namespace Rennodex.MSD.Settings {
    class CheckAnalyseLength {
        public double AnalyseLength { get; set; }
        public double SegmentsLength { get; set; }
    }
}
