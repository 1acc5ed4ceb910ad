/*
 * Extension methods that turn an instrument ScanPacket into the data layer's CentroidScan or
 * ProfileScan. They copy the counter and segment, convert Time10us to seconds through
 * MsdTimeHelper, and narrow numbers to float.
 */
using System.Linq;
using Rennodex.A4MSD.Data.Scans;
using Rennodex.Panel.MSD.Helpers;

namespace Rennodex.Panel.MSD
{
    static class ScanConverter
    {
        public static CentroidScan ToCentroidScan(this ScanPacket scanPacket)
        {
            // The intensity and mass arrays come from the same Centroids in the same order, so
            // ArY[i] and ArX[i] describe one peak and Count equals their length.
            // NumScanInClassicMode is Scan plus one, so Scan 0 becomes 1.
            return new CentroidScan
            {
                Number = (int) scanPacket.Counter,
                NumSegment = scanPacket.Segment,
                BeginTime = (float)MsdTimeHelper.ToNormalTimeSeconds(scanPacket.Time10us),
                ArY = scanPacket.Centroids.Select(c => (float)c.Intensity).ToArray(),
                ArX = scanPacket.Centroids.Select(c => (float)c.Mass).ToArray(),
                NumScanInGroup = scanPacket.Scan,
                NumScanInClassicMode = (short)(scanPacket.Scan + 1),
                Count = scanPacket.Centroids.Length,
            };
        }

        public static ProfileScan ToProfileScan(this ScanPacket scanPacket)
        {
            // Carries intensities only; StartMass and SamplesPerMass are copied in place of a mass
            // array.
            return new ProfileScan
            {
                Number = (int)scanPacket.Counter,
                NumSegment = scanPacket.Segment,
                BeginTime = (float)MsdTimeHelper.ToNormalTimeSeconds(scanPacket.Time10us),
                ArY = scanPacket.Intensities.Select(c => (float)c).ToArray(),
                NumScanInGroup = scanPacket.Scan,
                NumScanInClassicMode = (short)(scanPacket.Scan + 1),
                SamplesPerMass = (float)scanPacket.SamplesPerMass,
                StartMass = (float) scanPacket.StartMass
            };
        }
    }
}
