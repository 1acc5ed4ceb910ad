/*
 * Identity block with identifier 0x01: a device id byte and a 16-bit serial number. Device sends
 * it first on each connection and reads Serial back for its own Serial property.
 */
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.EluentGen
{
    internal class InfoPacket : NotifyPropertyChanged, IPacket
    {
        private const byte Id = 0x01;

        private ushort _serial;

        #region IBinarySerializable

        public void Serialize(Wrapper wrapper)
        {
            // The device id comes before the serial, and the serial takes two bytes.
            wrapper.AsByte(() => DeviceId, b=>DeviceId = b);
            wrapper.AsUInt16(()=>Serial, u=>Serial = u);
        }

        public string DeviceIdPropertyName = "DeviceId";

        byte IPacket.Id
        {
            get { return Id; }
        }

        /// <summary>
        /// Starts at 0x80 until a received packet overwrites it.
        /// </summary>
        private byte _deviceId = 0x80;


        [MeasuredParameter]
        public byte DeviceId
        {
            get { return _deviceId; }
            set { SetProperty(ref _deviceId, value, DeviceIdPropertyName); }
        }

        public string SerialPropertyName = "Serial";

        [MeasuredParameter]
        public ushort Serial
        {
            get { return _serial; }
            set { SetProperty(ref _serial, value, SerialPropertyName); }
        }
        #endregion
    }
}
