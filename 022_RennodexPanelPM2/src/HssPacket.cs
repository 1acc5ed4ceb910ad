/*
 * Maps message 0x85 for one channel: after the channel byte come seven two-byte fields, namely an
 * injection count, two temperatures, BlowingTime, SamplingTime and two pressures. Temperatures and
 * pressures travel in tenths, while the count and the two times are whole numbers. Serialize
 * handles both directions through getter/setter pairs. SelectPacket routes an incoming message by
 * its leading channel byte, and Updated is raised once a read has filled every field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2
{
    public class HssPacket : NotifyPropertyChanged, IExtraIdPacket<byte>
    {
        #region IPacket

        private const byte Id = 0x85;

        byte IPacket<byte>.Id => Id;

        private byte _channel;

        public byte Channel
        {
            get => _channel;
            set => SetProperty(ref _channel, value);
        }

        private ushort _injectionsCount;

        public ushort InjectionsCount
        {
            get => _injectionsCount;
            set => SetProperty(ref _injectionsCount, value);
        }

        private double _probeTemp;

        public double ProbeTemp
        {
            get => _probeTemp;
            set => SetProperty(ref _probeTemp, value);
        }

        /// <summary>
        /// Stored as int but sent as two bytes, so only 0 to 65535 can be represented; SamplingTime
        /// below is the same.
        /// </summary>
        private int _blowingTime;

        public int BlowingTime
        {
            get => _blowingTime;
            set => SetProperty(ref _blowingTime, value);
        }

        private double _tapTemp;

        public double TapTemp
        {
            get => _tapTemp;
            set => SetProperty(ref _tapTemp, value);
        }

        private int _samplingTime;

        public int SamplingTime
        {
            get => _samplingTime;
            set => SetProperty(ref _samplingTime, value);
        }

        private double _pressure1;

        public double Pressure1
        {
            get => _pressure1;
            set => SetProperty(ref _pressure1, value);
        }

        private double _pressure2;

        public double Pressure2
        {
            get => _pressure2;
            set => SetProperty(ref _pressure2, value);
        }

        byte IPacket<byte>.MaxLength
        {
            get => MaxLength;
        }

        private static readonly byte MaxLength = new Lazy<byte>(() => new HssPacket().Length()).Value;

        public event EventHandler Updated;

        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => Channel, b => Channel = b);
            wrapper.AsUInt16(() => InjectionsCount, obj => InjectionsCount = obj);
            // Tenths scaling: a ProbeTemp of 180.5 goes out as 1805, and TapTemp and both
            // pressures use the same factor.
            wrapper.AsUInt16(() => ProbeTemp * 10, d => ProbeTemp = d/10);
            wrapper.AsUInt16(() => BlowingTime, obj => BlowingTime = obj);
            wrapper.AsUInt16(() => TapTemp * 10, d => TapTemp = d/10);
            wrapper.AsUInt16(() => SamplingTime, obj => SamplingTime = obj);
            wrapper.AsUInt16(() => Pressure1 * 10, d => Pressure1 = d/10);
            wrapper.AsUInt16(() => Pressure2 * 10, d => Pressure2 = d/10);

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
            return source.OfType<HssPacket>().FirstOrDefault(p => p.Channel == channel);
        }

        /// <summary>
        /// Same rule as the other packets, written with an explicit null check: another HssPacket
        /// on the same channel counts as equal, whatever its other values.
        /// </summary>
        public bool IsEqualsWith(IPacket<byte> packet)
        {
            var other = packet as HssPacket;
            if (other == null)
            {
                return false;
            }
            return other.Channel == Channel;
        }

        #endregion
    }
}
