/*
 * Packet with identifier 0x10 whose body, if any, is the raw PayLoad.
 */
namespace Rennodex.Panel.HPLC.EasySep.UVD;

internal class ResponseErrorPacket : CommandPacket
{
    internal const byte ID = 0x10;

    public override byte Id => ID;
}
