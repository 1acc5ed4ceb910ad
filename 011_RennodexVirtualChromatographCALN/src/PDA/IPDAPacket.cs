/*
 * A packet that also exposes the numbers DataStart, DataSize and Count, plus a FromId string.
 */
using Rennodex.VirtualChromatograph.CALNOREN.Common;

namespace Rennodex.VirtualChromatograph.CALNOREN.PDA
{
    interface IPDAPacket : IPacket
    {
        uint DataStart { get; }

        uint DataSize { get; }

        uint Count { get; }
        
        string FromId { get; }
    }
}
