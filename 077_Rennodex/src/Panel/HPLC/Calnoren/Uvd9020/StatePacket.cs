using System;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;
using Rennodex.VirtualChromatograph.CALNOREN.Uvc9020;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.HPLC.Calnoren.Uvd9020
{
    /// <summary>
    ///     Пакет состояния прибора
    /// </summary>
    public class StatePacket : NotifyPropertyChanged, IPacket
    {
        private readonly string _id;

        /// <summary>
        ///     состояние детектора
        /// </summary>
        private CurrentState _state;

        /// <summary>
        ///     лампа с диодной программируемой решеткой
        /// </summary>
        private bool _diiLamp;

        /// <summary>
        ///     вольфрамовая лампа
        /// </summary>
        private bool _wLamp;

        /// <summary>
        ///     отсечный фильтр вольфрамовой лампы
        /// </summary>
        private CutFilter _cutFilter;

        /// <summary>
        ///     код ошибки
        /// </summary>
        private ErrorCode _errorCode;

        /// <summary>
        ///     номер шага программы анализа
        /// </summary>
        private uint _eventStep;

        /// <summary>
        ///     время от начала выполнения шага, с
        /// </summary>
        private float _elapseTime;

        /// <summary>
        ///     длина волны канала A
        /// </summary>
        private ushort _wavelengthA;

        /// <summary>
        ///     длина волны канала B
        /// </summary>
        private ushort _wavelengthB;

        /// <summary>
        ///     коэффициент светопропускания в относительных единицах
        /// </summary>
        private readonly Signal _signalA;

        /// <summary>
        ///     доп. сигнал
        /// </summary>
        private readonly Signal _signalB;

        /// <summary>
        ///     готовность программы анализа к назначению следующего шага
        /// </summary>
        private bool _readyExtIn;

        string IComposite.Id => _id;

        /// <summary>
        /// This code selects StatePacket among the detector's packets. The five packets here use
        /// consecutive codes, 590340 to 590344.
        /// </summary>
        uint IPacket.Code => 590340;

        long IPacket.MaxLength => MaxLength.Value;

        /// <summary>
        ///     создание нового экземпляра StatePacket
        /// </summary>
        public StatePacket(string id = nameof(StatePacket))
        {
            _id = id;
            // Child ids are derived from the packet id, for example "StatePacket.SignalA". That
            // keeps them unique when several StatePacket instances exist.
            _signalA = new Signal(id + ".SignalA");
            _signalB = new Signal(id + ".SignalB");
        }

        /// <summary>
        /// Field order here is the wire order for both reading and writing, so moving a line moves
        /// that field in the frame. Booleans and enums travel as single bytes, and ErrorCode as a
        /// signed 32-bit value.
        /// </summary>
        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => State, v => State = v);
            wrapper.AsByte(() => DIILamp, v => DIILamp = v);
            wrapper.AsByte(() => WLamp, v => WLamp = v);
            wrapper.AsByte(() => CutFilter, v => CutFilter = v);
            wrapper.AsInt32(() => ErrorCode, v => ErrorCode = v);
            wrapper.AsUInt32(() => EventStep, v => EventStep = v);
            wrapper.AsSingle(() => ElapseTime, v => ElapseTime = v);
            wrapper.AsUInt16(() => WavelengthA, v => WavelengthA = v);
            wrapper.AsUInt16(() => WavelengthB, v => WavelengthB = v);
            // Both signals are written inline as nested composites after the wavelengths. They
            // have no fixed offset, so their size shifts where ReadyExtIn lands.
            wrapper.AsComposite(SignalA);
            wrapper.AsComposite(SignalB);
            wrapper.AsByte(() => ReadyExtIn, v => ReadyExtIn = v);
            // Subscribers are told only after all fields have been filled from an incoming frame.
            // Writing a packet out never raises Updated.
            if(wrapper is ReaderWrapper)
                RaiseUpdated();
        }

        /// <summary>
        ///     состояние детектора
        /// </summary>
        [MeasuredParameter]
        public CurrentState State
        {
            get => _state;
            set => SetProperty(ref _state, value);
        }

        /// <summary>
        ///     лампа с диодной программируемой решеткой
        /// </summary>
        [MeasuredParameter]
        public bool DIILamp
        {
            get => _diiLamp;
            set => SetProperty(ref _diiLamp, value);
        }

        /// <summary>
        ///     вольфрамовая лампа
        /// </summary>
        [MeasuredParameter]
        public bool WLamp
        {
            get => _wLamp;
            set => SetProperty(ref _wLamp, value);
        }

        /// <summary>
        ///     отсечный фильтр вольфрамовой лампы
        /// </summary>
        [MeasuredParameter]
        public CutFilter CutFilter
        {
            get => _cutFilter;
            set => SetProperty(ref _cutFilter, value);
        }

        /// <summary>
        ///     код ошибки
        /// </summary>
        [MeasuredParameter]
        public ErrorCode ErrorCode
        {
            get => _errorCode;
            set => SetProperty(ref _errorCode, value);
        }

        /// <summary>
        ///     номер шага программы анализа
        /// </summary>
        [MeasuredParameter]
        public uint EventStep
        {
            get => _eventStep;
            set => SetProperty(ref _eventStep, value);
        }

        /// <summary>
        ///     время от начала выполнения шага, с
        /// </summary>
        [MeasuredParameter]
        public float ElapseTime
        {
            get => _elapseTime;
            set => SetProperty(ref _elapseTime, value);
        }

        /// <summary>
        ///     длина волны канала A
        /// </summary>
        [MeasuredParameter]
        public ushort WavelengthA
        {
            get => _wavelengthA;
            set => SetProperty(ref _wavelengthA, value);
        }

        /// <summary>
        ///     длина волны канала B
        /// </summary>
        [MeasuredParameter]
        public ushort WavelengthB
        {
            get => _wavelengthB;
            set => SetProperty(ref _wavelengthB, value);
        }

        /// <summary>
        ///     коэффициент светопропускания в относительных единицах
        /// </summary>
        public Signal SignalA => _signalA;

        /// <summary>
        ///     доп. сигнал
        /// </summary>
        public Signal SignalB => _signalB;

        /// <summary>
        ///     готовность программы анализа к назначению следующего шага
        /// </summary>
        [MeasuredParameter]
        public bool ReadyExtIn
        {
            get => _readyExtIn;
            set => SetProperty(ref _readyExtIn, value);
        }

        /// <summary>
        /// The size is measured once by serializing a throwaway instance. This only holds while
        /// every field has a fixed width, and the resulting value is shared by all instances.
        /// </summary>
        private static readonly Lazy<long> MaxLength = new Lazy<long>(() => new StatePacket(nameof(StatePacket)).Length());

        /// <summary>
        /// Updated fires once per received packet, not per property. Property changes go through
        /// SetProperty instead.
        /// </summary>
        public event Action<IPacket> Updated;

        private void RaiseUpdated() => Updated?.Invoke(this);
    }
}
