namespace Rennodex.VirtualChromatograph.EasySep.UVD
{
    /// <summary>
    /// Command with id 0x44 and, by default, an empty body.
    /// </summary>
    internal class StartPacket : CommandPacket
    {
        internal const byte ID = 0x44;

        public override byte Id => ID;
    }
}
