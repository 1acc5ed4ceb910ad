/*
 * Header packet whose serialized form is just its 32-bit Id, read or written through the Wrapper.
 */
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.MSD
{
    public class MSDHeaderPacket : HeaderPacket<uint>
    {
        public override void Serialize(Wrapper wrapper)
        {
            wrapper.AsUInt32(() => Id, b => Id = b);
        }
    }
}
