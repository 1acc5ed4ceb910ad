/*
 * Adds nothing to DiagnosticResultPacketI; it is a separate type over the same source packets.
 */
using Rennodex.Panel.HPLC.Rennodex.Pump;

namespace Rennodex.Panel.HPLC.Rennodex.MultiplePump;

public class DiagnosticResultPacketII : DiagnosticResultPacketI
{
    public DiagnosticResultPacketII(DiagnosticResultPacket[] source) : base(source)
    {
    }
}
