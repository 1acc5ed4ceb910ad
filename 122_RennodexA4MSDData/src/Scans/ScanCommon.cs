/*
 * Shared scan header fields that MSRecordUtils writes and reads as a 10-byte block before each
 * scan's data.
 */
using Rennodex.A4MSD.Model.Utils;

namespace Rennodex.A4MSD.Data.Scans {
    public abstract class ScanCommon {
        public float BeginTime { get; set; }
        public ushort NumScanInGroup { get; set; }
        public ushort NumSegment { get; set; }
        public short NumScanInClassicMode { get; set; }
    }
}
