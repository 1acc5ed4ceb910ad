/*
 * Command 0x43 with no body unless PayLoad is assigned.
 */
namespace Rennodex.Panel.HPLC.EasySep.UVD;

internal class ZeroDetectorPacket : CommandPacket
{
    internal const byte ID = 0x43;

    public override byte Id => ID;
}
