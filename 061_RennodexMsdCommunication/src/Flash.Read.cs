/*
 * Reads the detector's flash partition table and carves the last partition into two record
 * sectors: every page but the final 256 holds tunes, and the final 256 pages hold counter marks.
 * The partition and both sectors are built lazily on first use, so no flash is read until a member
 * needs it. All of them share one FlashStorage over the caller's page reader and writer. Every
 * member takes a lock on that storage object before touching flash.
 */
using Rennodex.Logger;
using Rennodex.Msd.Communication.Frames;
using Rennodex.Msd.Communication.Scanning;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Rennodex.Msd.Communication
{
    public partial class Flash
    {
        internal const int BytesPerPage = 256;
        internal const int PagesPerSector = 256;
        internal const byte EmptyByte = 0xFF;
        /// <summary>
        /// Page number of the partition table; Pages dumps it after the pages of the active
        /// partition.
        /// </summary>
        private const int PartitionsPage = 0xFFFF;

        private readonly ILogWriter _log;
        private readonly FrameContext _context;
        private readonly FlashStorage _storage;
        /// <summary>
        /// The active partition is the last entry of the partition table.
        /// </summary>
        private readonly Lazy<FlashRange> _partition;
        private readonly Lazy<FlashSector<Tune>> _tunesSector;
        private readonly Lazy<FlashSector<FlashCounters>> _countersSector;
        private List<FlashRange> _partitions;

        public IEnumerable<KeyValuePair<int, string>> Pages
        {
            get
            {
                // Because this is an iterator, the lock is taken on the first MoveNext and held
                // until enumeration ends or the enumerator is disposed.
                lock (_storage)
                {
                    for (int page = _partition.Value.StartPage; page < _partition.Value.StopPage; page++)
                    {
                        yield return new KeyValuePair<int, string>(page, _storage.DumpPage(page));
                    }
                    yield return new KeyValuePair<int, string>(PartitionsPage, _storage.DumpPage(PartitionsPage));
                }
            }
        }

        public Flash(Func<ushort, byte[]> reader, Func<ushort, IEnumerable<byte>, bool> writer, FrameContext context, ILogWriter log)
        {
            if (log == null)
            {
                throw new ArgumentNullException("log");
            }

            _log = log;
            _context = context;
            _storage = new FlashStorage(reader, writer);

            // LastOrDefault gives FlashRange(0, 0) when the table lists no partitions.
            _partition = new Lazy<FlashRange>(() => Partitions.LastOrDefault());
            _tunesSector = new Lazy<FlashSector<Tune>>(() =>
            {
                // Example: a partition starting at page 0x100 with 0x300 pages gives tunes pages
                // 0x100 to 0x2FF and counters pages 0x300 to 0x3FF.
                FlashRange range = new FlashRange(_partition.Value.StartPage, _partition.Value.CountPages - 256);
                return new FlashSector<Tune>(_storage, range, 0, log);
            });
            _countersSector = new Lazy<FlashSector<FlashCounters>>(() =>
            {
                FlashRange range = new FlashRange(_partition.Value.StopPage - 256, Flash.PagesPerSector);
                return new FlashSector<FlashCounters>(_storage, range, FlashCounters.Version, log);
            });
        }

        /// <summary>
        /// Table layout: a ushort count, then that many pairs of ushort start page and ushort page
        /// count. The CRC after the table is checked by FlashStorage.Read once this returns.
        /// </summary>
        private void ReadPartitions(BinaryReader reader)
        {
            StringBuilder info = new StringBuilder();

            info.Append("FLASH READ PARTITIONS:").AppendLine();
            // Entries are replaced in place, so the list handed out by Partitions stays the same
            // object.
            _partitions.Clear();

            ushort count = reader.ReadUInt16();
            for (int i = 0; i < count; i++)
            {
                FlashRange range = new FlashRange(reader.ReadUInt16(), reader.ReadUInt16());
                _partitions.Add(range);

                info.AppendFormat($"StartPage = 0x{range.StartPage:X4}   CountPages = 0x{range.CountPages:X4}").AppendLine();
            }

            _log.Debug(info.ToString());
        }
    }
}
