/*
 * Models the ignition packet (id 0x43): hydrogen and gas increments plus flame increments,
 * serialized as scaled UInt16 values around one ignition-method byte. The same Serialize sequence
 * writes or reads depending on the wrapper, and Updated fires after a read.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2
{
    public class IgnitionPacket : NotifyPropertyChanged, IPacket<byte>
    {
        private const byte Id = 0x43;
        private readonly double[] _gases = new double[6];
        private readonly double[] _fidsFlameIncrement = new double[2];
        private readonly double[] _fpdsFlameIncrement = new double[2];
        private double _hydrogenIncrement;
        private double _npdFlameIncrement;
        private IgnitionMethod _ignitionMethod;

        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            // Hydrogen and the six gas entries are scaled by 10, so a raw 125 reads as 12.5.
            wrapper.AsUInt16(() => HydrogenIncrement * 10, d => HydrogenIncrement = d / 10);

            for (int i = 0; i < _gases.Length; i++)
            {
                int i1 = i;
                // Array elements are set directly, so no property-change notification fires for
                // them; listeners rely on Updated after the read.
                wrapper.AsUInt16(() => _gases[i1] * 10, d => _gases[i1] = d / 10);
            }

            // Flame increments use a factor of 1000: a raw 1500 reads as 1.5.
            wrapper.AsUInt16(() => FidsFlameIncrement[0] * 1000, d => FidsFlameIncrement[0] = d / 1000);
            wrapper.AsUInt16(() => FidsFlameIncrement[1] * 1000, d => FidsFlameIncrement[1] = d / 1000);
            wrapper.AsUInt16(() => NpdFlameIncrement * 1000, d => NpdFlameIncrement = d / 1000);
            wrapper.AsUInt16(() => FpdsFlameIncrement[0] * 1000, d => FpdsFlameIncrement[0] = d / 1000);

            // The method byte sits between the two FpdsFlameIncrement entries, so moving either
            // line would shift every later field.
            wrapper.AsByte(() => IgnitionMethod, method => IgnitionMethod = method);
            wrapper.AsUInt16(() => FpdsFlameIncrement[1] * 1000, d => FpdsFlameIncrement[1] = d / 1000);

            if (wrapper is ReaderWrapper)
                PacketHelper.RaiseUpdated(Updated, this);
        }

        public event EventHandler? Updated;

        /// <summary>
        /// Taken from Length() of a new instance, once, when the class is first initialized.
        /// </summary>
        private static readonly byte MaxLength = new Lazy<byte>(() => new IgnitionPacket().Length()).Value;
        byte IPacket<byte>.Id => Id;

        public double HydrogenIncrement
        {
            get => _hydrogenIncrement;
            set => SetProperty(ref _hydrogenIncrement, value);
        }

        public double[] Gases => _gases;

        public double[] FidsFlameIncrement => _fidsFlameIncrement;

        public double NpdFlameIncrement
        {
            get => _npdFlameIncrement;
            set => SetProperty(ref _npdFlameIncrement, value);
        }

        public double[] FpdsFlameIncrement => _fpdsFlameIncrement;

        public IgnitionMethod IgnitionMethod
        {
            get => _ignitionMethod;
            set => SetProperty(ref _ignitionMethod, value);
        }

        byte IPacket<byte>.MaxLength => MaxLength;
    }
}
