/*
 * Binary packet carrying one quantized sample: a run time followed by two fixed sets of ten
 * signals each. Serialize drives both directions through the same Wrapper. With a ReaderWrapper it
 * fills RunTime and the signals, then raises Updated; with any other wrapper it walks the same
 * fields in the same order. The maximum length is computed once, on first use, from a fresh
 * instance and shared by every instance of the type.
 */
using System;
using System.Collections.Generic;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;
using Rennodex.VirtualChromatograph.CALNOREN.Uvc9020;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.HPLC.Calnoren.Uvd9020
{
    /// <summary>
    ///     Пакет с данными квантования сигнала
    /// </summary>
    public class AsqDataPacket : NotifyPropertyChanged, IPacket
    {
        private readonly string _id;

        /// <summary>
        ///     абсолютное время квантуемой точки в секундах
        /// </summary>
        private float _runTime;

        /// <summary>
        ///     массив с коэффициентом светопропускания в относительных единицах
        /// </summary>
        private readonly IList<Signal> _signalsA;

        /// <summary>
        ///     доп. сигнал
        /// </summary>
        private readonly IList<Signal> _signalsB;

        string IComposite.Id => _id;

        uint IPacket.Code => 590343;

        long IPacket.MaxLength => MaxLength.Value;

        /// <summary>
        ///     создание нового экземпляра AsqDataPacket
        /// </summary>
        public AsqDataPacket(string id = nameof(AsqDataPacket))
        {
            _id = id;
            // Each signal gets an id built from the packet id and its slot letter; with the
            // default id the first is "AsqDataPacket.SignalsA[A]". The read-only wrapper keeps the
            // count at ten, because items can't be added or removed.
            _signalsA = Array.AsReadOnly(new []
            {
                new Signal(id + ".SignalsA[A]"),
                new Signal(id + ".SignalsA[B]"),
                new Signal(id + ".SignalsA[C]"),
                new Signal(id + ".SignalsA[D]"),
                new Signal(id + ".SignalsA[E]"),
                new Signal(id + ".SignalsA[F]"),
                new Signal(id + ".SignalsA[G]"),
                new Signal(id + ".SignalsA[H]"),
                new Signal(id + ".SignalsA[I]"),
                new Signal(id + ".SignalsA[J]")
            });
            // Same ten slots for the second set, with ids under SignalsB.
            _signalsB = Array.AsReadOnly(new []
            {
                new Signal(id + ".SignalsB[A]"),
                new Signal(id + ".SignalsB[B]"),
                new Signal(id + ".SignalsB[C]"),
                new Signal(id + ".SignalsB[D]"),
                new Signal(id + ".SignalsB[E]"),
                new Signal(id + ".SignalsB[F]"),
                new Signal(id + ".SignalsB[G]"),
                new Signal(id + ".SignalsB[H]"),
                new Signal(id + ".SignalsB[I]"),
                new Signal(id + ".SignalsB[J]")
            });
        }

        /// <summary>
        /// The call order here is the wire order: run time first, then all of SignalsA, then all of
        /// SignalsB. Reordering these calls changes the binary layout.
        /// </summary>
        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            wrapper.AsSingle(() => RunTime, v => RunTime = v);
            foreach(var signal in SignalsA)
                wrapper.AsComposite(signal);
            foreach(var signal in SignalsB)
                wrapper.AsComposite(signal);
            // Updated fires only after a read has filled every field, so subscribers see a
            // complete packet; serializing with any other wrapper raises nothing.
            if(wrapper is ReaderWrapper)
                RaiseUpdated();
        }

        /// <summary>
        ///     абсолютное время квантуемой точки в секундах
        /// </summary>
        public float RunTime
        {
            get => _runTime;
            set => SetProperty(ref _runTime, value);
        }

        /// <summary>
        ///     массив с коэффициентом светопропускания в относительных единицах
        /// </summary>
        [MeasuredParameter]
        public IList<Signal> SignalsA => _signalsA;

        /// <summary>
        ///     доп. сигнал
        /// </summary>
        [MeasuredParameter]
        public IList<Signal> SignalsB => _signalsB;

        /// <inheritdoc />
        [IgnoreParameter]
        public int Signals
        {
            // Always reports 2, matching the two signal sets, and ignores assignment.
            get => 2;
            set { }
        }

        /// <summary>
        /// Computed on first access by building a throwaway instance with the default id and taking
        /// its Length; the result is then reused by all packets of this type.
        /// </summary>
        private static readonly Lazy<long> MaxLength =
            new Lazy<long>(() =>
                new AsqDataPacket (nameof(AsqDataPacket)).Length());

        public event Action<IPacket> Updated;

        private void RaiseUpdated() => Updated?.Invoke(this);
    }
}
