using Rennodex.Panel.MelsaNia.Helpers;

namespace Rennodex.Panel.MelsaNia
{
    /// <summary>
    /// Asks the chromatograph for its instrument information (0x72/0x00/0x82 with no body); it answers
    /// with an InstrumentInformationPacket.
    /// </summary>
    public class InstrumentInformationRequestPacket : PacketBase
    {
        protected override byte P => 0x00;

        protected override byte C => 0x82;

        public override void Serialize(Wrapper wrapper)
        {
            if (wrapper is ReaderWrapper)
            {
                RaiseUpdated();
            }
        }
    }
}
