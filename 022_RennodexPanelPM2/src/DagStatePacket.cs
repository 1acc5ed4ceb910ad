/*
 * Holds the reported state for message 0x84: after the channel byte come a two-byte temperature in
 * tenths and a two-byte injection number. It routes by channel and raises Updated after a read,
 * the same as the other packets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2
{
    public class DagStatePacket : NotifyPropertyChanged, IExtraIdPacket<byte>
    {
        #region IPacket

        private const byte Id = 0x84;

        byte IPacket<byte>.Id => Id;

        private byte _channel;

        public byte Channel
        {
            get => _channel;
            set => SetProperty(ref _channel, value);
        }

        private double _temperature;

        public double Temperature
        {
            get => _temperature;
            set => SetProperty(ref _temperature, value);
        }

        private ushort _injectionsNumber;

        public ushort InjectionsNumber
        {
            get => _injectionsNumber;
            set => SetProperty(ref _injectionsNumber, value);
        }

        byte IPacket<byte>.MaxLength
        {
            get => MaxLength;
        }

        private static readonly byte MaxLength = new Lazy<byte>(() => new DagStatePacket().Length()).Value;

        public event EventHandler Updated;

        public void Serialize(Wrapper wrapper)
        {
            // The order here is temperature, then injection number, the reverse of the 0x83
            // packet; swapping these lines would misread both values.
            wrapper.AsByte(() => Channel, b => Channel = b);
            wrapper.AsUInt16(() => Temperature * 10, d => Temperature = d/10);
            wrapper.AsUInt16(() => InjectionsNumber, obj => InjectionsNumber = obj);

            if (wrapper is ReaderWrapper)
            {
                RaiseUpdated();
            }
        }

        public IPacket<byte> SelectPacket(IEnumerable<IPacket<byte>> source, Wrapper wrapper)
        {
            var channel = (byte)0;
            wrapper.AsByte(() => channel, b => channel = b);
            wrapper.Back(1);
            // Peeks at the channel, rewinds one byte, and returns the first DagStatePacket in
            // source on that channel, or null.
            return source.OfType<DagStatePacket>().FirstOrDefault(p => p.Channel == channel);
        }

        public bool IsEqualsWith(IPacket<byte> packet)
        {
            var other = packet as DagStatePacket;
            return other != null && other.Channel == Channel;
        }

        #endregion

        protected virtual void RaiseUpdated()
        {
            Updated?.Invoke(this, EventArgs.Empty);
        }
    }
}
