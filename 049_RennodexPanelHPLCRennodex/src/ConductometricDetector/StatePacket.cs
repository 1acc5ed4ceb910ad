/*
 * Receives the detector status under packet id 4: state, error code, analysis time, signal and
 * temperature, read in that order by Serialize. Instrument builds it with a callback reporting
 * whether the instrument is locked, which the Signal setter checks. Instrument also maps each
 * received State to an InstrumentStage and answers IsOnAnalysis from it.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Rennodex.Helpers;

namespace Rennodex.Panel.HPLC.Rennodex.ConductometricDetector
{
    public class StatePacket : NotifyPropertyChanged, IPacket
    {
        /// <summary>
        /// Evaluated on every Signal assignment rather than captured once, so the lock status at
        /// the moment of receipt decides.
        /// </summary>
        private readonly Func<bool> _isLockedGetter;
        private byte _id = 4;
        private InstrumentState _state;
        private ErrorCode _errorCode;
        private int _analysisTime;
        private short _signal;
        private float _temperature;

        public StatePacket(Func<bool> isLockedGetter)
        {
            _isLockedGetter = isLockedGetter;
        }

        #region IPacket Members

        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => State, state => State = state);
            wrapper.AsByte(() => ErrorCode, code => ErrorCode = code);
            // Analysis time travels as an unsigned 16-bit value but is stored in an int.
            wrapper.AsUInt16(() => AnalysisTime, anlTime => AnalysisTime = anlTime);
            wrapper.AsInt16(() => Signal, signal => Signal = signal);
            // Temperature is carried as ten times the stored value and divided by ten when read,
            // so the wire holds tenths.
            wrapper.AsUInt16(() => Temperature * 10, temperature => Temperature = temperature / 10);
        }

        [IgnoreParameter]
        public byte Id
        {
            get => _id;
            set => _id = value;
        }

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

        [MeasuredParameter]
        public ErrorCode ErrorCode
        {
            get => _errorCode;
            set => SetProperty(ref _errorCode, value);
        }

        [MeasuredParameter]
        public int AnalysisTime
        {
            get => _analysisTime;
            set => SetProperty(ref _analysisTime, value);
        }

        [MeasuredParameter]
        public short Signal
        {
            get => _signal;
            set
            {
                // While locked, the incoming value is discarded: the previous Signal stays and no
                // notification is raised.
                if(_isLockedGetter())
                {
                    return;
                }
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

        #endregion
    }
}
