/*
 * Command whose fixed four-byte payload is set in the constructor, giving MaxLength 8.
 */
namespace Rennodex.VirtualChromatograph.EasySep.UVD
{
    internal class ResetLampUsagePacket : CommandPacket
    {
        public ResetLampUsagePacket()
        {
            PayLoad = new byte[] {0x04, 0x12, 0x00, 0x00};
        }

        public override byte Id => 0x4E;
    }
}
