/*
 * Models a per-channel status packet, id 147, that carries a count of executed injections and a
 * set of flags, both two-byte fields after a Channel byte. Serialize fixes that order and raises
 * Updated only after a read.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using System;
using System.Runtime.CompilerServices;

namespace Rennodex.Panel.PM2
{
    public class StreamTapsStatePacket : NotifyPropertyChanged, IPacket<byte>
    {
        public event EventHandler Updated = default!;

        private static readonly byte MaxLength = new Lazy<byte>(() => new StreamTapsStatePacket().Length()).Value;
        private const byte Id = 147;

        byte IPacket<byte>.Id => Id;
        byte IPacket<byte>.MaxLength => MaxLength;

        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => Channel, b => Channel = b);
            // The int count is carried in a UInt16 field, so the wire holds at most two bytes of
            // it.
            wrapper.AsUInt16(() => ExecutedInjectionsCount, i => ExecutedInjectionsCount = i);
            // The Flags enum uses the same two-byte width and comes last, and changing these lines
            // changes the wire layout.
            wrapper.AsUInt16(() => Flags, flags => Flags = flags);

            if (wrapper is ReaderWrapper)
                Updated?.Invoke(this, EventArgs.Empty);
        }

        public byte Channel
        {
            get => _channel;
            set => SetProperty(ref _channel, value);
        }

        public int ExecutedInjectionsCount
        {
            get => _executedInjectionsCount;
            set => SetProperty(ref _executedInjectionsCount, value);
        }

        public StreamTapsFlags Flags
        {
            get => _flags;
            set => SetProperty(ref _flags, value);
        }

        private byte _channel;
        private int _executedInjectionsCount;
        private StreamTapsFlags _flags;
    }
}
