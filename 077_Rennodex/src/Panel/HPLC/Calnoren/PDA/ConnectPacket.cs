/*
 * Header-only packet that carries the connect frame code; Count grows each time a frame read into
 * it carries that code, and Instrument's start-up timer waits until Count is nonzero.
 */
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;

namespace Rennodex.Panel.HPLC.Calnoren.PDA
{
    public class ConnectPacket : HeaderPacket
    {
        public ConnectPacket()
            : base(FrameConnect, 0, "ConnectPacket")
        { }

        public override void Serialize(Wrapper wrapper)
        {
            base.Serialize(wrapper);
            if (wrapper is ReaderWrapper)
            {
                if ((this as IPacket).Code == FrameConnect)
                    ++Count;
            }
        }
    }
}
