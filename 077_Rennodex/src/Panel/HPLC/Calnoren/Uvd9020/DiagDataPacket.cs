/*
 * Diagnostic packet with three fields: a diagnosis number, a float value and a pass flag.
 * Serialize walks them in that order through one Wrapper for both reading and writing, and raises
 * Updated only after a read. Each setter goes through SetProperty. MaxLength is computed once per
 * type, on first use, by measuring a fresh instance with the default id.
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
    ///     Пакет для задания диагностических данных (команда DIAG только для наладки):
    /// </summary>
    public class DiagDataPacket : NotifyPropertyChanged, IPacket
    {
        private readonly string _id;

        /// <summary>
        ///     номер диагностики
        /// </summary>
        private uint _diagnosis;

        /// <summary>
        ///     значение
        /// </summary>
        private float _value;

        /// <summary>
        ///     результат проверки
        /// </summary>
        private bool _pass;

        string IComposite.Id => _id;

        uint IPacket.Code => 590342;

        long IPacket.MaxLength => MaxLength.Value;

        /// <summary>
        ///     создание нового экземпляра DiagDataPacket
        /// </summary>
        public DiagDataPacket(string id = nameof(DiagDataPacket))
        {
            _id = id;
        }

        /// <summary>
        /// The call order is the wire order: a 32-bit unsigned diagnosis, then a single-precision
        /// value, then the flag. Changing the order changes the layout.
        /// </summary>
        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            wrapper.AsUInt32(() => Diagnosis, v => Diagnosis = v);
            wrapper.AsSingle(() => Value, v => Value = v);
            // The boolean flag travels in a byte-sized field.
            wrapper.AsByte(() => Pass, v => Pass = v);
            // Only a read raises Updated, and only after all three fields are set.
            if(wrapper is ReaderWrapper)
                RaiseUpdated();
        }

        /// <summary>
        ///     номер диагностики
        /// </summary>
        public uint Diagnosis
        {
            get => _diagnosis;
            set => SetProperty(ref _diagnosis, value);
        }

        /// <summary>
        ///     значение
        /// </summary>
        public float Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }

        /// <summary>
        ///     результат проверки
        /// </summary>
        public bool Pass
        {
            get => _pass;
            set => SetProperty(ref _pass, value);
        }

        /// <summary>
        /// The first access builds a throwaway default instance and takes its Length; later
        /// accesses reuse that cached value.
        /// </summary>
        private static readonly Lazy<long> MaxLength =
            new Lazy<long>(() => new DiagDataPacket(nameof(DiagDataPacket)).Length());

        public event Action<IPacket> Updated;

        private void RaiseUpdated() => Updated?.Invoke(this);
    }
}
