/*
 * Same as StatePacketI, but as a distinct type over StatePacket sources.
 */
using Rennodex.Panel.HPLC.Rennodex.Pump;

namespace Rennodex.Panel.HPLC.Rennodex.MultiplePump;

public class StatePacketII : StatePacketI
{
    public StatePacketII(StatePacket[] source) : base(source)
    {
    }
}
