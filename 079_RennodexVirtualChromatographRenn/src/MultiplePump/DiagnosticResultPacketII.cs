/*
 * Adds nothing to DiagnosticResultPacketI beyond a distinct type, and its constructor forwards the
 * source packets.
 */
using Rennodex.VirtualChromatograph.Rennodex.Pump;

namespace Rennodex.VirtualChromatograph.Rennodex.MultiplePump
{
    internal class DiagnosticResultPacketII : DiagnosticResultPacketI
    {
        public DiagnosticResultPacketII(DiagnosticResultPacket[] source) : base(source){}
    }
}
