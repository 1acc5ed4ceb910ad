/*
 * Frames every packet as a fixed 0xFF marker, then the Length byte, then the Id byte.
 */
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.UsrManagement
{
    public class UsrHeaderPacket : HeaderPacket<byte>
    {
        public override void Serialize(Wrapper wrapper)
        {
            byte hh = 0xFF;
            // On read, the marker is consumed into a local and not checked.
            wrapper.AsByte(() => hh, b => hh = b);
            wrapper.AsByte(() => Length, b => Length = b);
            wrapper.AsByte(() => Id, b => Id = b);
        }
    }
}
