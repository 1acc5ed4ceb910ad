/*
 * Adds nothing to StatePacketI beyond a distinct type, and its constructor forwards the source
 * packets.
 */
using Rennodex.VirtualChromatograph.Rennodex.Pump;

namespace Rennodex.VirtualChromatograph.Rennodex.MultiplePump
{
    internal class StatePacketII : StatePacketI
    {
       public StatePacketII(StatePacket[] source) : base(source){}
    }
}
