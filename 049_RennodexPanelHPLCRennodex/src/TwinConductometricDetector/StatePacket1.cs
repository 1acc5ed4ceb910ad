/*
 * Receives the live status of detector cell 1: instrument state, analysis time, raw signal and
 * temperature. It raises Updated after each read. Instrument uses State to derive the overall
 * stage, Signal to compute SignalI, and Temperature as the measured value. StatePacket2 reuses the
 * same layout for cell 2. The Id comes from RxPacketId, while the mode and config packets use
 * TxPacketId.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Rennodex.ConductometricDetector;
using Rennodex.Panel.HPLC.Rennodex.Helpers;

namespace Rennodex.Panel.HPLC.Rennodex.TwinConductometricDetector
{
    public class StatePacket1 : NotifyPropertyChanged, IUpdatablePacket, ISubIdPacket
    {
        private InstrumentState _state;
        private ErrorCode _errorCode;
        private int _analysisTime;
        private short _signal;
        private float _temperature;
        private byte _numCell;

        private byte _id = (int)RxPacketId.StateCell1;

        public StatePacket1()
        {
            NumCell = 1;
        }

        /// <summary>
        /// Wire order is the NumCell byte, the State byte, AnalysisTime as UInt16, Signal as Int16,
        /// and Temperature as UInt16 in hundredths. A raw 3550 reads as 35.5, and 35.5 is sent as
        /// 3550.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => NumCell, b => NumCell = b);
            wrapper.AsByte<InstrumentState>(() => State, state => State = state);
            wrapper.AsUInt16(() => AnalysisTime, anlTime => AnalysisTime = anlTime);
            wrapper.AsInt16(() => Signal, signal => Signal = signal);
            wrapper.AsUInt16(() => (float)Temperature * 100, temperature => Temperature = temperature / 100);
            if (wrapper is ReaderWrapper)
                RaiseUpdated();
        }

        [IgnoreParameter]
        public byte Id { get => _id; set => _id = value; }

        /// <summary>
        /// State, Signal and Temperature raise PropertyChanged on every assignment instead of going
        /// through SetProperty.
        /// </summary>
        [MeasuredParameter]
        public InstrumentState State
        {
            get => _state;
            set
            {
                _state = value;
                RaisePropertyChanged(nameof(State));
            }
        }

        /// <summary>
        /// Serialize does not read ErrorCode, so it changes only when set directly.
        /// </summary>
        [MeasuredParameter]
        public ErrorCode ErrorCode { get => _errorCode; set => SetProperty(ref _errorCode, value); }

        [MeasuredParameter]
        public int AnalysisTime { get => _analysisTime; set => SetProperty(ref _analysisTime, value); }

        [MeasuredParameter]
        public short Signal
        {
            get => _signal;
            set
            {
                _signal = value;
                RaisePropertyChanged(nameof(Signal));
            }
        }

        [MeasuredParameter]
        public float Temperature
        {
            get => _temperature;
            set
            {
                _temperature = value;
                RaisePropertyChanged(nameof(Temperature));
            }
        }

        [IgnoreParameter]
        public byte NumCell { get => _numCell; set => SetProperty(ref _numCell, value); }

        public event Action<IUpdatablePacket> Updated;
        protected virtual void RaiseUpdated()
        {
            Updated?.Invoke(this);
        }

        public byte SubId => NumCell;
    }
}
