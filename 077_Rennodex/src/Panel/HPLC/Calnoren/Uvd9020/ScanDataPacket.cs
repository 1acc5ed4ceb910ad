/*
 * Scan packet holding one spectral point: a 16-bit wavelength, then absorbance, reference signal
 * and sample signal as floats. Serialize uses one Wrapper for both directions, reading or writing
 * the same fields in the same order, and raises Updated only after a read. As in the other
 * packets, MaxLength is computed lazily, once per type, from a default instance.
 */
using System;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;
using Rennodex.VirtualChromatograph.CALNOREN.Uvc9020;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.HPLC.Calnoren.Uvd9020
{
    /// <summary>
    ///     Пакет для задания данных при сканировании:
    /// </summary>
    public class ScanDataPacket : NotifyPropertyChanged, IPacket
    {
        private readonly string _id;

        /// <summary>
        ///     длина волны
        /// </summary>
        private ushort _wavelength;

        /// <summary>
        ///     поглощение
        /// </summary>
        private float _absorbance;

        /// <summary>
        ///     опорный сигнал
        /// </summary>
        private float _referenceE;

        /// <summary>
        ///     измерительный сигнал
        /// </summary>
        private float _sampleE;

        string IComposite.Id => _id;

        uint IPacket.Code => 590344;

        long IPacket.MaxLength => MaxLength.Value;

        /// <summary>
        ///     создание нового экземпляра ScanDataPacket
        /// </summary>
        public ScanDataPacket(string id = nameof(ScanDataPacket))
        {
            _id = id;
        }

        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            wrapper.AsUInt16(() => Wavelength, v => Wavelength = v);
            // Two padding bytes follow the wavelength. If each call advances by its field size,
            // the wavelength takes bytes 0–1, padding 2–3, Absorbance 4–7, ReferenceE 8–11 and
            // SampleE 12–15. Removing the Skip would shift all three floats.
            wrapper.Skip(2);
            wrapper.AsSingle(() => Absorbance, v => Absorbance = v);
            wrapper.AsSingle(() => ReferenceE, v => ReferenceE = v);
            wrapper.AsSingle(() => SampleE, v => SampleE = v);
            // Updated fires only after a read has filled all four fields.
            if(wrapper is ReaderWrapper)
                RaiseUpdated();
        }

        /// <summary>
        ///     длина волны
        /// </summary>
        public ushort Wavelength
        {
            get => _wavelength;
            set => SetProperty(ref _wavelength, value);
        }

        /// <summary>
        ///     поглощение
        /// </summary>
        public float Absorbance
        {
            get => _absorbance;
            set => SetProperty(ref _absorbance, value);
        }

        /// <summary>
        ///     опорный сигнал
        /// </summary>
        public float ReferenceE
        {
            get => _referenceE;
            set => SetProperty(ref _referenceE, value);
        }

        /// <summary>
        ///     измерительный сигнал
        /// </summary>
        public float SampleE
        {
            get => _sampleE;
            set => SetProperty(ref _sampleE, value);
        }

        /// <summary>
        /// The first access measures a throwaway default instance; the result is cached for the
        /// whole type.
        /// </summary>
        private static readonly Lazy<long> MaxLength =
            new Lazy<long>(() => new ScanDataPacket(nameof(ScanDataPacket)).Length());

        public event Action<IPacket> Updated;

        private void RaiseUpdated() => Updated?.Invoke(this);
    }
}
