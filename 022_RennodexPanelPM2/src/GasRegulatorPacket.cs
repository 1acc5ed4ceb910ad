/*
 * Models one gas regulator's settings, sent under the shared id 0x41 and told apart by the
 * regulator index that leads the packet. Serialize reads or writes eleven fields in fixed order,
 * scaling decimals into UInt16 values, and raises Updated after a read. Before a read,
 * SelectPacket peeks at the index byte, rewinds, and picks the matching instance from the known
 * packets, so each regulator keeps its own object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2
{
    public class GasRegulatorPacket : NotifyPropertyChanged, IExtraIdPacket<byte>
    {
        private const byte Id = 0x41;
        private byte _regulatorIndex;
        private GasType _gasType;
        private RegulatorType _regulatorType;
        private GasMode _gasMode;
        private double _impermeability;
        private double _savingsTime;
        private double _savings;
        private GasFlags _flags;
        private GasVacuum _vacuum;
        private double _pressure;
        private double _compensation;

        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            // The index must stay first: SelectPacket reads exactly this byte to route incoming
            // data.
            wrapper.AsByte(() => RegulatorIndex, b => RegulatorIndex = b);
            wrapper.AsByte(() => GasType, type => GasType = type);
            wrapper.AsByte(() => RegulatorType, type => RegulatorType = type);
            wrapper.AsByte(() => GasMode, mode => GasMode = mode);
            // Impermeability, Savings, Pressure and Compensation are stored ×10, so a raw 35 reads
            // as 3.5.
            wrapper.AsUInt16(() => Impermeability * 10, obj => Impermeability = obj / 10);
            // SavingsTime is stored ×60; a raw 90 reads back as 1.5.
            wrapper.AsUInt16(() => SavingsTime * 60, d => SavingsTime = d / 60);
            wrapper.AsUInt16(() => Savings * 10, d => Savings = d / 10);
            wrapper.AsByte(() => Flags, flags => Flags = flags);
            wrapper.AsByte(() => Vacuum, vacuum => Vacuum = vacuum);
            wrapper.AsUInt16(() => Pressure * 10, d => Pressure = d / 10);
            wrapper.AsUInt16(() => Compensation * 10, d => Compensation = d / 10);

            // Updated fires only after a read, not when this packet is written.
            if (wrapper is ReaderWrapper)
                PacketHelper.RaiseUpdated(Updated, this);
        }

        public event EventHandler? Updated;

        /// <summary>
        /// Reads one byte for the index, then Back(1) moves the position back so the selected
        /// packet's Serialize reads the index again from the start. Returns null when no packet in
        /// source has that index.
        /// </summary>
        IPacket<byte> IExtraIdPacket<byte>.SelectPacket(IEnumerable<IPacket<byte>> source, Wrapper wrapper)
        {
            byte index = 0;
            wrapper.AsByte(() => index, b => index = b);

            wrapper.Back(1);
            return source.OfType<GasRegulatorPacket>().FirstOrDefault(gp => gp.RegulatorIndex == index);
        }

        /// <summary>
        /// Two packets count as the same when both are GasRegulatorPacket with equal
        /// RegulatorIndex; the other fields are ignored.
        /// </summary>
        bool IExtraIdPacket<byte>.IsEqualsWith(IPacket<byte> packet) => 
            packet is GasRegulatorPacket gp && gp.RegulatorIndex == RegulatorIndex;

        /// <summary>
        /// Computed once at type initialization from a default instance via Length().
        /// </summary>
        private static readonly byte MaxLength = new Lazy<byte>(() => new GasRegulatorPacket().Length()).Value;
        byte IPacket<byte>.Id => Id;
        byte IPacket<byte>.MaxLength => MaxLength;

        public byte RegulatorIndex
        {
            get => _regulatorIndex;
            set => SetProperty(ref _regulatorIndex, value);
        }

        public GasType GasType
        {
            get => _gasType;
            set => SetProperty(ref _gasType, value);
        }

        public RegulatorType RegulatorType
        {
            get => _regulatorType;
            set => SetProperty(ref _regulatorType, value);
        }

        public GasMode GasMode
        {
            get => _gasMode;
            set => SetProperty(ref _gasMode, value);
        }

        public double Impermeability
        {
            get => _impermeability;
            set => SetProperty(ref _impermeability, value);
        }

        public double SavingsTime
        {
            get => _savingsTime;
            set => SetProperty(ref _savingsTime, value);
        }

        public double Savings
        {
            get => _savings;
            set => SetProperty(ref _savings, value);
        }

        public GasFlags Flags
        {
            get => _flags;
            set => SetProperty(ref _flags, value);
        }

        public GasVacuum Vacuum
        {
            get => _vacuum;
            set => SetProperty(ref _vacuum, value);
        }

        public double Pressure
        {
            get => _pressure;
            set => SetProperty(ref _pressure, value);
        }

        public double Compensation
        {
            get => _compensation;
            set => SetProperty(ref _compensation, value);
        }
    }
}
