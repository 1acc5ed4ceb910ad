/*
 * Stores an MSTable as an uncompressed binary header followed by one fixed-size record per data
 * segment, and reads it back. Loading rejects unknown marks, newer versions and data types other
 * than DataType.Float. The fixed sizes let UpdateSegmentInStream overwrite one segment record in
 * place after the table was saved. Clone makes a copy whose DataSegment objects are new instances.
 */
using System;
using System.IO;

namespace Rennodex.A4MSD.Data.StoreUtils {
    public static class MSTableUtils {
        internal const int Header = unchecked(0x534D3441); // 'A4MS'
        /// <summary>
        /// Declared as ushort but written through WriteEnum as a single byte.
        /// </summary>
        internal const ushort Version = 0x0001;

        public static void SaveToBinStream(this MSTable table, Stream stream) {
            // MSBinaryWriter flushes on dispose but leaves the stream open.
            using (var binWriter = stream.GetWriter()) {
                binWriter.WriteMark(Header);
                binWriter.WriteEnum(Version);
                binWriter.WriteEnum(table.DataType);
                binWriter.Write(table.UncompressedSize);
                binWriter.Write(table.UncompressedSegmentLimit);
                binWriter.WriteArray(table.Segments, segment => {
                    WriteDataSegment(binWriter, segment);
                });
            }
        }

        /// <summary>
        /// 20 bytes per segment: two floats and three 4-byte values, matching the reader in
        /// LoadFromBinStream.
        /// </summary>
        static void WriteDataSegment(BinaryWriter binWriter, DataSegment segment) {
            binWriter.Write(segment.StartTime);
            binWriter.Write(segment.EndTime);
            binWriter.Write(segment.Position);
            binWriter.Write(segment.RawCount);
            binWriter.Write(segment.RealCount);
        }

        public static void UpdateSegmentInStream(this Stream stream, DataSegment segment, int index) {
            var p = stream.Position;
            // The header is 16 bytes (mark 4, version 1, data type 1, two sizes 8, ushort segment
            // count 2), and each segment record is 20, so index 2 starts at 16 + 40 = 56. The
            // stream must be seekable and saved with this layout; the old position is restored
            // afterwards.
            stream.Position = 0x10L + index * 0x14L;
            using (var binWriter = stream.GetWriter()) {
                WriteDataSegment(binWriter, segment);
            }
            stream.Position = p;
        }

        public static MSTable LoadFromBinStream(Stream stream) {
            using (var binReader = stream.GetReader()) {
                binReader.CheckMark(Header);
                var version = binReader.ReadEnum();
                if (version > Version) {
                    throw new MSDataException($"Версия сохранённой таблицы = {version} максимальная поддерживаемая версия = {Version}");
                }
                var msTable = new MSTable {
                    DataType = binReader.ReadEnum()
                };
                // Any code other than DataType.Float throws before the sizes are read.
                if (msTable.DataType != DataType.Float) {
                    throw new MSDataException($"Неизвестный тип данных сканов {msTable.DataType}");
                }
                msTable.UncompressedSize = binReader.ReadUInt32();
                msTable.UncompressedSegmentLimit = binReader.ReadUInt32();
                msTable.Segments = binReader.ReadArray(() => {
                    return new DataSegment {
                        StartTime = binReader.ReadSingle(),
                        EndTime = binReader.ReadSingle(),
                        Position = binReader.ReadUInt32(),
                        RawCount = binReader.ReadUInt32(),
                        RealCount = binReader.ReadUInt32(),
                    };
                });
                return msTable;
            }
        }

        /// <summary>
        /// Copies the scalar fields and creates a new DataSegment for each source segment, so
        /// changes to the clone's segments do not reach the source.
        /// </summary>
        public static MSTable Clone(this MSTable source) {
            var result = new MSTable {
                DataType = source.DataType,
                UncompressedSize = source.UncompressedSize,
                UncompressedSegmentLimit = source.UncompressedSegmentLimit
            };
            var segments = source.Segments;
            result.Segments = new DataSegment[segments.Length];
            for (var i = 0; i < segments.Length; i++) {
                result.Segments[i] = Clone(segments[i]);
            }
            return result;
        }

        static DataSegment Clone(DataSegment source) {
            return new DataSegment {
                StartTime = source.StartTime,
                EndTime = source.EndTime,
                Position = source.Position,
                RawCount = source.RawCount,
                RealCount = source.RealCount
            };
        }
    }
}
