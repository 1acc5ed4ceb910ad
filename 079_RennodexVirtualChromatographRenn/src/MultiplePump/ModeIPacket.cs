/*
 * Exposes the per-step settings of an array of Pump.ModeIPacket objects as properties: step count
 * and number, time, flow, and the four byte values A to D. Each property forwards to PacketBase's
 * GetValue or SetValue with a lambda that reads or assigns one packet's member. Every property is
 * marked ModeParameter, and this is the only wrapper in the document that uses that attribute.
 */
namespace Rennodex.VirtualChromatograph.Rennodex.MultiplePump
{
    class ModeIPacket : PacketBase<Pump.ModeIPacket>
    {
        private byte _stepCount;
        private byte _stepNumber;
        private double _time;
        private double _flow;
        private byte _a;
        private byte _b;
        private byte _c;
        private byte _d;

        /// <summary>
        /// StepCount and StepNumber are both bytes, so a value above 255 cannot be assigned without
        /// a cast. Nothing here ties StepNumber to StepCount.
        /// </summary>
        [Common.Attributes.ModeParameter]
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

        [Common.Attributes.ModeParameter]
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

        [Common.Attributes.ModeParameter]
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

        /// <summary>
        /// Flow is a double, while the sleep flow in ConfigPacket is a ushort. They are separate
        /// members, and nothing here converts between them.
        /// </summary>
        [Common.Attributes.ModeParameter]
        public double Flow
        {
            get
            {
                return GetValue(packet => packet.Flow);
            }
            set
            {
                SetValue((p, v) => p.Flow = v, value);
            }
        }

        /// <summary>
        /// A, B, C and D follow the same pattern as the other properties, each reaching the packet
        /// member of the same name.
        /// </summary>
        [Common.Attributes.ModeParameter]
        public byte A
        {
            get
            {
                return GetValue(packet => packet.A);
            }
            set
            {
                SetValue((p, v) => p.A = v, value);
            }
        }

        [Common.Attributes.ModeParameter]
        public byte B
        {
            get
            {
                return GetValue(packet => packet.B);
            }
            set
            {
                SetValue((p, v) => p.B = v, value);
            }
        }

        [Common.Attributes.ModeParameter]
        public byte C
        {
            get
            {
                return GetValue(packet => packet.C);
            }
            set
            {
                SetValue((p, v) => p.C = v, value);
            }
        }

        [Common.Attributes.ModeParameter]
        public byte D
        {
            get
            {
                return GetValue(packet => packet.D);
            }
            set
            {
                SetValue((p, v) => p.D = v, value);
            }
        }

        /// <summary>
        /// As in the other wrappers, the constructor only forwards the array to PacketBase.
        /// </summary>
        public ModeIPacket(Pump.ModeIPacket[] source)
            : base(source)
        {
        }
    }
}
