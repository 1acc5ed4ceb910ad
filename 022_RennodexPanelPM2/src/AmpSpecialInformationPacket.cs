/*
 * Describes an amplifier module under packet id 0xFB, read or written in one Serialize pass
 * through a Wrapper. The layout has three blocks, each opened by a length byte stored in Size that
 * sizes the string at the end of that block. Three single bytes follow them: software type, number
 * and address. SoftAmpType plus Number form a key: SelectPacket peeks at incoming bytes to pick
 * the registered packet with that key, and IsEqualsWith compares two packets by the same pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2
{
    class AmpSpecialInformationPacket : NotifyPropertyChanged, IPacket<byte>, IExtraIdPacket<byte>
    {
        private const byte Id = 0xFB;

        /// <summary>
        /// Shared by all three length-prefixed blocks; after a read it holds the length byte of the
        /// last block, the one before SoftVersion.
        /// </summary>
        public const string SizePropertyName = "Size";
        private byte _size;

        /// <summary>
        /// Размер
        /// </summary>
        public byte Size
        {
            get { return _size; }
            set { SetProperty(ref _size, value, SizePropertyName); }
        }

        public const string UniqueNumberPropertyName = "UniqueNumber";
        private uint _uniqueNumber;

        /// <summary>
        /// Уникальный номер МПСНУ
        /// </summary>
        public uint UniqueNumber
        {
            get { return _uniqueNumber; }
            set { SetProperty(ref _uniqueNumber, value, UniqueNumberPropertyName); }
        }

        public string SerialPropertyName = "Serial";
        private string _serial;

        /// <summary>
        /// Серийный номер
        /// </summary>
        public string Serial
        {
            get { return _serial; }
            set { SetProperty(ref _serial, value, SerialPropertyName); }
        }

        public string TypePropertyName = "Type";
        private byte _type;

        /// <summary>
        /// Тип устройства
        /// </summary>
        public byte Type
        {
            get { return _type; }
            set { SetProperty(ref _type, value, TypePropertyName); }
        }

        public string SubTypePropertyName = "SubType";
        private byte _subType;

        /// <summary>
        /// Подтип устройства
        /// </summary>
        public byte SubType
        {
            get { return _subType; }
            set { SetProperty(ref _subType, value, SubTypePropertyName); }
        }

        public string HardVersionPropertyName = "HardVersion";
        private ushort _hardVersion;

        /// <summary>
        /// Версия аппаратуры
        /// </summary>
        public ushort HardVersion
        {
            get { return _hardVersion; }
            set { SetProperty(ref _hardVersion, value, HardVersionPropertyName); }
        }

        public string ModuleNamePropertyName = "ModuleName";
        private string _moduleName;

        /// <summary>
        /// Наименование платы
        /// </summary>
        public string ModuleName
        {
            get { return _moduleName; }
            set { SetProperty(ref _moduleName, value, ModuleNamePropertyName); }
        }

        public string FlashSizePropertyName = "FlashSize";
        private uint _flashSize;

        /// <summary>
        /// Размер Flash памяти
        /// </summary>
        public uint FlashSize
        {
            get { return _flashSize; }
            set { SetProperty(ref _flashSize, value, FlashSizePropertyName); }
        }

        public string EepropmSizePropertyName = "EepropmSize";
        private uint _eepropmSize;

        /// <summary>
        /// Размер EEPROM памяти
        /// </summary>
        public uint EepropmSize
        {
            get { return _eepropmSize; }
            set { SetProperty(ref _eepropmSize, value, EepropmSizePropertyName); }
        }

        public string LoaderIdPropertyName = "LoaderId";
        private string _loaderId;

        /// <summary>
        /// Идентификатор загрузчика
        /// </summary>
        public string LoaderId
        {
            get { return _loaderId; }
            set { SetProperty(ref _loaderId, value, LoaderIdPropertyName); }
        }

        public string SoftVersionPropertyName = "SoftVersion";
        private string _softVersion;

        /// <summary>
        /// Версия ПО
        /// </summary>
        public string SoftVersion
        {
            get { return _softVersion; }
            set { SetProperty(ref _softVersion, value, SoftVersionPropertyName); }
        }

        public string SoftAmpTypePropertyName = "SoftAmpType";
        private AmplifierDetectors _softAmpType;

        /// <summary>
        /// Тип программного обеспечения
        /// </summary>
        public AmplifierDetectors SoftAmpType
        {
            get { return _softAmpType; }
            set { SetProperty(ref _softAmpType, value, SoftAmpTypePropertyName); }
        }

        public string NumberPropertyName = "Number";
        private byte _number;

        /// <summary>
        /// Номер
        /// </summary>
        public byte Number
        {
            get { return _number; }
            set { SetProperty(ref _number, value, NumberPropertyName); }
        }

        public string AddressPropertyName = "Address";
        private byte _address;

        /// <summary>
        /// Адрес
        /// </summary>
        public byte Address
        {
            get { return _address; }
            set { SetProperty(ref _address, value, AddressPropertyName); }
        }

        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => Size, b => Size = b);
            wrapper.AsUInt32(() => UniqueNumber, u => UniqueNumber = u);
            // Serial always takes 8 bytes, matching the 8 subtracted in the ModuleName length
            // below.
            wrapper.AsString(8, () => Serial, s => Serial = s);
            wrapper.AsByte(() => Type, b => Type = b);
            wrapper.AsByte(() => SubType, b => SubType = b);
            wrapper.AsUInt16(() => HardVersion, i => HardVersion = i);
            // The module name takes what remains of the first block after the uint, serial, two
            // type bytes and hardware version (4+8+1+1+2 = 16 bytes). With Size = 30 it gets 14
            // bytes, and any Size below 16 is clamped to an empty field instead of a negative
            // length.
            wrapper.AsString(Math.Max(Size - 4 - 8 - 1 - 1 - 2, 0), () => ModuleName, s => ModuleName = s);

            // Second block: a new length byte replaces Size before the loader id length is derived
            // from it.
            wrapper.AsByte(() => Size, b => Size = b);
            wrapper.AsUInt32(() => FlashSize, u => FlashSize = u);
            wrapper.AsUInt32(() => EepropmSize, u => EepropmSize = u);
            // Here the two uint sizes and one more byte are subtracted (9 in total), so Size = 25
            // leaves 16 bytes for LoaderId.
            wrapper.AsString(Math.Max(Size - 4 - 4 - 1, 0), () => LoaderId, s => LoaderId = s);

            wrapper.AsByte(() => Size, b => Size = b);
            // The third block holds only the software version string; Size = 9 gives it 8 bytes,
            // and Size = 0 gives none.
            wrapper.AsString(Math.Max(Size - 1, 0), () => SoftVersion, s => SoftVersion = s);

            // The enum is cast to and from a single byte on the wire.
            wrapper.AsByte(() => (byte) SoftAmpType, b => SoftAmpType = (AmplifierDetectors) b);
            wrapper.AsByte(() => Number, b => Number = b);
            wrapper.AsByte(() => Address, b => Address = b);

            // Updated fires only after a read, once every field above has been filled.
            if (wrapper is ReaderWrapper)
            {
                RaiseUpdated();
            }
        }

        public event EventHandler Updated;

        protected virtual void RaiseUpdated()
        {
            var handler = Updated;
            handler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Scratch instance shared by every SelectPacket call; it only receives the peeked values
        /// and is never returned.
        /// </summary>
        private static readonly AmpSpecialInformationPacket _ampHelper = new AmpSpecialInformationPacket();

        /// <summary>
        /// Deserializes the upcoming packet body into the scratch instance and returns the first
        /// candidate in source with the same SoftAmpType and Number, or null when none matches. The
        /// wrapper is left where it started so the chosen packet can read the same bytes itself.
        /// </summary>
        public IPacket<byte> SelectPacket(IEnumerable<IPacket<byte>> source, Wrapper wrapper)
        {
            long startPosition = wrapper.Position;

            _ampHelper.Serialize(wrapper);
            var result = source.OfType<AmpSpecialInformationPacket>()
                .FirstOrDefault(p => p.SoftAmpType == _ampHelper.SoftAmpType && p.Number == _ampHelper.Number);

            // Rewinds by exactly the bytes the peek consumed; without it the selected packet would
            // start reading after its own body.
            wrapper.Back((int) (wrapper.Position - startPosition));

            return result;
        }

        /// <summary>
        /// Uses the same SoftAmpType and Number key as SelectPacket; a packet of any other type is
        /// never equal.
        /// </summary>
        public bool IsEqualsWith(IPacket<byte> packet)
        {
            if (packet is AmpSpecialInformationPacket amp)
            {
                return Equals(amp.SoftAmpType, SoftAmpType) &&
                       amp.Number == Number;
            }

            return false;
        }

        #region IPacket<byte> Members

        byte IPacket<byte>.Id => Id;

        byte IPacket<byte>.MaxLength => this.Length();

        #endregion
    }
}
