/*
 * Command 0x4E built with a fixed four-byte payload, giving MaxLength 8.
 */
namespace Rennodex.Panel.HPLC.EasySep.UVD;

internal class ResetLampUsagePacket : CommandPacket
{
    public ResetLampUsagePacket()
    {
        PayLoad = [0x04, 0x12, 0x00, 0x00];
    }

    public override byte Id => 0x4E;
}
