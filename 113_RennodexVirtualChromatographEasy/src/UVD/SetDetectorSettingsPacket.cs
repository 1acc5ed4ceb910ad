/*
 * Sends the DetectorSettingsPacket body unchanged under id 0x40.
 */
namespace Rennodex.VirtualChromatograph.EasySep.UVD
{
    internal class SetDetectorSettingsPacket : DetectorSettingsPacket
    {
        internal new const byte ID = 0x40;

        public override byte Id => ID;
    }
}
