/*
 * Pairs a Segment with a scan rate; MaxRate is set once, in the constructor, to MAXRATE (20000)
 * and cannot be changed from outside.
 */
namespace Rennodex.MSD.Settings {
    class CheckScanRate {
        public const double MAXRATE = 20000.0;
        public CheckScanRate() {
            MaxRate = MAXRATE;
        }
        public Segment Segment { get; set; }
        public double ScanRate { get; set; }
        public double MaxRate { get; private set; }
    }
}
