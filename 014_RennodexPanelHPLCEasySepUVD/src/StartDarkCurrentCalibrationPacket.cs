/*
 * Command 0x4C with no body unless PayLoad is assigned.
 */
namespace Rennodex.Panel.HPLC.EasySep.UVD;

internal class StartDarkCurrentCalibrationPacket : CommandPacket
{
    public override byte Id => 0x4C;
}
