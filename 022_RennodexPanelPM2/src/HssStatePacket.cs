/*
 * Carries one channel's state readings as a fixed run of fields, with a single Serialize method
 * that both reads and writes: each wrapper call pairs a getter with a setter, so the field order
 * here is the wire order in both directions. Updated is raised after a read. SelectPacket peeks
 * the leading channel byte so a caller can route an incoming frame to the instance already bound
 * to that channel.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.Panel.PM2
{
    public class HssStatePacket : NotifyPropertyChanged, IExtraIdPacket<byte>
    {
        private double _pressure1 = 1;
        private double _pressure2 = 2;

        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => Channel, b => Channel = b);
            // Temperatures and pressures travel as 16-bit tenths: a ProbeTemp of 123.4 is sent as
            // 1234, and a received value is divided by 10.
            wrapper.AsUInt16(() => ProbeTemp * 10, d => ProbeTemp = d / 10);
            wrapper.AsUInt16(() => TapTemp * 10, d => TapTemp = d / 10);
            wrapper.AsUInt16(() => (ushort)ProcessedInjectionsCount, i => ProcessedInjectionsCount = i);
            wrapper.AsUInt16(() => Pressure1 * 10, d => Pressure1 = d / 10);
            wrapper.AsUInt16(() => Pressure2 * 10, d => Pressure2 = d / 10);

            // Only a read changes the properties, so listeners are notified only then, after every
            // field has been set.
            if (wrapper is ReaderWrapper)
            {
                PacketHelper.RaiseUpdated(Updated, this);
            }
        }

        public byte Channel
        {
            get => _channel;
            set => SetProperty(ref _channel, value);
        }

        public double ProbeTemp
        {
            get => _probeTemp;
            set => SetProperty(ref _probeTemp, value);
        }

        public double TapTemp
        {
            get => _tapTemp;
            set => SetProperty(ref _tapTemp, value);
        }

        public int ProcessedInjectionsCount
        {
            get => _processedInjectionsCount;
            set => SetProperty(ref _processedInjectionsCount, value);
        }

        public double Pressure1
        {
            get => _pressure1;
            set => SetProperty(ref _pressure1, value);
        }

        public double Pressure2
        {
            get => _pressure2;
            set => SetProperty(ref _pressure2, value);
        }

        byte IPacket<byte>.Id => Id;

        byte IPacket<byte>.MaxLength => MaxLength;

        public event EventHandler Updated;

        public IPacket<byte> SelectPacket(IEnumerable<IPacket<byte>> source, Wrapper wrapper)
        {
            var channel = (byte)0;

            wrapper.AsByte(() => channel, b => channel = b);
            // Rewinds over the byte just read so the chosen packet's Serialize starts at the
            // channel field again.
            wrapper.Back(1);

            // Returns null when no packet of this type has that channel.
            return source.OfType<HssStatePacket>().FirstOrDefault(p => p.Channel == channel);
        }

        public bool IsEqualsWith(IPacket<byte> packet)
        {
            if (!(packet is HssStatePacket actual))
            {
                return false;
            }

            return actual.Channel == this.Channel;
        }

        private const byte Id = 0x86;

        /// <summary>
        /// Measured once for the type from a default instance's serialized length.
        /// </summary>
        private static readonly byte MaxLength = new Lazy<byte>(() => new HssStatePacket().Length()).Value;
        private byte _channel;
        private double _probeTemp;
        private double _tapTemp;
        private int _processedInjectionsCount;
    }

}
