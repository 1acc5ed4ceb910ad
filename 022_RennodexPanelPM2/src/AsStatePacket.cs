/*
 * Carries three one-byte values for message 0x82 (channel, vial number and injection count) in a
 * fixed three-byte layout that Serialize both writes and reads. Like the 0x81 packet, it is routed
 * by its leading channel byte and raises Updated after a read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2
{
    public class AsStatePacket : NotifyPropertyChanged, IExtraIdPacket<byte>
    {
        #region IPacket

        private const byte Id = 0x82;

        byte IPacket<byte>.Id => Id;

        private byte _channel;

        public byte Channel
        {
            get => _channel;
            set => SetProperty(ref _channel, value);
        }

        private byte _vialNumber;

        public byte VialNumber
        {
            get => _vialNumber;
            set => SetProperty(ref _vialNumber, value);
        }

        private byte _injectionsCount;

        public byte InjectionsCount
        {
            get => _injectionsCount;
            set => SetProperty(ref _injectionsCount, value);
        }

        byte IPacket<byte>.MaxLength
        {
            get=>MaxLength;
        }

        private static readonly byte MaxLength = new Lazy<byte>(() => new AsStatePacket().Length()).Value;

        public event EventHandler Updated;

        public void Serialize(Wrapper wrapper)
        {
            // Channel must stay first, because SelectPacket reads the byte at the current position
            // as the channel.
            wrapper.AsByte(() => Channel, b => Channel = b);
            wrapper.AsByte(() => VialNumber, b => VialNumber = b);
            wrapper.AsByte(() => InjectionsCount, b => InjectionsCount = b);

            if (wrapper is ReaderWrapper)
            {
                PacketHelper.RaiseUpdated(Updated, this);
            }
        }

        public IPacket<byte> SelectPacket(IEnumerable<IPacket<byte>> source, Wrapper wrapper)
        {
            var channel = (byte)0;
            wrapper.AsByte(() => channel, b => channel = b);
            wrapper.Back(1);
            // Null when no AsStatePacket in source has this channel; the first match wins.
            return source.OfType<AsStatePacket>().FirstOrDefault(p => p.Channel == channel);
        }

        public bool IsEqualsWith(IPacket<byte> packet)
        {
            var other = packet as AsStatePacket;
            return other != null && other.Channel == Channel;
        }

        #endregion
    }
}
