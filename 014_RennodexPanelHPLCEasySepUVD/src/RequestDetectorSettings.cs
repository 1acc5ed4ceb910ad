/*
 * Command 0x41 with no body unless PayLoad is assigned.
 */
namespace Rennodex.Panel.HPLC.EasySep.UVD;

internal class RequestDetectorSettings : CommandPacket
{
    internal const byte ID = 0x41;

    public override byte Id => ID;
}
