/*
 * Stores an append-only log of fixed-size records in a flash sector range, so flash is not
 * rewritten in place. The first page holds a CRC-checked header with item size, flag byte count
 * and version. The next page starts an array of flag bits, one per slot: set means free, as on
 * erased flash. Item slots follow the flag bits. Writing fills the first free slot, then clears
 * its bit. Reading returns the item before the first free slot. A header that does not match this
 * item size and version makes the sector count as empty, and it is formatted on the next write.
 */
using Rennodex.Msd.Communication.Helpers;
using Rennodex.Msd.Communication.Scanning;
using System;
using System.Diagnostics;
using System.IO;
using Rennodex.Logger;

namespace Rennodex.Msd.Communication
{
    // 1-2. FlashItemSize, FlashItemCount
    // 2-2. Версия элемента
    // X-N. itemCount битов
    // N-M. Элементы, размером flashItemSize

    internal class FlashSector<T> where T : IFlashSerializable, new()
    {
        private readonly FlashStorage _storage;
        private readonly FlashRange _range;
        private readonly ILogWriter _log;
        /// <summary>
        /// Serialized item length plus 2 bytes for the CRC that FlashStorage appends to each item.
        /// </summary>
        private readonly int _itemSize;
        private readonly ushort _itemVersion;

        private byte[] _itemBits;
        private bool _itemBitsLoaded;  // Биты только на флеш-памяти, но не в оперативной

        /// <summary>
        /// Loaded once and then cached. Every later call returns the in-memory copy, which Write
        /// keeps up to date.
        /// </summary>
        private byte[] ItemBits
        {
            get
            {
                if (_itemBits != null)
                {
                    return _itemBits;
                }

                bool isEmpty = false;
                try
                {
                    _storage.Read(_range.StartPosition, true, reader =>
                    {
                        int itemSize = reader.ReadInt32();
                        int bitsCapacity = reader.ReadInt32();
                        ushort itemVersion = reader.ReadUInt16();

                        _log.Debug
                        (
                            $"FLASH READ HEADER:\n" +
                            $"Position = 0x{_range.StartPosition:X6}\n" +
                            $"ItemSize = {itemSize}\n" +
                            $"ItemVersion = {itemVersion}\n" +
                            $"BitsCapacity = {bitsCapacity}"
                        );

                        // An erased or foreign header makes the sector count as empty, so records
                        // written with another version or item size are ignored and later
                        // overwritten.
                        if (itemSize != _itemSize || itemVersion != _itemVersion || bitsCapacity <= 0)
                        {
                            _log.Error
                            (
                                $"EXPECTED HEADER:\n" +
                                $"ItemSize = {_itemSize}\n" +
                                $"ItemVersion = {_itemVersion}\n" +
                                $"BitsCapacity > 0"
                            );
                            isEmpty = true;
                        }
                        else
                        {
                            _itemBits = new byte[bitsCapacity];
                        }
                    });
                }
                catch (InvalidDataException)
                {
                    // An erased page has both wrong fields and a wrong CRC. The CRC error is
                    // swallowed only when the fields already failed. A header whose fields match
                    // but whose CRC does not still throws.
                    if (!isEmpty)
                    {
                        throw;
                    }
                }

                if (isEmpty)
                {
                    InitItemBits();
                }
                else
                {
                    // The flag bits start on the page right after the header page and carry no
                    // CRC.
                    int index = _range.StartPage + 1;
                    int position = FlashRange.GetPosition(index);
                    _storage.Read(position, false, reader =>
                    {
                        if (reader.Read(_itemBits, 0, _itemBits.Length) != _itemBits.Length)
                        {
                            throw new InvalidOperationException("Item bits reading error");
                        }

                        _log.Debug
                        (
                            $"FLASH READ BITS:\n" +
                            $"Position = 0x{position:X6}\n" +
                            $"Size = {_itemBits.Length}\n" +
                            $"ItemBitsCount = {_itemBits.GetBitCount()}\n" +
                            $"FreeItemIndex = {FreeItemIndex}"
                        );
                    });
                    _itemBitsLoaded = true;
                }

                return _itemBits;
            }
        }

        private void InitItemBits()
        {
            // Each slot costs itemSize bytes plus one flag bit, so one flag byte stands for 8 *
            // itemSize + 1 bytes of space. Example: a 256-page sector leaves 65280 bytes after the
            // header page; with 30-byte items, 65280 / 241 ≈ 270.9, rounded up to 271 flag bytes.
            int length = (int)Math.Ceiling((_range.CountBytes - Flash.BytesPerPage) / ((_itemSize * 8) + 1D));
            _itemBits = new byte[length];
            for (int i = 0; i < _itemBits.Length; i++)
            {
                // All bits set means every slot is free, as on erased flash.
                _itemBits[i] = 0xFF;
            }
            _itemBitsLoaded = false;
        }

        private int FreeItemIndex
        {
            get
            {
                // Slots are filled in order, so the first set bit is the first free slot. Returns
                // -1 when all slots are used.
                int count = ItemBits.GetBitCount();
                for (int i = 0; i < count; i++)
                {
                    if (ItemBits.GetBitItem(i))
                    {
                        return i;
                    }
                }

                return -1;
            }
        }

        private int GetItemPosition(int index)
        {
            // Example: StartPage 0x100 puts the flags at 0x10100; with 271 flag bytes and 30-byte
            // items, slot 2 starts at 0x10100 + 271 + 60.
            return FlashRange.GetPosition(_range.StartPage + 1) + ItemBits.Length + (_itemSize * index);
        }

        public FlashSector(FlashStorage storage, FlashRange range, ushort itemVersion, ILogWriter log)
        {
            if (storage == null)
            {
                throw new ArgumentNullException("storage");
            }
            // The start page must be a multiple of 256. The page count must be a multiple of 256
            // unless it is below 256.
            if ((range.StartPage & 0xFF) != 0x00 || ((range.CountPages % Flash.PagesPerSector) != 0x00 && range.CountPages >= Flash.PagesPerSector))
            {
                throw new ArgumentOutOfRangeException("range");
            }
            _storage = storage;
            _range = range;
            _log = log;
            // The size of a default item is used for every slot, so T must always serialize to the
            // same length.
            _itemSize = new T().Serialize().Length + 2;
            _itemVersion = itemVersion;
        }

        /// <summary>
        /// The newest item: the one before the first free slot (the last slot when none is free); default when
        /// the sector holds none.
        /// </summary>
        public T ReadLast()
        {
            int free = FreeItemIndex;
            // Examples: free 0 gives -1, an empty sector; free 5 gives slot 4; full gives the last
            // slot.
            int index = (free < 0 ? ItemBits.GetBitCount() : free) - 1;
            if (index < 0)
            {
                return default(T);
            }

            T item = new T();
            // The item's CRC is checked; a mismatch throws InvalidDataException.
            _storage.Read(GetItemPosition(index), true, reader => item.Read(reader));
            return item;
        }

        /// <summary>
        /// Writes the item into the first free slot and marks the slot used; a sector never written gets its
        /// header first. False when every slot is used.
        /// </summary>
        public bool Write(T item)
        {
            int index = FreeItemIndex;
            if (index < 0)
            {
                return false;
            }

            // Only a sector whose flags did not come from flash gets a header; afterwards the flag
            // is set and the header is not written again.
            if (!_itemBitsLoaded)
            {
                _storage.Write(_range.StartPosition, true, WriteHeader);
            }
            // The item is written before its bit is cleared, so ReadLast does not reach the slot
            // until the flags are rewritten.
            _storage.Write(GetItemPosition(index), true, item.Write);
            ItemBits.SetBitItem(index, false);
            // The whole flag array is rewritten, without a CRC, to match how ItemBits reads it.
            _storage.Write(FlashRange.GetPosition(_range.StartPage + 1), false, WriteItemBits);
            _itemBitsLoaded = true;
            return true;
        }

        private void WriteHeader(BinaryWriter writer)
        {
            // The field order must match ItemBits: int item size, int flag byte count, ushort
            // version; FlashStorage appends the CRC.
            writer.Write(_itemSize);
            writer.Write(ItemBits.Length);
            writer.Write(_itemVersion);

            _log.Warn
            (
                $"FLASH WRITE HEADER:\n" +
                $"Position = 0x{_range.StartPosition:X6}\n" +
                $"Size = {_itemSize}\n" +
                $"ItemVersion = {_itemVersion}\n" +
                $"BitsCapacity = {ItemBits.Length}"
            );
        }

        private void WriteItemBits(BinaryWriter writer)
        {
            writer.Write(ItemBits);
        }
    }
}
