/*
 * Command 0x5E with no body unless PayLoad is assigned.
 */
namespace Rennodex.Panel.HPLC.EasySep.UVD;

internal class StartCalibrationPacket : CommandPacket
{
    public override byte Id => 0x5E;
}
