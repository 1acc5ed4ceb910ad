/*
 * Pairs the first scan of a span, which supplies start number and time, with separately set end
 * values.
 */
namespace Rennodex.A4MSD.Data.Scans {
    public class MidScan {
        public IScan Scan { get; set; }

        public int StartScanNumber => Scan.Number;

        public int EndScanNumber { get; set; }

        public float StartTime => Scan.BeginTime;

        public float EndTime { get; set; }
    }
}
