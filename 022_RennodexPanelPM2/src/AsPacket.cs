/*
 * Holds one channel's parameter set for message 0x81 as bindable properties and maps it to and
 * from a fixed byte layout. Serialize walks the fields in a fixed order, giving the wrapper a
 * getter to write from and a setter to read into, so one method serves both directions. Seventeen
 * one-byte fields come first, then six two-byte ones. SelectPacket peeks at the leading channel
 * byte to find the matching instance in a collection, and Updated fires after a read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2
{
    public class AsPacket : NotifyPropertyChanged, IExtraIdPacket<byte>
    {
        #region IPacket

        /// <summary>
        /// Message identifier, exposed only through the explicit IPacket&lt;byte&gt;.Id
        /// implementation; the five packet types here each use one of 0x81 to 0x85.
        /// </summary>
        private const byte Id = 0x81;

        byte IPacket<byte>.Id => Id;

        private byte _channel;

        /// <summary>
        /// Channel is the routing key: it is the first byte on the wire, SelectPacket matches on
        /// it, and IsEqualsWith compares only it.
        /// </summary>
        public byte Channel
        {
            get => _channel;
            set => SetProperty(ref _channel, value);
        }

        private byte _firstVial;

        public byte FirstVial
        {
            get => _firstVial;
            set => SetProperty(ref _firstVial, value);
        }

        private byte _lastVial;

        public byte LastVial
        {
            get => _lastVial;
            set => SetProperty(ref _lastVial, value);
        }

        // volume
        private double _volume;

        /// <summary>
        /// Sent as one byte in tenths, so only 0 to 25.5 fits; the four air/solvent volumes and
        /// RinseLinerVolume use the same encoding.
        /// </summary>
        public double Volume
        {
            get => _volume;
            set => SetProperty(ref _volume, value);
        }

        private byte _fillSpeed;

        public byte FillSpeed
        {
            get => _fillSpeed;
            set => SetProperty(ref _fillSpeed, value);
        }

        private byte _inputSpeed;

        public byte InputSpeed
        {
            get => _inputSpeed;
            set => SetProperty(ref _inputSpeed, value);
        }

        private byte _rinseTime;

        public byte RinseTime
        {
            get => _rinseTime;
            set => SetProperty(ref _rinseTime, value);
        }

        private byte _injectionTime;

        public byte InjectionTime
        {
            get => _injectionTime;
            set => SetProperty(ref _injectionTime, value);
        }

        private byte _pumpingCount;

        public byte PumpingCount
        {
            get => _pumpingCount;
            set => SetProperty(ref _pumpingCount, value);
        }

        private byte _injectionsCount;

        public byte InjectionsCount
        {
            get => _injectionsCount;
            set => SetProperty(ref _injectionsCount, value);
        }

        private double _topAirVolume;

        public double TopAirVolume
        {
            get => _topAirVolume;
            set => SetProperty(ref _topAirVolume, value);
        }

        private double _solventVolume;

        public double SolventVolume
        {
            get => _solventVolume;
            set => SetProperty(ref _solventVolume, value);
        }

        private double _middleAirVolume;

        public double MiddleAirVolume
        {
            get => _middleAirVolume;
            set => SetProperty(ref _middleAirVolume, value);
        }

        private double _bottomAirVolume;

        public double BottomAirVolume
        {
            get => _bottomAirVolume;
            set => SetProperty(ref _bottomAirVolume, value);
        }

        private byte _rinsePumpingCount;

        public byte RinsePumpingCount
        {
            get => _rinsePumpingCount;
            set => SetProperty(ref _rinsePumpingCount, value);
        }

        private double _rinseLinerVolume;

        public double RinseLinerVolume
        {
            get => _rinseLinerVolume;
            set => SetProperty(ref _rinseLinerVolume, value);
        }

        private byte _syringeType;

        public byte SyringeType
        {
            get => _syringeType;
            set => SetProperty(ref _syringeType, value);
        }

        /// <summary>
        /// The Ex volumes are sent as two bytes in hundredths, so 0 to 655.35 fits: 12.34 goes out
        /// as 1234.
        /// </summary>
        private double _volumeEx;

        public double VolumeEx
        {
            get => _volumeEx;
            set => SetProperty(ref _volumeEx, value);
        }

        private double _topAirVolumeEx;

        public double TopAirVolumeEx
        {
            get => _topAirVolumeEx;
            set => SetProperty(ref _topAirVolumeEx, value);
        }

        private double _solventVolumeEx;

        public double SolventVolumeEx
        {
            get => _solventVolumeEx;
            set => SetProperty(ref _solventVolumeEx, value);
        }

        private double _middleAirVolumeEx;

        public double MiddleAirVolumeEx
        {
            get => _middleAirVolumeEx;
            set => SetProperty(ref _middleAirVolumeEx, value);
        }

        private double _bottomAirVolumeEx;

        public double BottomAirVolumeEx
        {
            get => _bottomAirVolumeEx;
            set => SetProperty(ref _bottomAirVolumeEx, value);
        }

        private double _rinseLinerVolumeEx;

        public double RinseLinerVolumeEx
        {
            get => _rinseLinerVolumeEx;
            set => SetProperty(ref _rinseLinerVolumeEx, value);
        }

        byte IPacket<byte>.MaxLength
        {
            get=> MaxLength;
        }

        /// <summary>
        /// Computed once per type by measuring a blank instance with Length(); the Serialize layout
        /// is fixed, so a blank instance stands for all.
        /// </summary>
        private static readonly byte MaxLength = new Lazy<byte>(() => new AsPacket().Length()).Value;

        /// <summary>
        /// Raised only at the end of a read, after every property has been set, so handlers see the
        /// whole decoded message.
        /// </summary>
        public event EventHandler Updated;

        /// <summary>
        /// The call order is the byte order of the message: moving, adding or removing a line
        /// shifts every later field.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => Channel, b => Channel = b);
            wrapper.AsByte(() => FirstVial, b => FirstVial = b);
            wrapper.AsByte(() => LastVial, b => LastVial = b);
            // Scaled by 10 so tenths travel as a whole number: a Volume of 2.5 goes out as 25, and
            // the setter divides by 10 on the way back.
            wrapper.AsByte(() => Volume * 10, d => Volume = d / 10);
            wrapper.AsByte(() => FillSpeed, b => FillSpeed = b);
            wrapper.AsByte(() => InputSpeed, b => InputSpeed = b);
            wrapper.AsByte(() => RinseTime, b => RinseTime = b);
            wrapper.AsByte(() => InjectionTime, b => InjectionTime = b);
            wrapper.AsByte(() => PumpingCount, b => PumpingCount = b);
            wrapper.AsByte(() => InjectionsCount, b => InjectionsCount = b);
            wrapper.AsByte(() => TopAirVolume * 10, d => TopAirVolume = d / 10);
            wrapper.AsByte(() => SolventVolume * 10, d => SolventVolume = d / 10);
            wrapper.AsByte(() => MiddleAirVolume * 10, d => MiddleAirVolume = d / 10);
            wrapper.AsByte(() => BottomAirVolume * 10, d => BottomAirVolume = d / 10);
            wrapper.AsByte(() => RinsePumpingCount, b => RinsePumpingCount = b);
            wrapper.AsByte(() => RinseLinerVolume * 10, d => RinseLinerVolume = d / 10);
            wrapper.AsByte(() => SyringeType, b => SyringeType = b);
            wrapper.AsUInt16(() => VolumeEx * 100, d => VolumeEx = d / 100);
            wrapper.AsUInt16(() => TopAirVolumeEx * 100, d => TopAirVolumeEx = d / 100);
            wrapper.AsUInt16(() => SolventVolumeEx * 100, d => SolventVolumeEx = d / 100);
            wrapper.AsUInt16(() => MiddleAirVolumeEx * 100, d => MiddleAirVolumeEx = d / 100);
            wrapper.AsUInt16(() => BottomAirVolumeEx * 100, d => BottomAirVolumeEx = d / 100);
            wrapper.AsUInt16(() => RinseLinerVolumeEx * 100, d => RinseLinerVolumeEx = d / 100);

            if (wrapper is ReaderWrapper)
            {
                PacketHelper.RaiseUpdated(Updated, this);
            }
        }

        /// <summary>
        /// Reads the channel byte at the current position, then steps back one byte so the next
        /// Serialize starts at the channel again.
        /// </summary>
        public IPacket<byte> SelectPacket(IEnumerable<IPacket<byte>> source, Wrapper wrapper)
        {
            var channel = (byte)0;
            wrapper.AsByte(() => channel, b => channel = b);
            wrapper.Back(1);
            // Other packet types are skipped; returns null if no channel matches, and with
            // duplicate channels the first one wins.
            return source.OfType<AsPacket>().FirstOrDefault(p => p.Channel == channel);
        }

        /// <summary>
        /// True only for another AsPacket on the same channel; every other field is ignored, and
        /// null or another type gives false.
        /// </summary>
        public bool IsEqualsWith(IPacket<byte> packet)
        {
            var other = packet as AsPacket;
            return other != null && other.Channel == Channel;
        }

        #endregion
    }
}
