/*
 * The segment table at the head of a record: slots 0, 1 and 2 give the positions of settings,
 * device method and the first data segment; each slot describes one region.
 */
using Rennodex.A4MSD.Data.StoreUtils;
using Rennodex.A4MSD.Model.Classes;

namespace Rennodex.A4MSD.Data
{
    public class MSTable
    {
        public int DataType { get; set; }
        public uint UncompressedSize { get; set; }
        public uint UncompressedSegmentLimit { get; set; }
        public DataSegment[] Segments { get; set; }
        public uint SettingsPosition => Segments[0].Position;
        public uint DeviceMethodPosition => Segments[1].Position;
        public uint DataPosition => Segments[2].Position;
    }

    public class DataSegment
    {
        public float StartTime { get; set; }
        public float EndTime { get; set; }
        public uint Position { get; set; }
        public uint RawCount { get; set; }
        public uint RealCount { get; set; }

        /// <summary>
        /// Five 4-byte fields: two times, a position and two counts.
        /// </summary>
        public const uint Size = 4 + 4 + 4 + 4 + 4;
    }
}
