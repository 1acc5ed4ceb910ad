/*
 * Holds one scan as Y values sampled on a uniform X grid, where X(i) = StartMass + interval·i, so
 * only the start, the interval and the Y values are stored. ArX is computed from that grid on
 * first use and cached. ScanException, declared here, is raised by both scan types when stored
 * data is invalid, and the collection readers stop enumerating when they catch it.
 */
using System;
using System.IO;
using Rennodex.MSD.Settings;
using Rennodex.MSD.SavedData.Properties;

namespace Rennodex.MSD.SavedData
{

    public class ScanException : Exception
    {
        public ScanException(string text) : base(text)
        {
        }
    }

    
    [Serializable]
    public class MSDScan : IMSDScan
    {
        /// <summary>
        /// Cache for ArX, built from Count and the grid on first access.
        /// </summary>
        private float[] _arX;

        void ILargeCollectionItem.Serialize(BinaryWriter writer)
        {
            writer.Write(BeginTime);
            writer.Write(NumScanInGroup);
            writer.Write(NumSegment);
            writer.Write(StartMass);
            writer.Write(_interval);
            // ArY.Length is written as the count; Setup and Deserialize keep it equal to Count.
            var length = ArY.Length;
            writer.Write(length);
            for (var i = 0; i < length; i++)
                writer.Write(ArY[i]);
        }

        void ILargeCollectionItem.Deserialize(BinaryReader reader, int version)
        {
            BeginTime = reader.ReadSingle();
            NumScanInGroup = reader.ReadUInt16();
            NumSegment = reader.ReadUInt16();
            StartMass = reader.ReadSingle();
            _interval = reader.ReadDouble();
            Count = reader.ReadInt32();
            // Counts above MaxSamples or below zero are treated as corrupt.
            if (Count < 0 || Count > MaxSamples)
                throw new ScanException(DeserializeError);

            ArY = new float[Count];

            for (int i = 0; i < Count; i++)
                ArY[i] = reader.ReadSingle();
        }

        public float BeginTime { get; private set; }

        public ushort NumScanInGroup { get; private set; }
        public ushort NumSegment { get; private set; }

        public float StartMass { get; private set; }
        /// <summary>
        /// X of the last sample: StartMass 50, interval 0.1 and 11 samples give X(10)=51; with no
        /// samples this is X(-1).
        /// </summary>
        public float EndMass { get { return X(ArY.Length - 1); } }

        public float[] ArY { get; private set; }

        public float[] ArX
        {
            get { return _arX ?? (_arX = GetArX()); }
        }

        private float[] GetArX()
        {
            var ret = new float[Count];
            for (var i = 0; i < Count; i++)
            {
                ret[i] = X(i);
            }
            return ret;
        }

        public int Count { get; private set; }

        public int GetIndex(float x)
        {
            try
            {
                // Rounds half away from zero; StartMass 50, interval 0.1 and x=50.26 give about
                // 2.6, which rounds to 3. A NaN or overflowing quotient makes Convert throw, which
                // gives -1.
                var i =Convert.ToInt32(Math.Round((x - StartMass)/_interval, MidpointRounding.AwayFromZero));
                return (i >= 0 && i < ArY.Length) ? i : -1;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public int Id
        {
            get { return (NumSegment << 16) | NumScanInGroup; }
        }

        public float X(int i)
        {
            // Computed in double and narrowed to float.
            return Convert.ToSingle(StartMass + _interval * i);
        }

        public float Y(int i)
        {
            return ArY[i];
        }

        private double _interval;

        public void Setup(float startMass, double interval, float beginTime, float[] arY, ushort numScanInGroup, ushort numSegment)
        {
            StartMass = startMass;
            _interval = interval;
            BeginTime = beginTime;
            NumScanInGroup = numScanInGroup;
            NumSegment = numSegment;
            Count = arY.Length;
            ArY = new float[Count];
            Array.Copy(arY, ArY, Count);
        }

        public MSDScan()
        {
        }

        public const int MaxSamples = 1000000;

        public static string DeserializeError = Resources.MSDScan_DeserializeError_Ошибка_загрузки__Число_отчетов_не_реальное;
    }
}
