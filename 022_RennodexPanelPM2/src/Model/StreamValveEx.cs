/*
 * A stream valve that keeps all of StreamValve's behaviour and differs only in reporting
 * "StreamValveEx" as its identifier.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2.Model;

internal class StreamValveEx : StreamValve
{
    private const string ID = "StreamValveEx";

    public StreamValveEx(int number, IInstrument instrument, StatePacket statepacket, StreamValvePacket valvePacket) 
        : base(number, instrument, statepacket, valvePacket)
    {
    }

    public override string Id => ID;
}
