/*
 * Presents an array of single-pump DiagnosticConfigPacket objects as one object exposing four byte
 * settings, each marked ConfigParameter. Reads go through GetValue with a selector for the
 * matching field. Writes go through SetValue with a setter lambda. Both come from PacketBase,
 * which receives the source array in the constructor.
 */
using Rennodex.VirtualChromatograph.Rennodex.Pump;
using Rennodex.VirtualChromatograph.Common.Attributes;

namespace Rennodex.VirtualChromatograph.Rennodex.MultiplePump
{
    /// <summary>
    /// The generic argument is fully qualified because the unqualified name would resolve to this
    /// class itself.
    /// </summary>
    internal class DiagnosticConfigPacket : PacketBase<Rennodex.Pump.DiagnosticConfigPacket>
    {
        [ConfigParameter]
        public byte P_V_V
        {
            get { return this.GetValue(packet => packet.P_V_V); }
            set { this.SetValue((p, v) => p.P_V_V = v, value); }
        }

        [ConfigParameter]
        public byte P_XII_V
        {
            get { return this.GetValue(packet => packet.P_XII_V); }
            set { this.SetValue((p, v) => p.P_XII_V = v, value); }
        }

        [ConfigParameter]
        public byte P_XXIV_Vmot
        {
            get { return this.GetValue(packet => packet.P_XXIV_Vmot); }
            set { this.SetValue((p, v) => p.P_XXIV_Vmot = v, value); }
        }

        [ConfigParameter]
        public byte PressureSensor
        {
            get { return this.GetValue(packet => packet.PressureSensor); }
            set { this.SetValue((p, v) => p.PressureSensor = v, value); }
        }

        /// <summary>
        /// The per-pump packets are handed directly to PacketBase, which all four accessors rely
        /// on.
        /// </summary>
        public DiagnosticConfigPacket(Rennodex.Pump.DiagnosticConfigPacket[] source) : base(source)
        {
        }
    }
}
