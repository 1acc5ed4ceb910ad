/*
 * Profile scan storing evenly spaced values that start at StartMass, with SamplesPerMass points
 * per mass unit; masses are computed from position rather than stored. X(i) is the single formula
 * behind EndMass, ArX and each point's mass, and GetIndexByLowMass inverts it with rounding.
 * SpectrMidle accumulates a value-weighted mean mass.
 */
using System;
using Rennodex.A4MSD.Model.Utils;

namespace Rennodex.A4MSD.Data.Scans {
    /// <summary>
    /// Accumulates points so that X is the mean of x weighted by y and SumResponce averages y over
    /// a caller-given count; e.g. points (10, 1) and (12, 3) give X = (10 + 36) / 4 = 11.5.
    /// </summary>
    class SpectrMidle {
        double _sumMuss;
        double _sumResponce;

        public void AddPoint(double x, double y) {
            _sumMuss += x * y;
            _sumResponce += y;
        }

        public double X => _sumMuss / _sumResponce;

        public double SumResponce(int count) {
            return _sumResponce / count;
        }
    }

    public class ProfileScan : ScanCommon, IScan, IScanDescription {
        public const uint FixedSize = 20;

        /// <summary>
        /// 20 bytes are the 10-byte scan header, samplesPerMass, startMass and the ushort count;
        /// each value adds one float, so 100 values take 420 bytes.
        /// </summary>
        public static uint Size(uint count) {
            return FixedSize + (count << 2);
        }

        #region IScan members

        public int Number { get; set; }
        public float SamplesPerMass { get; set; }
        public float StartMass { get; set; }
        public float EndMass => X(ArY.Length - 1);
        public int Count => ArY.Length;
        public float[] ArY { get; set; }

        float[] _arX;
        /// <summary>
        /// Built from X on first access and then kept, so it reflects StartMass, SamplesPerMass and
        /// ArY as they were at that moment.
        /// </summary>
        public float[] ArX => _arX ?? (_arX = GetArX());

        float[] GetArX() {
            float[] arX = new float[Count];
            for (int i = 0; i < Count; i++) {
                arX[i] = X(i);
            }
            return arX;
        }

        public int GetIndexByLowMass(double x) {
            if (x < StartMass || Count == 0) {
                return 0;
            }
            // Rounds the offset to the nearest sample, halves away from zero: StartMass 50,
            // SamplesPerMass 10 and x 50.25 give 2.5, so index 3; an index past the end returns
            // Count.
            var index = Convert.ToInt32(Math.Round((x - StartMass) * SamplesPerMass, MidpointRounding.AwayFromZero));
            return 0 <= index && index < Count ? index : Count;
        }

        public uint Size() {
            return Size((uint)Count);
        }

        /// <summary>
        /// Mass of sample i, e.g. StartMass 50, SamplesPerMass 10 and i 3 give 50.3.
        /// </summary>
        public float X(int i) {
            return Convert.ToSingle(StartMass + i / SamplesPerMass);
        }

        public float Y(int i) {
            return ArY[i];
        }

        #endregion

        /// <summary>
        /// Sets every stored field in one call; the arY array reference is kept as given, not
        /// copied.
        /// </summary>
        public void Setup(float startMass, float samplesPerMass, float beginTime, float[] arY, ushort numScanInGroup, ushort numSegment, short numScanInClassicMode) {
            StartMass = startMass;
            SamplesPerMass = samplesPerMass;
            BeginTime = beginTime;
            NumScanInGroup = numScanInGroup;
            NumScanInClassicMode = numScanInClassicMode;
            NumSegment = numSegment;
            ArY = arY;
        }
    }
}
