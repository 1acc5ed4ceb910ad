/*
 * Holds one centroid scan as explicit, paired X and Y arrays, together with a begin time and the
 * group and segment numbers. The mass range is taken from the first and last X. The Setup methods
 * fill it either by copying the arrays or by keeping the caller's arrays. AppendData grows the
 * arrays, and Finish then sorts the points by X and recomputes Count and the range. The binary
 * form is a header followed by Count interleaved Y,X pairs; Deserialize rejects counts outside
 * 0..MaxSamples with ScanException, which the collection readers treat as the end of the data.
 */
using System;
using System.IO;
using System.Linq;
using Rennodex.MSD.SavedData.Properties;

namespace Rennodex.MSD.SavedData
{
    [Serializable]
    public class MSDCentroidScan : IMSDScan
    {
        /// <summary>
        /// Takes the mass range from the caller instead of deriving it from ArX.
        /// </summary>
        [Obsolete]
        public void Setup(float startMass, float endMass, float beginTime, float[] arY, float[] arX, ushort numScanInGroup, ushort numSegment)
        {
            StartMass = startMass;
            EndMass = endMass;
            BeginTime = beginTime;
            NumScanInGroup = numScanInGroup;
            NumSegment = numSegment;
            // Count is the shorter array's length, and any extra elements are dropped; for
            // example, 5 X values and 3 Y values give 3 points.
            Count = Math.Min(arX.Length, arY.Length);
            ArY = new float[Count];
            ArX = new float[Count];
            Array.Copy(arY, ArY, Count);
            Array.Copy(arX, ArX, Count);
        }

        /// <summary>
        /// The first and last X give the true range only when ArX is sorted ascending; no points
        /// gives NaN for both.
        /// </summary>
        private void CalcStartEndMass()
        {
            switch (Count)
            {
                case 0:
                    EndMass = StartMass = float.NaN;
                    break;
                case 1:
                    EndMass = StartMass = ArX[0];
                    break;
                default:
                    StartMass = ArX[0];
                    EndMass = ArX[Count - 1];
                    break;
            }
        }

        public void Setup(float beginTime, float[] arY, float[] arX, ushort numScanInGroup, ushort numSegment)
        {
            BeginTime = beginTime;
            NumScanInGroup = numScanInGroup;
            NumSegment = numSegment;
            Count = Math.Min(arX.Length, arY.Length);
            ArY = new float[Count];
            ArX = new float[Count];
            Array.Copy(arY, ArY, Count);
            Array.Copy(arX, ArX, Count);
            CalcStartEndMass();
        }

        /// <summary>
        /// Keeps the caller's arrays by reference, so later changes to them show through, and Count
        /// may be less than the array lengths.
        /// </summary>
        public void SetupQuick(float beginTime, float[] arY, float[] arX, ushort numScanInGroup, ushort numSegment)
        {
            BeginTime = beginTime;
            NumScanInGroup = numScanInGroup;
            NumSegment = numSegment;
            Count = Math.Min(arX.Length, arY.Length);
            ArY = arY;
            ArX = arX;
            CalcStartEndMass();
        }

        /// <summary>
        /// Leaves Count and the mass range unchanged; Finish must be called after appending so the
        /// new points are counted and sorted.
        /// </summary>
        public void AppendData(float[] arY, float[] arX)
        {
            ArY = ArY.Concat(arY).ToArray();
            ArX = ArX.Concat(arX).ToArray();
        }

        public void Finish()
        {
            // Sorts ArX ascending and moves each ArY value with its X.
            Array.Sort(ArX, ArY);
            Count = Math.Min(ArX.Length, ArY.Length);
            CalcStartEndMass();
        }

        void ILargeCollectionItem.Serialize(BinaryWriter writer)
        {
            writer.Write(BeginTime);
            writer.Write(NumScanInGroup); 
            writer.Write(NumSegment);
            writer.Write(StartMass);
            writer.Write(EndMass);
            // Each point is then written Y first, then X; Deserialize reads them in the same
            // order.
            writer.Write(Count);
            for (var i = 0; i < Count; i++)
            {
                writer.Write(ArY[i]);
                writer.Write(ArX[i]);
            }
        }

        void ILargeCollectionItem.Deserialize(BinaryReader reader, int version)
        {
            BeginTime = reader.ReadSingle();
            NumScanInGroup = reader.ReadUInt16();
            NumSegment = reader.ReadUInt16();
            StartMass = reader.ReadSingle();
            EndMass = reader.ReadSingle();
            Count = reader.ReadInt32();
            // Bounding the count prevents a huge allocation when the data is corrupt; the thrown
            // ScanException ends a reader's enumeration.
            if (Count < 0 || Count > MaxSamples)
                throw new ScanException(DeserializeError);

            ArX = new float[Count];
            ArY = new float[Count];

            for (int i = 0; i < Count; i++)
            {
                ArY[i] = reader.ReadSingle();
                ArX[i] = reader.ReadSingle();
            }
        }

        public float BeginTime { get; private set; }
        public ushort NumScanInGroup { get; private set; }
        public ushort NumSegment { get; private set; }

        public float StartMass { get; private set; }
        public float EndMass { get; private set; }

        public int Count { get; private set; }

        public float[] ArY { get; private set; }
        public float[] ArX { get; private set; }

        public float X(int i)
        {
            return ArX[i];
        }

        public float Y(int i)
        {
            return ArY[i];
        }


        /// <summary>
        /// Returns the first index whose X is at least x, or Count if there is none, assuming
        /// ascending X; for X {100,101,102}, x=100.5 gives 1.
        /// </summary>
        public int GetIndex(float x)
        {
            try
            {
                for (var i = 0; i < Count; i++)
                {
                    if (ArX[i] >= x)
                        return i;
                }
                return Count;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Walks forward while the distance to x keeps shrinking and returns at the first increase,
        /// which is the nearest point when X ascends. For X {100,101,102} and x=100.8, the
        /// distances are .8, .2 and 1.2, so the result is 1. A tie keeps the earlier index. If the
        /// loop reaches the end, the last best index is returned only if it lies within 0.5;
        /// otherwise Count is returned, which is 0 for an empty scan.
        /// </summary>
        public int GetIndexEx(float x)
        {
            try
            {
                var dif = double.MaxValue;
                var iDif = 0;

                for (var i = 0; i < Count; i++)
                {
                    var difx = Math.Abs(ArX[i] - x);

                    if (difx < dif)
                    {
                        iDif = i;
                        dif = difx;
                    }
                    else
                    {
                        return iDif;
                    }
                }
                return (dif < 0.5) ? iDif : Count;
            }
            catch (Exception)
            {
                return -1;
            }

        }


        public int Id
        {
            // The segment goes in the high 16 bits and the scan number in the low 16; segment 2
            // with scan 5 gives 131077.
            get { return (NumSegment << 16) | NumScanInGroup; }
        }


        public MSDCentroidScan()
        {
        }

        public const int MaxSamples = 100000;

        public static string DeserializeError = Resources.MSDScan_DeserializeError_Ошибка_загрузки__Число_отчетов_не_реальное;
    }
}
