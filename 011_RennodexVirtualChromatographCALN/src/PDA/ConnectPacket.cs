/*
 * Header-only connect packet: code 0, data size 0, serialized with the base header layout.
 */
using Rennodex.GCEmulator.Communication.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.CALNOREN.Common;
using Rennodex.VirtualChromatograph.CALNOREN.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.PDA
{
    /// <summary>
    /// Пакет подключения
    /// </summary>
    internal class ConnectPacket : HeaderPacket
    {
        public ConnectPacket():base(0, 0, "ConnectPacket")
        {

        }

        public override void Serialize(Wrapper wrapper)
        {
            base.Serialize(wrapper);
            if (!(wrapper is ReaderWrapper))
                return;

            // Count starts at 0 in Init, so this tallies the code-0 frames read into this same
            // instance; writes leave it unchanged.
            if (((IPacket)this).Code == 0) Count++;
        }
    }
}
