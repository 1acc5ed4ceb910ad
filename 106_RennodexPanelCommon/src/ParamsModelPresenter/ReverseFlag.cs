using System;

namespace Rennodex.Panel.Common.ParamsModelPresenter
{
    /// <summary>
    /// Parts of a packet whose multi-byte values go on the wire in reversed (big-endian) byte
    /// order: Header and Id cover the header packet, Client the packet body.
    /// </summary>
    [Flags]
    public enum ReverseFlag
    {
        None = 0,
        Header = 1,
        Id = 2,
        Client = 4,
        All = Header | Id | Client
    }
}
