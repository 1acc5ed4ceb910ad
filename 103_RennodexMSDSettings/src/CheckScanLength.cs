/*
 * Pairs a Segment with a scan length and a setup length.
 */
namespace Rennodex.MSD.Settings {
    class CheckScanLength {
        public Segment Segment { get; set; }
        public double ScanLength { get; set; }
        public double SetupLength { get; set; }
    }
}
