/*
 * Wraps the ModeI packets of several pumps so one step can be edited for all of them: each
 * property reads the first pump's packet, and assigning it applies the value to every pump's
 * packet. All properties are marked as assigned parameters for ParamsModelPresenter, and change
 * notifications from any pump are forwarded under the same property name.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.HPLC.Rennodex.Pump;

namespace Rennodex.Panel.HPLC.Rennodex.MultiplePump
{
    public class ModeIPacket : PacketBase<Rennodex.Pump.ModeIPacket>
    {
        private byte _stepCount;
        private byte _stepNumber;
        private double _time;
        private double _flow;
        private byte _a;
        private byte _b;
        private byte _c;
        private byte _d;

        [ParamsModelPresenter.AssignedParameter]
        public byte StepCount
        {
            get => GetValue(packet => packet.StepCount);
            set => SetValue((p, v) => p.StepCount = v, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public byte StepNumber
        {
            get => GetValue(packet => packet.StepNumber);
            set => SetValue((p, v) => p.StepNumber = v, value);
        }

        /// <summary>
        /// Time and Flow are doubles passed unchanged to each pump's packet; no range is checked at
        /// this level.
        /// </summary>
        [ParamsModelPresenter.AssignedParameter]
        public double Time
        {
            get => GetValue(packet => packet.Time);
            set => SetValue((p, v) => p.Time = v, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public double Flow
        {
            get => GetValue(packet => packet.Flow);
            set => SetValue((p, v) => p.Flow = v, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public byte A
        {
            get => GetValue(packet => packet.A);
            set => SetValue((p, v) => p.A = v, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public byte B
        {
            get => GetValue(packet => packet.B);
            set => SetValue((p, v) => p.B = v, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public byte C
        {
            get => GetValue(packet => packet.C);
            set => SetValue((p, v) => p.C = v, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public byte D
        {
            get => GetValue(packet => packet.D);
            set => SetValue((p, v) => p.D = v, value);
        }

        /// <summary>
        /// Source packets are subscribed in array order; the first one passed is the one every
        /// getter reads.
        /// </summary>
        public ModeIPacket(Rennodex.Pump.ModeIPacket[] source) : base(source)
        {
        }
    }
}
