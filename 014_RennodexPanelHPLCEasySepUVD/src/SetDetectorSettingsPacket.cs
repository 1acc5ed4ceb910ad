/*
 * Sends the six-byte DetectorSettingsPacket layout under identifier 0x40 instead.
 */
namespace Rennodex.Panel.HPLC.EasySep.UVD;

internal class SetDetectorSettingsPacket : DetectorSettingsPacket
{
    internal const byte ID = 0x40;

    public override byte Id => ID;
}
