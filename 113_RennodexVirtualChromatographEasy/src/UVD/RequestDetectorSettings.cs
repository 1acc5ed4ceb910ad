/*
 * Command defined only by its id; it carries no payload unless one is assigned.
 */
namespace Rennodex.VirtualChromatograph.EasySep.UVD
{
    internal class RequestDetectorSettings : CommandPacket
    {
        internal const byte ID = 0x41;

        public override byte Id => ID;
    }
}
