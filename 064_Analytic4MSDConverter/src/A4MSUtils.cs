/*
 * Copies a MidScan and its nested scan, property by property, into the plain A4MidScan and A4Scan
 * classes with public get/set properties. A null MidScan gives null, and a MidScan without a
 * nested scan gives a result whose scan stays null.
 */
using Rennodex.A4MSD.Data.Scans;
using Rennodex.A4MSD.Model.Utils;

namespace Analytic4.MSD.Converter
{
    public static class A4MSUtils
    {
        public static A4MidScan Convert(MidScan scan)
        {
            if (scan == null)
                return null;
            var result = new A4MidScan();
            result.startScanNumber = scan.StartScanNumber;
            result.endScanNumber = scan.EndScanNumber;
            result.startTime = scan.StartTime;
            result.endTime = scan.EndTime;
            var rscan = scan.Scan;
            // Only when a nested scan exists is an A4Scan built; otherwise result.scan keeps its
            // default of null.
            if (rscan != null)
            {
                var nscan = result.scan = new A4Scan();
                nscan.beginTime = rscan.BeginTime;
                nscan.numScanInGroup = rscan.NumScanInGroup;
                nscan.numSegment = rscan.NumSegment;
                nscan.numScanInClassicMode = rscan.NumScanInClassicMode;
                nscan.number = rscan.Number;
                nscan.samplesPerMass = rscan.SamplesPerMass;
                nscan.startMass = rscan.StartMass;
                nscan.endMass = rscan.EndMass;
                nscan.count = rscan.Count;
                // No element copy is made here: arY and arX receive whatever array objects the
                // source properties return.
                nscan.arY = rscan.ArY;
                nscan.arX = rscan.ArX;
            }
            return result;
        }
    }

    /// <summary>
    /// Holds a scan-number range and a time range, plus the converted scan, which may be null.
    /// </summary>
    public class A4MidScan
    {
        public A4Scan scan { get; set; }
        public int startScanNumber { get; set; }
        public int endScanNumber { get; set; }
        public float startTime { get; set; }
        public float endTime { get; set; }
    }

    /// <summary>
    /// Each property is filled from the source scan property of the same name in Convert.
    /// </summary>
    public class A4Scan
    {
        public float beginTime { get; set; }

        public ushort numScanInGroup { get; set; }

        public ushort numSegment { get; set; }

        public short numScanInClassicMode { get; set; }

        public int number { get; set; }

        public float samplesPerMass { get; set; }

        public float startMass { get; set; }

        public float endMass { get; set; }

        public int count { get; set; }

        public float[] arY { get; set; }

        public float[] arX { get; set; }
    }
}
