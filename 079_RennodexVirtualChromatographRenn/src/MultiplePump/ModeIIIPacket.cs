/*
 * Wraps an array of Pump.ModeIIIPacket and exposes its step counters, motor position and valve
 * state through PacketBase's GetValue and SetValue. Each property names the matching member of one
 * packet with a lambda.
 */
namespace Rennodex.VirtualChromatograph.Rennodex.MultiplePump
{
    class ModeIIIPacket : PacketBase<Pump.ModeIIIPacket>
    {
        private Pump.ValvesState _valveState;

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

        public int MotorPosition
        {
            get
            {
                return GetValue(packet => packet.MotorPosition);
            }
            set
            {
                SetValue((p, v) => p.MotorPosition = v, value);
            }
        }

        /// <summary>
        /// The Pump.ValvesState value passes through as it is, and the lambdas do no conversion.
        /// </summary>
        public Pump.ValvesState ValveState
        {
            get
            {
                return GetValue(packet => packet.ValveState);
            }
            set
            {
                SetValue((p, v) => p.ValveState = v, value);
            }
        }

        public ModeIIIPacket(Pump.ModeIIIPacket[] source)
            : base(source)
        {
        }

        /// <summary>
        /// Holds the name of the ValveState property as plain text. A rename of that property does
        /// not update this string, so the two must be changed together.
        /// </summary>
        public static string ValveStatePropertyName = "ValveState";
    }
}
