/*
 * Combines the ModeII packets of several pumps into one object for step timing, external switch
 * and mark-out values; each getter reads the first pump's packet and each setter pushes the value
 * into all of them through PacketBase.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.HPLC.Rennodex.Pump;

namespace Rennodex.Panel.HPLC.Rennodex.MultiplePump
{
    public class ModeIIPacket : PacketBase<Rennodex.Pump.ModeIIPacket>
    {
        private byte _stepCount;
        private byte _stepNumber;
        /// <summary>
        /// A change raised by any pump, not only the first, still notifies under this name,
        /// although the value returned always comes from element 0 of the source array.
        /// </summary>
        public byte StepCount
        {
            get => GetValue(packet => packet.StepCount);
            set => SetValue((p, v) => p.StepCount = v, value);
        }

        public byte StepNumber
        {
            get => GetValue(packet => packet.StepNumber);
            set => SetValue((p, v) => p.StepNumber = v, value);
        }

        public double Time
        {
            get => GetValue(packet => packet.Time);
            set => SetValue((p, v) => p.Time = v, value);
        }

        public byte ExtSwitchI
        {
            get => GetValue(packet => packet.ExtSwitchI);
            set => SetValue((p, v) => p.ExtSwitchI = v, value);
        }

        public byte ExtSwitchII
        {
            get => GetValue(packet => packet.ExtSwitchII);
            set => SetValue((p, v) => p.ExtSwitchII = v, value);
        }

        public byte MarkOut
        {
            get => GetValue(packet => packet.MarkOut);
            set => SetValue((p, v) => p.MarkOut = v, value);
        }

        public ModeIIPacket(Rennodex.Pump.ModeIIPacket[] source) : base(source)
        {
        }
    }
}
