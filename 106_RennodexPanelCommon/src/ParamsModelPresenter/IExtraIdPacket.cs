using System.Collections.Generic;

namespace Rennodex.Panel.Common.ParamsModelPresenter
{
    /// <summary>
    /// Packet that shares its Id with other instances; the first body bytes tell which one a
    /// received packet is.
    /// </summary>
    public interface IExtraIdPacket<T> : IPacket<T>
    {
        /// <summary>
        /// Picks from source (the packets with this Id) the one the body at the wrapper's position
        /// belongs to, leaving the position at the start of the body; null when none matches.
        /// </summary>
        IPacket<T> SelectPacket(IEnumerable<IPacket<T>> source, Wrapper wrapper);

        bool IsEqualsWith(IPacket<T> packet);
    }
}
