/*
 * Centroid scan keeping its points as two parallel arrays: ArX for masses and ArY for values, of
 * which Count entries are used. MSRecordUtils.ReadCentroid fills the arrays and then calls
 * CalcStartEndMass, since start and end mass are not stored. Size gives the bytes the scan takes
 * in that record layout.
 */
using Rennodex.A4MSD.Model.Utils;

namespace Rennodex.A4MSD.Data.Scans {
    public class CentroidScan : ScanCommon, IScan, IScanDescription {
        public const uint FixedSize = 12;

        public static uint Size(uint count) {
            // 12 bytes are the 10-byte scan header plus the ushort count; each point adds two
            // floats, so 3 points take 12 + 24 = 36.
            return FixedSize + ((count << 2) << 1);
        }

        /// <summary>
        /// Takes the first and last stored mass as the range, so it relies on ArX being ordered;
        /// with no points both ends are NaN.
        /// </summary>
        public void CalcStartEndMass() {
            switch (Count) {
                case 0: {
                    StartMass = EndMass = float.NaN;
                    break;
                }
                case 1: {
                    StartMass = EndMass = ArX[0];
                    break;
                }
                default: {
                    StartMass = ArX[0];
                    EndMass = ArX[Count - 1];
                    break;
                }
            }
        }

        #region IScan members
        public int Number { get; set; }
        public float SamplesPerMass => 1;
        public float StartMass { get; set; }
        public float EndMass { get; set; }
        public int Count { get; set; }
        public float[] ArY { get; set; }
        public float[] ArX { get; set; }

        public float X(int i) {
            return ArX[i];
        }

        public float Y(int i) {
            return ArY[i];
        }

        /// <summary>
        /// Linear search for the first point whose mass is at least x; returns Count when every
        /// mass is below x.
        /// </summary>
        public int GetIndexByLowMass(double x) {
            for (var i = 0; i < Count; i++) {
                if (ArX[i] >= x) {
                    return i;
                }
            }
            return Count;
        }

        /// <summary>
        /// Packs the segment number into the upper 16 bits and the group number into the lower,
        /// e.g. segment 2, group 5 gives 0x00020005.
        /// </summary>
        public uint Id => ((uint)NumSegment << 16) | NumScanInGroup;

        public uint Size() {
            return Size((uint) Count);
        }
        #endregion
    }
}
