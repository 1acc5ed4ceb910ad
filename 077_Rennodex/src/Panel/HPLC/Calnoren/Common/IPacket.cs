/*
 * Defines a packet as a serializable composite with a code, a maximum length and an Updated event.
 */
using Rennodex.Panel.HPLC.Calnoren.Helpers;
using System;

namespace Rennodex.Panel.HPLC.Calnoren.Common {
    public interface IPacket : IComposite {
        uint Code { get; }
        long MaxLength { get; }
        event Action<IPacket> Updated;
    }
}
