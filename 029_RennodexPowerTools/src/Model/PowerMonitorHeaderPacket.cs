/*
 * A frame header that serializes only the one-byte packet Id.
 */
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.PowerTools.Model
{
    public class PowerMonitorHeaderPacket : HeaderPacket<byte>
    {
        public override void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => Id, b => Id = b);
        }
    }
}
