using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2
{
    /// <summary>
    /// Сигнал 77 - просмотр и изменение параметров детекторов
    /// (пакет данных 77 состоит из 7 блоков по 52 байта, с присоединенным байтом чек-
    /// суммы.)
    /// </summary>
    public class DetectorsPacket : NotifyPropertyChanged, IPacket<byte>
    {
        /// <summary>
        /// Settings of one of the three detectors kept in _tcds. The bools are carried in Sign, not
        /// in their own bytes.
        /// </summary>
        public struct Tcd
        {
            /// <summary>
            /// Тип детектора ТИДа
            /// </summary>
            public DetectorGasType GasType { get; set; }
            /// <summary>
            /// Смещение нуля ТИДа
            /// </summary>
            public double Offset { get; set; }
            /// <summary>
            /// Прямая/спираль
            /// </summary>
            public bool Spiral { get; set; }
            /// <summary>
            /// Прямой/инверсный
            /// </summary>
            public bool Inversion { get; set; }
        }
        /// <summary>
        /// Exactly three entries. Serialize indexes 0 to 2 directly, so a shorter array throws.
        /// </summary>
        private readonly Tcd[] _tcds = new Tcd[3];
        public Tcd[] Tcds => _tcds;

        /// <summary>
        /// One of two entries in _ecds. Current is sent raw, with no scaling.
        /// </summary>
        public struct Ecd
        {
            /// <summary>
            /// Ток ЭЗД в делениях шкалы Р
            /// </summary>
            public double Current { get; set; }
        }
        /// <summary>
        /// Параметры ЭЗД
        /// (значения токов ЭЗД изменяются, но параметры непонятны)
        /// </summary>
        private readonly Ecd[] _ecds = new Ecd[2];
        /// <summary>
        /// Returns the live array, so callers change packet state in place without raising
        /// PropertyChanged.
        /// </summary>
        public Ecd[] Ecds => _ecds;

        /// <summary>
        /// Параметры ПИД и ТП800В
        /// </summary>
        private bool _pidLamp;
        /// <summary>
        /// Параметры ПИД и ТП800В
        /// </summary>
        private bool _fpd800V;


        /// <summary>
        /// Same shape as Tcd. Spiral and Inversion also travel only in Sign.
        /// </summary>
        public struct Ccd
        {
            /// <summary>
            /// Тип детектора ДИП
            /// </summary>
            public DetectorGasType GasType { get; set; }
            /// <summary>
            /// Смещение нуля ДИП
            /// </summary>
            public double Offset { get; set; }
            /// <summary>
            /// Прямая/спираль
            /// </summary>
            public bool Spiral { get; set; }
            /// <summary>
            /// Прямой/инверсный
            /// </summary>
            public bool Inversion { get; set; }
        }
        /// <summary>
        /// Параметры ДИП 
        /// (значения ДИП вроде должны быть целыми, менять при включенном панеле можно)
        /// </summary>
        private readonly Ccd[] _ccds = new Ccd[3];
        /// <summary>
        /// Returns the live array. Serialize reads and writes indexes 0 to 2.
        /// </summary>
        public Ccd[] Ccds => _ccds;

        /// <summary>
        /// Параметры ПИД
        /// </summary>
        private double _fey1Background;
        /// <summary>
        /// Параметры ПИД
        /// </summary>
        private double _fey2Background;

        /// <summary>
        /// One gain byte: Polarity in the high nibble, Gain in the low nibble.
        /// </summary>
        public struct Adc
        {
            public Polarity Polarity { get; set; }
            public Gain Gain { get; set; }
        }
        /// <summary>
        /// Параметры детекторов (усиления)
        /// </summary>
        private readonly Adc[] _adcs = new Adc[15];
        public Adc[] Adcs => _adcs;

        /// <summary>
        /// Reads or writes the fields in wire order. Moving any call shifts every following byte.
        /// Updated fires only after a read.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            /// <summary>
            /// Байт 0 1
            /// </summary>
            wrapper.AsUInt16(() => Sign, sign => Sign = sign);

            /// <summary>
            /// Байт 2
            /// (параметры ТИДов)
            /// </summary>

            wrapper.AsByte(() => _tcds[0].GasType, type => _tcds[0].GasType = type);
            /// <summary>
            /// Байт 3
            /// </summary>

            wrapper.AsByte(() => _tcds[1].GasType, type => _tcds[1].GasType = type);

            /// <summary>
            /// Байт 4-7
            /// </summary>
            wrapper.AsUInt16(() => _tcds[0].Offset, d => _tcds[0].Offset = d);

            wrapper.AsUInt16(() => _tcds[1].Offset, d => _tcds[1].Offset = d);

            /// <summary>
            /// Байт 8 9
            /// </summary>
            wrapper.AsUInt16(() => _ecds[0].Current, d => _ecds[0].Current = d);

            /// <summary>
            /// Байт 10 11
            /// Значения могут меняться, но вроде бы они не влияют на параметры
            /// </summary>
            wrapper.AsUInt16(() => _ecds[1].Current, d => _ecds[1].Current = d);

            /// <summary>
            /// Байт 12 - 15
            /// </summary>
            for (int i = 0; i < 4; ++i)
            {
                // The copy is needed because all iterations of a for loop share i. Without it,
                // every lambda would use the final value.
                int ch = i;
                // Example: Polarity 1 and Gain 3 pack to 0x13. Either value above 15 would spill
                // into the other nibble.
                wrapper.AsByte(() => ((byte)_adcs[ch].Polarity << 4 | (byte)_adcs[ch].Gain),
                    b => {
            // On read, the low nibble becomes Gain and the high nibble becomes Polarity. This
            // mirrors the packing above.
            _adcs[ch].Gain = (Gain)(b & 0xF);
            _adcs[ch].Polarity = (Polarity)(b >> 4);
            });
            }

            /// <summary>
            /// Байт 16
            /// </summary>
            /// Параметры ДИП и ПИД
            wrapper.AsByte(() => _tcds[2].GasType, type => _tcds[2].GasType = type);

            /// <summary>
            /// Байт 17 18
            /// </summary>
            wrapper.AsUInt16(() => _tcds[2].Offset, d => _tcds[2].Offset = d);

            /// <summary>
            /// Байт 19, 20
            /// </summary>
            wrapper.AsUInt16(() => Fey1Background * 1000000, d => Fey1Background = d / 1000000);

            /// <summary>
            /// Байт 21
            /// </summary>
            wrapper.AsByte(() => _ccds[0].GasType, type => _ccds[0].GasType = type);


            /// <summary>
            /// Байт 22, 23
            /// </summary>
            wrapper.AsUInt16(() => _ccds[0].Offset, d => _ccds[0].Offset = d);

            /// <summary>
            /// Байт 24, 25
            /// </summary>
            wrapper.AsUInt16(() => Fey2Background * 1000000, d => Fey2Background = d / 1000000);

            /// <summary>
            /// Байт 26
            /// </summary>
            wrapper.AsByte(() => _ccds[1].GasType, type => _ccds[1].GasType = type);


            /// <summary>
            /// Байт 27, 28
            /// </summary>
            wrapper.AsUInt16(() => _ccds[1].Offset, d => _ccds[1].Offset = d);

            /// <summary>
            /// Байт 29
            /// </summary>
            wrapper.AsByte(() => _ccds[2].GasType, type => _ccds[2].GasType = type);


            /// <summary>
            /// Байт 30, 31
            /// </summary>
            wrapper.AsUInt16(() => _ccds[2].Offset, d => _ccds[2].Offset = d);
            /// <summary>
            /// Байты 32, 33, 34, 35, 36, 37
            /// </summary>
            for (int i = 4; i < 10; ++i)
            {
                // Per-iteration copy, for the same reason as the first ADC loop.
                int ch = i;

                wrapper.AsByte(() => ((byte)_adcs[ch].Polarity << 4 | (byte)_adcs[ch].Gain),
                    b => {
                        _adcs[ch].Gain = (Gain)(b & 0xF);
                        _adcs[ch].Polarity = (Polarity)(b >> 4);
                    });
            }

            /// <summary>
            /// Байт 38, 39, 40, 41, 42
            /// </summary>
            for (int i = 10; i < 15; ++i)
            {
                // Per-iteration copy, for the same reason as the first ADC loop.
                int ch = i;
                wrapper.AsByte(() => ((byte)_adcs[ch].Polarity << 4 | (byte)_adcs[ch].Gain),
                    b => {
                        _adcs[ch].Gain = (Gain)(b & 0xF);
                        _adcs[ch].Polarity = (Polarity)(b >> 4);
                    });
            }

            // Only reads notify listeners. Writing the packet out leaves Updated silent.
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
        /// Всякие параметры ТИДов, ДИП, ЭЗД
        /// </summary>
        public DetectorsSign Sign
        {
            // Builds the 16-bit flag word of bytes 0-1 from the Spiral and Inversion bools and the
            // two lamp flags. It starts from zero, so flags not listed are always sent clear.
            get
            {
                return ((DetectorsSign)0)
                    .SetFlag(DetectorsSign.Tcd1Spiral, _tcds[0].Spiral)
                    .SetFlag(DetectorsSign.Tcd1Inversion, _tcds[0].Inversion)
                    .SetFlag(DetectorsSign.Tcd2Spiral, _tcds[1].Spiral)
                    .SetFlag(DetectorsSign.Tcd2Inversion, _tcds[1].Inversion)
                    .SetFlag(DetectorsSign.Tcd3Spiral, _tcds[2].Spiral)
                    .SetFlag(DetectorsSign.Tcd3Inversion, _tcds[2].Inversion)

                    .SetFlag(DetectorsSign.Ccd1Spiral, _ccds[0].Spiral)
                    .SetFlag(DetectorsSign.Ccd1Inversion, _ccds[0].Inversion)
                    .SetFlag(DetectorsSign.Ccd2Spiral, _ccds[1].Spiral)
                    .SetFlag(DetectorsSign.Ccd2Inversion, _ccds[1].Inversion)
                    .SetFlag(DetectorsSign.Ccd3Spiral, _ccds[2].Spiral)
                    .SetFlag(DetectorsSign.Ccd3Inversion, _ccds[2].Inversion)

                    .SetFlag(DetectorsSign.PidLamp, PidLamp)
                    .SetFlag(DetectorsSign.Fpd800V, Fpd800V);

            }
            set
            {
                // Every listed flag is overwritten. Any bit missing from value turns its bool off.
                _tcds[0].Spiral = value.HasFlag(DetectorsSign.Tcd1Spiral);
                _tcds[0].Inversion = value.HasFlag(DetectorsSign.Tcd1Inversion);
                _tcds[1].Spiral = value.HasFlag(DetectorsSign.Tcd2Spiral);
                _tcds[1].Inversion = value.HasFlag(DetectorsSign.Tcd2Inversion);
                _tcds[2].Spiral = value.HasFlag(DetectorsSign.Tcd3Spiral);
                _tcds[2].Inversion = value.HasFlag(DetectorsSign.Tcd3Inversion);

                _ccds[0].Spiral = value.HasFlag(DetectorsSign.Ccd1Spiral);
                _ccds[0].Inversion = value.HasFlag(DetectorsSign.Ccd1Inversion);
                _ccds[1].Spiral = value.HasFlag(DetectorsSign.Ccd2Spiral);
                _ccds[1].Inversion = value.HasFlag(DetectorsSign.Ccd2Inversion);
                _ccds[2].Spiral = value.HasFlag(DetectorsSign.Ccd3Spiral);
                _ccds[2].Inversion = value.HasFlag(DetectorsSign.Ccd3Inversion);

                PidLamp = value.HasFlag(DetectorsSign.PidLamp);
                Fpd800V = value.HasFlag(DetectorsSign.Fpd800V);

                // The struct fields change without their own notification, so only the Sign change
                // is raised. PidLamp and Fpd800V notify separately through their setters.
                RaisePropertyChanged(nameof(Sign));
            }
        }

        /// <summary>
        /// Параметры ПИД и ТП800В
        /// </summary> 
        public bool PidLamp
        {
            get => _pidLamp;
            set => SetProperty(ref _pidLamp, value);
        }
        /// <summary>
        /// Параметры ПИД и ТП800В
        /// </summary>
        public bool Fpd800V
        {
            get => _fpd800V;
            set => SetProperty(ref _fpd800V, value);
        }

        /// <summary>
        /// Параметры ПИД
        /// </summary>
        public double Fey1Background 
        {
            get => _fey1Background;
            set => SetProperty(ref _fey1Background, value);
        }

        /// <summary>
        /// Параметры ПИД
        /// </summary>
        public double Fey2Background
        {
            get => _fey2Background;
            set => SetProperty(ref _fey2Background, value);
        }

        /// <summary>
        /// Packet identifier reported through IPacket. It is distinct from the signal number in the
        /// summary.
        /// </summary>
        private const int Id = 0x4C;

        /// <summary>
        /// Byte length of a default instance, computed once when the type initialises. Adding or
        /// removing a wrapper call changes it.
        /// </summary>
        static readonly byte MaxLength = new Lazy<byte>(() => new DetectorsPacket().Length()).Value;
        byte IPacket<byte>.Id => Id;
            byte IPacket<byte>.MaxLength => MaxLength;
    }
}
