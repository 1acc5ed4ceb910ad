/*
 * Command 0x44 with no body unless PayLoad is assigned.
 */
namespace Rennodex.Panel.HPLC.EasySep.UVD;

internal class StartPacket : CommandPacket
{
    internal const byte ID = 0x44;

    public override byte Id => ID;
}
