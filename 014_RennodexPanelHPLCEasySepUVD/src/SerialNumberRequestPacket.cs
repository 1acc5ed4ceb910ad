/*
 * Command 0x56 with no body unless PayLoad is assigned.
 */
namespace Rennodex.Panel.HPLC.EasySep.UVD;

internal class SerialNumberRequestPacket : CommandPacket
{
    internal const byte ID = 0x56;

    public override byte Id => ID;
}
