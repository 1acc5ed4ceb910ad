/*
 * Holds one cell's state reply, which Serialize moves in this order: NumCell, State, AnalysisTime,
 * Signal and Temperature. Temperature is scaled to an integer on the wire and scaled back when
 * read. After a read through a ReaderWrapper, Updated is raised with every field set. SubId
 * exposes NumCell for ISubIdPacket consumers. The State, Signal and Temperature setters raise
 * PropertyChanged on every assignment, while the other properties go through SetProperty.
 */
using Rennodex.VirtualChromatograph.Rennodex.ConductometricDetector;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using System;

namespace Rennodex.VirtualChromatograph.Rennodex.TwinConductometricDetector
{
    /// <summary>
    /// Ответ состояния ДТП
    /// </summary>
    class StatePacket : NotifyPropertyChanged, IUpdatablePacket, ISubIdPacket
    {
        #region Private fields

        /// <summary>
        /// Id defaults to 4 and is not part of the serialized body.
        /// </summary>
        private byte _id = 4;
        private InstrumentState _state;
        private ErrorCode _errorCode;
        private int _analysisTime;
        private short _signal;
        private float _temperature;
        private byte _numCell;

        #endregion

        #region IPacket implementation

        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => NumCell, b => NumCell = b);
            // State is passed through AsByte directly, without an explicit cast.
            wrapper.AsByte(() => State, state => State = state);
            // AnalysisTime is an int but travels as an unsigned 16-bit value, so only 0 to 65535
            // is covered by this encoding.
            wrapper.AsUInt16(() => AnalysisTime, anlTime => AnalysisTime = anlTime);
            // Signal is signed, so it can carry values from -32768 to 32767.
            wrapper.AsInt16(() => Signal, signal => Signal = signal);
            // Temperature is multiplied by 100 on the way out and divided by 100f on the way back,
            // which keeps two decimals: 23.45 becomes 2345 and is read back as 23.45. An unsigned
            // 16-bit value limits the encodable range to 0.00 through 655.35.
            wrapper.AsUInt16(() => Temperature * 100f, temperature => Temperature = temperature / 100f);
            //если это чтение считанного пакета, то сигнализируем об обновлении
            if (wrapper is ReaderWrapper)
            {
                RaiseUpdated();
            }
        }

        #endregion

        #region Public properties

        [IgnoreParameter]
        public byte Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public InstrumentState State
        {
            get { return _state; }
            set
            {
                // The value is assigned and the change is raised on every set, even when the value
                // is unchanged.
                _state = value;
                RaisePropertyChanged(() => State);
            }
        }

        public int AnalysisTime
        {
            get { return _analysisTime; }
            set { SetProperty(ref _analysisTime, value); }
        }

        public short Signal
        {
            get { return _signal; }
            set
            {
                _signal = value;
                RaisePropertyChanged(() => Signal);
            }
        }

        public float Temperature
        {
            get { return _temperature; }
            set
            {
                _temperature = value;
                RaisePropertyChanged(() => Temperature);
            }
        }
        [IgnoreParameter]
        public byte NumCell
        {
            get { return _numCell; }
            set { SetProperty(ref _numCell, value); }
        }
        #endregion

        #region IUpdatablePacket implementation

        public event Action<IUpdatablePacket> Updated;

        protected virtual void RaiseUpdated()
        {
            var handler = Updated;
            if (handler != null)
            {
                handler(this);
            }
        }

        #endregion

        /// <summary>
        /// SubId mirrors NumCell and updates whenever a read sets it.
        /// </summary>
        public byte SubId { get { return NumCell; } }
    }
}
