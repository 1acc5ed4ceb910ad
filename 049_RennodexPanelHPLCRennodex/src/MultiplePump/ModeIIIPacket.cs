/*
 * Exposes step, motor position and valve state from several pumps' ModeIII packets as one object,
 * reading from the first packet and writing each value to every packet.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.HPLC.Rennodex.Pump;

namespace Rennodex.Panel.HPLC.Rennodex.MultiplePump
{
    public class ModeIIIPacket : PacketBase<Rennodex.Pump.ModeIIIPacket>
    {
        private ValvesState _valveState;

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

        public int MotorPosition
        {
            get => GetValue(packet => packet.MotorPosition);
            set => SetValue((p, v) => p.MotorPosition = v, value);
        }

        public ValvesState ValveState
        {
            get => GetValue(packet => packet.ValveState);
            set => SetValue((p, v) => p.ValveState = v, value);
        }

        /// <summary>
        /// Holds the string "ValveState"; since PacketBase raises source notifications again under
        /// the source's property name, handlers can compare against this to react to valve changes.
        /// </summary>
        public static string ValveStatePropertyName = nameof(ValveState);

        public ModeIIIPacket(Rennodex.Pump.ModeIIIPacket[] source) : base(source)
        {
        }
    }
}
