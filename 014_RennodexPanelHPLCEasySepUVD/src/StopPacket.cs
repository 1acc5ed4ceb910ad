/*
 * Command 0x47 with no body unless PayLoad is assigned.
 */
namespace Rennodex.Panel.HPLC.EasySep.UVD;

internal class StopPacket : CommandPacket
{
    internal const byte ID = 0x47;

    public override byte Id => ID;
}
