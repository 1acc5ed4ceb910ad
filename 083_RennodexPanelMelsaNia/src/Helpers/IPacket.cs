using System;
using System.Collections.Generic;

namespace Rennodex.Panel.MelsaNia.Helpers
{
    /// <summary>
    /// Message of the instrument protocol, named by its three identity bytes M, P and C; the body
    /// is what Serialize reads and writes.
    /// </summary>
    public interface IPacket : IBinarySerializable
    {
        byte M { get; }

        byte P { get; }

        byte C { get; }

        /// <summary>
        /// Length of the body in bytes.
        /// </summary>
        byte MaxLength { get; }

        /// <summary>
        /// Raised after the body has been read from the instrument.
        /// </summary>
        event EventHandler Updated;
    }

    /// <summary>
    /// Packet that shares its M/P/C with other instances (one per channel, heater, sampler...); the
    /// body tells which one a received packet is.
    /// </summary>
    public interface IExtraIdPacket : IPacket
    {
        /// <summary>
        /// Picks from source (the packets with this M/P/C) the one the body at the wrapper's
        /// position belongs to, leaving the position at the start of the body; null when none
        /// matches.
        /// </summary>
        IPacket SelectPacket(IEnumerable<IPacket> source, Wrapper wrapper);
    }

    /// <summary>
    /// Packet addressed to one autosampler.
    /// </summary>
    public interface IAutosamplerPacket : IPacket
    {
        Model.AutoSamplerNumber Autosampler { get; set; }
    }
}
