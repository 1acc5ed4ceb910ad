/*
 * Command with no payload of its own; only its id is set.
 */
namespace Rennodex.VirtualChromatograph.EasySep.UVD
{
    internal class StartAutoCheckingPacket : CommandPacket
    {
        public override byte Id => 0x5D;
    }
}
