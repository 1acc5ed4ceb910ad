/*
 * A header packet whose Id is serialized by giving the Wrapper a getter and a setter for it as a
 * single byte.
 */
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PassiveDevices.PyrolyticEvaporator
{
    public class SelfHeaderPacket : HeaderPacket<byte>    
    {
        public override void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => Id, b => Id = b);
        }
    }
}
