/*
 * Wraps several pump info packets so the device id and serial of the first pump can be shown and
 * the device id written to all pumps at once.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.HPLC.Rennodex.Pump;
using System;

namespace Rennodex.Panel.HPLC.Rennodex.MultiplePump
{
    public class InfoPacketI : PacketBase<InfoPacket>
    {
        [ParamsModelPresenter.MeasuredParameter(Alias = "DeviceId")]
        public byte DeviceId
        {
            get => GetValue(packet => packet.DeviceId);
            set => SetValue((p, v) => p.DeviceId = v, value);
        }

        [ParamsModelPresenter.MeasuredParameter]
        public UInt16 Serial
        {
            get => GetValue(packet => packet.Serial);
            // The empty setter discards any assignment, so Serial stays whatever the first source
            // packet reports.
            set { }
        }

        public InfoPacketI(InfoPacket[] source) : base(source)
        {
        }
    }

    public class InfoPacketII : InfoPacketI
    {
        public InfoPacketII(InfoPacket[] source) : base(source)
        {
        }
    }
}
