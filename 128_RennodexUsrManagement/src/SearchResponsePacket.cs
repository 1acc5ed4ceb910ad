/*
 * Holds one device's answer to the search broadcast: board type and id, an IPv4 address, a
 * six-byte MAC, the firmware version and a 16-wide name, read in that order by Serialize. A single
 * instance is registered with the serializer in UsrProcessor. Its MacAddress is copied into the
 * ReadConfigurationPacket that follows. Each setter goes through SetProperty, so every change
 * raises a notification.
 */
using System;
using System.Net;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.UsrManagement
{
    public class SearchResponsePacket : NotifyPropertyChanged, IPacket<byte>
    {
        public static string BoardTypePropertyName = nameof(BoardType);
        public static string BoardIdPropertyName = nameof(BoardId);
        public static string IpAddressPropertyName = nameof(IpAddress);
        public static string MacAddressPropertyName = nameof(MacAddress);
        public static string FirmwareVersionPropertyName = nameof(FirmwareVersion);
        public static string NamePropertyName = nameof(Name);

        /// <summary>
        /// Measured once at type initialization from a default instance.
        /// </summary>
        private static readonly byte MAXLength = new Lazy<byte>(() => new SearchResponsePacket().Length()).Value;

        private byte _boardType;
        private byte _boardId;
        /// <summary>
        /// These defaults let a fresh instance be measured and written without null values: four
        /// zero octets and six zero bytes.
        /// </summary>
        private IPAddress _ipAddress = IPAddress.Any;
        private byte[] _macAddress = new byte[6];
        private uint _firmwareVersion;
        private string _name;

        public byte MaxLength => MAXLength;

        public event EventHandler Updated;

        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => BoardType, b => BoardType = b);
            wrapper.AsByte(() => BoardId, b => BoardId = b);
            // Unlike ConfigPacket, the address octets are taken in network order with no reversal.
            wrapper.AsBytes(4, () => IpAddress.GetAddressBytes(), bytes => IpAddress = new IPAddress(bytes));
            wrapper.AsBytes(6, () => MacAddress, bytes => MacAddress = bytes);
            wrapper.AsUInt32(() => FirmwareVersion, u => FirmwareVersion = u);
            wrapper.AsString(16, () => Name, s => Name = s);
        }

        public byte BoardType
        {
            get { return _boardType; }
            set { SetProperty(ref _boardType, value, BoardTypePropertyName); }
        }

        public byte BoardId
        {
            get { return _boardId; }
            set { SetProperty(ref _boardId, value, BoardIdPropertyName); }
        }

        public IPAddress IpAddress
        {
            get { return _ipAddress; }
            set { SetProperty(ref _ipAddress, value, IpAddressPropertyName); }
        }

        public byte[] MacAddress
        {
            get { return _macAddress; }
            set { SetProperty(ref _macAddress, value, MacAddressPropertyName); }
        }

        public uint FirmwareVersion
        {
            get { return _firmwareVersion; }
            set { SetProperty(ref _firmwareVersion, value, FirmwareVersionPropertyName); }
        }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value, NamePropertyName); }
        }

        /// <summary>
        /// Matches the Id 0x01 used by the search command.
        /// </summary>
        public byte Id { get; } = 1;
    }
}
