/*
 * Holds the gas and current values the instrument uses when igniting at power-on, and moves them
 * through a Wrapper as eleven 16-bit fields in a fixed order. One Serialize call serves both
 * reading and writing. The make-up gases are scaled to tenths on the way out and divided back on
 * the way in, and the other values pass unscaled. Properties report changes through the
 * NotifyPropertyChanged base, and Updated is raised once a read has filled them.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2
{
    /// <summary>
    /// Сигнал 51 – просмотр и изменение всех параметров для воспламенения при
    /// включении
    /// </summary>
    public class IgnitionDefaultPacket : NotifyPropertyChanged, IPacket<byte>
    {
        /// <summary>
        /// Packet identifier returned through IPacket&lt;byte&gt;.Id.
        /// </summary>
        private const byte Id = 0x50;

        /// <summary>
        /// Backing fields hold values in display units; conversion to packet units happens only
        /// inside Serialize.
        /// </summary>
        private double _hydrogenIncrement;
        private double _makeUpGas1;
        private double _makeUpGas2;
        private double _makeUpGas3;
        private double _makeUpGas4;
        private double _hydrogen;
        private double _air;
        private double _fid1FlameIncrement;
        private double _fid2FlameIncrement;
        private double _npdFlameIncrement;
        private double _fpd1FlameIncrement;


        /// <summary>
        /// The call order defines the layout, 22 bytes in all: hydrogen increment, four make-up
        /// gases, hydrogen, air, then the four flame-current increments. Adding, removing or
        /// reordering a call shifts every later field in both directions. A make-up gas 1 of 4.5 is
        /// sent as 45 and divided by 10 when read; hydrogen, air and the increments get no factor.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            /// <summary>
            /// Байты 15 и 16 - Водороп на включение вместо 3.16
            /// </summary>
            wrapper.AsUInt16(() => HydrogenIncrement, d => HydrogenIncrement = d);

            /// <summary>
            /// 17 и 18 Подпитка 1 вместо 3.17
            /// </summary>
            wrapper.AsUInt16(() => MakeUpGas1 * 10, d => MakeUpGas1 = d / 10);
            /// <summary>
            /// Подпитка 2 вместо 3.18
            /// </summary>
            wrapper.AsUInt16(() => MakeUpGas2 * 10, d => MakeUpGas2 = d / 10);
            /// <summary>
            /// Подпитка 3 вместо 3.9
            /// </summary>
            wrapper.AsUInt16(() => MakeUpGas3 * 10, d => MakeUpGas3 = d / 10);
            /// <summary>
            /// Подпитка 4 вместо 3.21
            /// </summary>
            wrapper.AsUInt16(() => MakeUpGas4 * 10, d => MakeUpGas4 = d / 10);
            /// <summary>
            /// Водород вторичный на включение 
            /// </summary>
            wrapper.AsUInt16(() => Hydrogen, d => Hydrogen = d);

            /// <summary>
            /// Воздух
            /// </summary>
            wrapper.AsUInt16(() => Air, d => Air = d);

            /// <summary>
            /// Увеличение тока ПИД1 на включение
            /// </summary>
            wrapper.AsUInt16(() => Fid1FlameIncrement, d => Fid1FlameIncrement = d);

            /// <summary>
            /// Увеличение тока ПИД2 на включение
            /// </summary>
            wrapper.AsUInt16(() => Fid2FlameIncrement, d => Fid2FlameIncrement = d);

            /// <summary>
            /// Увеличение тока НПД1 на включение
            /// </summary>
            wrapper.AsUInt16(() => NpdFlameIncrement, d => NpdFlameIncrement = d);

            /// <summary>
            /// Увеличение Тока ПИД3 ТП800V на включение
            /// </summary>
            wrapper.AsUInt16(() => Fpd1FlameIncrement, d => Fpd1FlameIncrement = d);


            // Only reads raise Updated; writing leaves listeners untouched.
            if (wrapper is ReaderWrapper)
            {
                PacketHelper.RaiseUpdated(Updated, this);
            }
        }

        /// <summary>
        /// Событие изменения пакета после чтения из FLASH
        /// </summary>
        public event EventHandler Updated;


        /// <summary>
        /// First field of the packet, passed to AsUInt16 without scaling.
        /// </summary>
        public double HydrogenIncrement
        {
            get => _hydrogenIncrement;
            set => SetProperty(ref _hydrogenIncrement, value);
        }

        /// <summary>
        /// Make-up gas values are packed in tenths, so 12.3 goes out as 123.
        /// </summary>
        public double MakeUpGas1
        {
            get => _makeUpGas1;
            set => SetProperty(ref _makeUpGas1, value);
        }

        public double MakeUpGas2
        {
            get => _makeUpGas2;
            set => SetProperty(ref _makeUpGas2, value);
        }

        public double MakeUpGas3
        {
            get => _makeUpGas3;
            set => SetProperty(ref _makeUpGas3, value);
        }

        public double MakeUpGas4
        {
            get => _makeUpGas4;
            set => SetProperty(ref _makeUpGas4, value);
        }

        /// <summary>
        /// Unlike the make-up gases, Hydrogen and Air carry no scale factor in Serialize.
        /// </summary>
        public double Hydrogen
        {
            get => _hydrogen;
            set => SetProperty(ref _hydrogen, value);
        }
        /// <summary>
        /// Воздух
        /// </summary>
        public double Air
        {
            get => _air;
            set => SetProperty(ref _air, value);
        }
        /// <summary>
        /// The four flame-current increments close the packet in this property order, each one
        /// unscaled.
        /// </summary>
        public double Fid1FlameIncrement
        {
            get => _fid1FlameIncrement;
            set => SetProperty(ref _fid1FlameIncrement, value);
        }
        public double Fid2FlameIncrement
        {
            get => _fid2FlameIncrement;
            set => SetProperty(ref _fid2FlameIncrement, value);
        }
        public double NpdFlameIncrement
        {
            get => _npdFlameIncrement;
            set => SetProperty(ref _npdFlameIncrement, value);
        }
        public double Fpd1FlameIncrement
        {
            get => _fpd1FlameIncrement;
            set => SetProperty(ref _fpd1FlameIncrement, value);
        }

        byte IPacket<byte>.Id => Id;
        /// <summary>
        /// Measured once from a default instance when the type is initialised, so every instance
        /// reports the same maximum length.
        /// </summary>
        static readonly byte MaxLength = new Lazy<byte>(() => new IgnitionDefaultPacket().Length()).Value;
        byte IPacket<byte>.MaxLength => MaxLength;
    }
}
