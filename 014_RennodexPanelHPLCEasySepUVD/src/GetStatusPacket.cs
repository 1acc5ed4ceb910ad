/*
 * Command with identifier 0x4B and no body unless PayLoad is set.
 */
namespace Rennodex.Panel.HPLC.EasySep.UVD;

internal class GetStatusPacket : CommandPacket
{
    private const byte ID = 0x4B;

    public override byte Id => ID;
}
