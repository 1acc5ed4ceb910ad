using Rennodex.Panel.MelsaNia.Helpers;

namespace Rennodex.Panel.MelsaNia
{
    /// <summary>
    /// Extended post-run notice of the oven; the model reads no field of it.
    /// </summary>
    class PostRunExtendPacket : PacketBase
    {
        protected override byte P => 0x00;

        protected override byte C => 0x26;

        public override void Serialize(Wrapper wrapper)
        {
            if (wrapper is ReaderWrapper)
            {
                RaiseUpdated();
            }
        }
    }
}
