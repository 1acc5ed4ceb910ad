/*
 * Reports the device's current status and maps it to a binary packet through the Wrapper in
 * sequential order. It covers run state, lamp and filter states, error code, program line, elapsed
 * time, two wavelengths, two signal blocks and the ready input. The two Signal blocks are created
 * in the constructor with ids derived from the packet id and are filled in place through
 * AsComposite. Scalar setters go through SetProperty. Unlike ConfigPacket, EventPacket and
 * SetupPacket, no property here carries a MeasuredParameter or ModeParameter attribute.
 */
using System;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.CALNOREN.Common;
using Rennodex.VirtualChromatograph.CALNOREN.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.Uvc9020
{
    internal class StatePacket : NotifyPropertyChanged, IPacket
    {
        private readonly string _id;

        /// <summary>
        /// Computed once from a default instance, which includes both Signal blocks.
        /// </summary>
        private static readonly Lazy<long> MaxLength = new Lazy<long>(() => new StatePacket().Length());

        uint IPacket.Code => 590340;

        long IPacket.MaxLength => MaxLength.Value;

        string IComposite.Id => _id;

        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            // No Seek is used, so each field follows the previous one and this order is the
            // layout: four one-byte values first, then the error code, step, time and wavelengths.
            wrapper.AsByte(() => State, v => State = v);
            wrapper.AsByte(() => DIILamp, v => DIILamp = v);
            wrapper.AsByte(() => WLamp, v => WLamp = v);
            wrapper.AsByte(() => CutFilter, v => CutFilter = v);
            // The ErrorCode enum is carried as a signed 32-bit value, while EventStep goes as
            // unsigned.
            wrapper.AsInt32(() => ErrorCode, v => ErrorCode = v);
            wrapper.AsUInt32(() => EventStep, v => EventStep = v);
            wrapper.AsSingle(() => ElapseTime, v => ElapseTime = v);
            wrapper.AsUInt16(() => WavelengthA, v => WavelengthA = v);
            wrapper.AsUInt16(() => WavelengthB, v => WavelengthB = v);
            // Both signal blocks sit between the wavelengths and the final ready byte, so any
            // change in the size of Signal shifts where ReadyExtIn lands.
            wrapper.AsComposite(SignalA);
            wrapper.AsComposite(SignalB);
            wrapper.AsByte(() => ReadyExtIn, v => ReadyExtIn = v);
        }


        private CurrentState _state;
        private bool _diiLamp;
        private bool _wLamp;
        private CutFilter _cutFilter;
        private ErrorCode _errorCode;
        private uint _eventStep;
        private float _elapseTime;
        private ushort _wavelengthA;
        private ushort _wavelengthB;
        /// <summary>
        /// Readonly, so the Signal objects filled by Serialize remain the same instances the
        /// getters return.
        /// </summary>
        private readonly Signal _signalA;
        private readonly Signal _signalB;
        private bool _readyExtIn;

        ///<summary>Текущее состояние прибора</summary>
        public CurrentState State
        {
            get { return _state; }
            set { SetProperty(ref _state, value); }
        }

        ///<summary>Текущее состояние лампы DII</summary>
        public bool DIILamp
        {
            get { return _diiLamp; }
            set { SetProperty(ref _diiLamp, value); }
        }

        ///<summary>Текущее состояние лампы W</summary>
        public bool WLamp
        {
            get { return _wLamp; }
            set { SetProperty(ref _wLamp, value); }
        }

        ///<summary>Цвет текущего фильтра</summary>
        public CutFilter CutFilter
        {
            get { return _cutFilter; }
            set { SetProperty(ref _cutFilter, value); }
        }

        ///<summary>Код ошибки</summary>
        public ErrorCode ErrorCode
        {
            get { return _errorCode; }
            set { SetProperty(ref _errorCode, value); }
        }

        ///<summary>Текущий номер строки события программы</summary>
        public uint EventStep
        {
            get { return _eventStep; }
            set { SetProperty(ref _eventStep, value); }
        }

        ///<summary>Прошедшее время с начала записи ХП</summary>
        public float ElapseTime
        {
            get { return _elapseTime; }
            set { SetProperty(ref _elapseTime, value); }
        }

        ///<summary>Длина волны сигнала А на выходе из МХС</summary>
        public ushort WavelengthA
        {
            get { return _wavelengthA; }
            set { SetProperty(ref _wavelengthA, value); }
        }

        ///<summary>Длина волны сигнала B на выходе из МХС</summary>
        public ushort WavelengthB
        {
            get { return _wavelengthB; }
            set { SetProperty(ref _wavelengthB, value); }
        }

        ///<summary>Пакет данных сигнала А</summary>
        public Signal SignalA
        {
            get { return _signalA; }
        }

        ///<summary>Пакет данных сигнала B</summary>
        public Signal SignalB
        {
            get { return _signalB; }
        }

        ///<summary>Внешний вход готовности к запуску программы</summary>
        public bool ReadyExtIn
        {
            get { return _readyExtIn; }
            set { SetProperty(ref _readyExtIn, value); }
        }

        /// <summary>
        /// The default id gives the signal ids "StatePacket.SignalA" and "StatePacket.SignalB".
        /// </summary>
        public StatePacket(string id = "StatePacket")
        {
            _id = id;
            _signalA = new Signal(id + ".SignalA");
            _signalB = new Signal(id + ".SignalB");
        }
    }
}
