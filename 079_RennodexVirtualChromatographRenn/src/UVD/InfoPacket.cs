/*
 * Carries the device identification packet, with type id 1. Serialize passes the byte device id
 * and then the 16-bit serial number through the wrapper. Both values notify on change and are
 * marked as measured parameters.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.UVD
{
    class InfoPacket:NotifyPropertyChanged,IPacket
    {
        private const byte Id = 0x01;
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => DeviceId, b => DeviceId = b);
            wrapper.AsUInt16(() => Serial, d => Serial = d);
        }

        /// <summary>
        /// Keeps this initial value until a received packet overwrites it.
        /// </summary>
        private byte _deviceId = 0x82;
        [global::Rennodex.VirtualChromatograph.Common.Attributes.MeasuredParameter(Alias = "DeviceId")]
        public byte DeviceId
        {
            get
            {
                return _deviceId;
            }
            set
            {
                SetProperty(ref _deviceId, value, "DeviceId");
            }
        }


        private ushort _serial;

        [global::Rennodex.VirtualChromatograph.Common.Attributes.MeasuredParameter(Alias = "Serial")]
        public ushort Serial
        {
            get
            {
                return _serial;
            }
            set
            {
                SetProperty(ref _serial, value, "Serial");
            }
        }

        /// <summary>
        /// The explicit implementation returns the private constant, so the id is reachable only
        /// through IPacket.
        /// </summary>
        [global::Rennodex.VirtualChromatograph.Common.Attributes.IgnoreParameter]
        byte IPacket.Id => Id;
    }
}
