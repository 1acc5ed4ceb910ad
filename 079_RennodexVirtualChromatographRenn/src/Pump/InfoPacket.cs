/*
 * Identifies the pump with packet type 0x1, which carries a device ID byte (default 130) and then
 * a serial number, in that order. Serialize lists both fields with a getter and a setter, so the
 * same order applies when the packet is written and when it is read.
 */
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.Pump
{
    class InfoPacket : NotifyPropertyChanged, IPacket, IBinarySerializable
    {
        private byte _deviceId = 130;
        private ushort _serial;
        private const byte Id = 0x1;
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => DeviceId, b => DeviceId = b);
            wrapper.AsUInt16(() => Serial, d => Serial = d);
        }

        [MeasuredParameter(Alias = "DeviceId")]
        public byte DeviceId
        {
            get { return _deviceId; }
            set { SetProperty(ref _deviceId, value, "DeviceId"); }
        }

        [MeasuredParameter]
        public ushort Serial
        {
            get { return _serial; }
            set { SetProperty(ref _serial, value, "Serial"); }
        }

        [IgnoreParameter]
        byte IPacket.Id
        {
            get { return Id; }
        }
    }
}
