/*
 * Gives one view of the step settings of several Pump.ModeIIPacket objects: step count and number,
 * time, two external switches and a mark output. Each is read and written through PacketBase by a
 * lambda that names the same member of one packet. Unlike ModeIPacket, none of these properties
 * carries the ModeParameter attribute.
 */
namespace Rennodex.VirtualChromatograph.Rennodex.MultiplePump
{
    class ModeIIPacket : PacketBase<Pump.ModeIIPacket>
    {
        private byte _stepCount;
        private byte _stepNumber;

        public byte StepCount
        {
            get
            {
                return GetValue(packet => packet.StepCount);
            }
            set
            {
                SetValue((p, v) => p.StepCount = v, value);
            }
        }

        public byte StepNumber
        {
            get
            {
                return GetValue(packet => packet.StepNumber);
            }
            set
            {
                SetValue((p, v) => p.StepNumber = v, value);
            }
        }

        /// <summary>
        /// Time is the only double here. Every other property of this class is a byte, so values
        /// outside 0 to 255 need a cast before they can be assigned.
        /// </summary>
        public double Time
        {
            get
            {
                return GetValue(packet => packet.Time);
            }
            set
            {
                SetValue((p, v) => p.Time = v, value);
            }
        }

        public byte ExtSwitchI
        {
            get
            {
                return GetValue(packet => packet.ExtSwitchI);
            }
            set
            {
                SetValue((p, v) => p.ExtSwitchI = v, value);
            }
        }

        public byte ExtSwitchII
        {
            get
            {
                return GetValue(packet => packet.ExtSwitchII);
            }
            set
            {
                SetValue((p, v) => p.ExtSwitchII = v, value);
            }
        }

        public byte MarkOut
        {
            get
            {
                return GetValue(packet => packet.MarkOut);
            }
            set
            {
                SetValue((p, v) => p.MarkOut = v, value);
            }
        }

        /// <summary>
        /// The source array goes to PacketBase unchanged and nothing else is set up, so the
        /// properties read and write only what the base holds.
        /// </summary>
        public ModeIIPacket(Pump.ModeIIPacket[] source)
            : base(source)
        {
        }
    }
}
