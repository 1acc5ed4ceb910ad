/*
 * Links a table segment to the running number of its first scan and carries the scans decoded for
 * it. Scans is null until MSDataBase.GetScans loads the segment, and becomes null again when the
 * cache evicts it. Merge joins several raw records that make up one scan into a single centroid
 * scan.
 */
using System;
using System.Collections.Generic;
using Rennodex.A4MSD.Data.Scans;

namespace Rennodex.A4MSD.Data
{
    public class StoredSegment
    {
        private readonly DataSegment _dataSegment;

        public StoredSegment(DataSegment segment, int startScanNumber)
        {
            _dataSegment = segment;
            StartScanNumber = startScanNumber;
        }

        public uint Position => _dataSegment.Position;

        public int StartScanNumber { get; private set; }

        public uint Count => _dataSegment.RealCount;

        internal uint RawCount => _dataSegment.RawCount;

        public IScan[] Scans { get; set; }

        public float StartTime => _dataSegment.StartTime;

        public float EndTime => _dataSegment.EndTime;

        public static IScan Merge(IList<IScan> scans, int scansCount, int totalArCount, int scanNumber, float beginTime)
        {
            // With several records, a new scan is built whose points are concatenated in record
            // order without sorting. totalArCount must equal the sum of their Count values. Only
            // the first scansCount entries are read, because LoadScans reuses the array.
            if (scansCount > 1)
            {
                var scan = new CentroidScan
                {
                    Number = scanNumber,
                    Count = totalArCount,
                    BeginTime = beginTime
                };

                var totalY = new float[totalArCount];
                var totalX = new float[totalArCount];
                int num = 0;
                for (int i = 0; i < scansCount; i++)
                {
                    var tmpScan = scans[i];
                    if (i == 0)
                    {
                        scan.NumSegment = tmpScan.NumSegment;
                        scan.NumScanInGroup = tmpScan.NumScanInGroup;
                        // The first record's NumScanInClassicMode may be negative, so its absolute
                        // value is kept.
                        scan.NumScanInClassicMode = Math.Abs(tmpScan.NumScanInClassicMode);
                    }

                    CopyData(tmpScan, totalY, totalX, ref num);
                }
                scan.ArY = totalY;
                scan.ArX = totalX;
                scan.CalcStartEndMass();
                return scan;
            }

            // A single record is renumbered in place and returned as it is, without being copied.
            scans[0].Number = scanNumber;
            return scans[0];
        }

        private static void CopyData(IScan source, float[] arY, float[] arX, ref int num)
        {
            // Appends the source points at num and advances num, so the next record continues
            // where this one ended.
            for (int i = 0; i < source.Count; i++)
            {
                arY[num] = source.ArY[i];
                arX[num++] = source.X(i);
            }
        }
    }
}
