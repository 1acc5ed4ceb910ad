/*
 * PDA packet contract for the virtual chromatograph, with the same four members added to IPacket
 * as the panel's IPDAPacket.
 */
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.PDA {
    interface IPDAPacket : IPacket {

        uint DataStart { get; }
        uint DataSize { get; }
        uint Count { get; }
        string FromId { get; }

    }
}
