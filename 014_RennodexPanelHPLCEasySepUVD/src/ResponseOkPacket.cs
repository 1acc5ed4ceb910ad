/*
 * Packet with identifier 0x11 whose body, if any, is the raw PayLoad.
 */
namespace Rennodex.Panel.HPLC.EasySep.UVD;

internal class ResponseOkPacket : CommandPacket
{
    internal const byte ID = 0x11;

    public override byte Id => ID;
}
