/*
 * Command 0x48 with an optional one-byte payload.
 */
namespace Rennodex.Panel.HPLC.EasySep.UVD;

internal class GetDetectorDataPacket : CommandPacket
{
    private const byte ID = 0x48;

    public override byte Id => ID;

    public bool ResetInjectionFlag
    {
        // True only when the payload starts with 0x55; a null payload reads as false.
        get => PayLoad is [0x55, ..];
        set => PayLoad = [(byte)(value ? 0x55 : 0)];
    }
}
