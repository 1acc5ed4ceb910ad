/*
 * Combines an array of single-pump DiagnosticResultPacket objects into one object with the same
 * four byte readings. Each reading is read through GetValue with a field selector and written
 * through SetValue with a setter lambda from PacketBase. Unlike DiagnosticConfigPacket, these
 * properties carry no ConfigParameter attribute.
 */
using Rennodex.VirtualChromatograph.Rennodex.Pump;

namespace Rennodex.VirtualChromatograph.Rennodex.MultiplePump
{
    internal class DiagnosticResultPacketI : PacketBase<DiagnosticResultPacket>
    {
        public byte P_V_V
        {
            get { return this.GetValue(packet => packet.P_V_V); }
            set { this.SetValue((p, v) => p.P_V_V = v, value); }
        }

        public byte P_XII_V
        {
            get { return this.GetValue(packet => packet.P_XII_V); }
            set { this.SetValue((p, v) => p.P_XII_V = v, value); }
        }

        public byte P_XXIV_Vmot
        {
            get { return this.GetValue(packet => packet.P_XXIV_Vmot); }
            set { this.SetValue((p, v) => p.P_XXIV_Vmot = v, value); }
        }

        public byte PressureSensor
        {
            get { return this.GetValue(packet => packet.PressureSensor); }
            set { this.SetValue((p, v) => p.PressureSensor = v, value); }
        }

        /// <summary>
        /// The source array goes straight to PacketBase, and every accessor above depends on it.
        /// </summary>
        public DiagnosticResultPacketI(DiagnosticResultPacket[] source) : base(source){}
    }
}
