/*
 * Command 0x5D with no body unless PayLoad is assigned.
 */
namespace Rennodex.Panel.HPLC.EasySep.UVD;

internal class StartAutoCheckingPacket : CommandPacket
{
    public override byte Id => 0x5D;
}
