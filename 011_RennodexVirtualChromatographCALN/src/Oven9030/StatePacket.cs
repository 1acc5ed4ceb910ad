/*
 * Models the status packet with code 0x906404: instrument state, error code, event step, elapsed
 * time, temperature, readiness flags and two valve positions. Serialize places each field at a
 * fixed offset from 0 to 23 using Seek, so padding is skipped and the layout does not depend on
 * field widths alone. The properties raise change notifications. The Temperature setter raises a
 * notification even when the value repeats.
 */
using System;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.CALNOREN.Common;
using Rennodex.VirtualChromatograph.CALNOREN.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.Oven9030
{
    internal class StatePacket : NotifyPropertyChanged, IPacket

    {
        #region MaxLength
        /// <summary>
        /// Computed once from a default instance, on first access.
        /// </summary>
        private static readonly Lazy<long> MaxLength = new Lazy<long>(() => new StatePacket().Length());
        #endregion


        #region Code

        uint IPacket.Code => 0x906404;

        long IPacket.MaxLength => MaxLength.Value;
        #endregion

        #region Id

        private readonly string _id;

        string IComposite.Id => _id;
        #endregion

        #region IComposite Members

        /// <summary>
        /// State is a byte at 0, and Seek(4) skips the padding before the 32-bit fields at 4, 8, 12
        /// and 16.
        /// </summary>
        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            wrapper.Seek(0).AsByte(() => State, v => State = v);
            wrapper.Seek(4).AsUInt32(() => ErrorCode, v => ErrorCode = v);
            wrapper.Seek(8).AsUInt32(() => EventStep, v => EventStep = v);
            wrapper.Seek(12).AsSingle(() => ElapseTime, v => ElapseTime = v);
            wrapper.Seek(16).AsSingle(() => Temperature, v => Temperature = v);
            // Offsets 20 to 23 are four contiguous single-byte fields, and the bool here goes
            // through the byte accessor.
            wrapper.Seek(20).AsByte(() => IsExtInReady, v => IsExtInReady= v);
            wrapper.Seek(21).AsByte(() => TempReady, v => TempReady = v);
            wrapper.Seek(22).AsByte(() => ValveI, v => ValveI = v);
            wrapper.Seek(23).AsByte(() => ValveII, v => ValveII = v);
        }
        #endregion

        #region State property

        private InstrumentState _state;

        public InstrumentState State
        {
            get { return _state; }
            set { SetProperty(ref _state, value); }
        }
        #endregion

        #region ErrorCode property

        private ErrorCode _errorCode;

        public ErrorCode ErrorCode
        {
            get { return _errorCode; }
            set { SetProperty(ref _errorCode, value); }
        }
        #endregion

        #region EventStep property

        private uint _eventStep;

        public uint EventStep
        {
            get { return _eventStep; }
            set { SetProperty(ref _eventStep, value); }
        }
        #endregion

        #region ElapseTime property

        private float _elapseTime;

        public float ElapseTime
        {
            get { return _elapseTime; }
            set { SetProperty(ref _elapseTime, value); }
        }
        #endregion

        #region Temperature property

        private float _temperature;

        public float Temperature
        {
            get { return _temperature; }
            // Every assignment notifies listeners, so each incoming packet reports a temperature
            // change even when the reading is unchanged.
            set
            {
                _temperature = value;
                RaisePropertyChanged(nameof(Temperature));
            }
        }
        #endregion

        #region IsExtInReady property

        private bool _isExtInReady;

        public bool IsExtInReady
        {
            get { return _isExtInReady; }
            set { SetProperty(ref _isExtInReady, value); }
        }
        #endregion

        #region TempReady property

        /// <summary>
        /// Kept as a raw byte, unlike the bool used for the external-input flag.
        /// </summary>
        private byte _tempReady;

        public byte TempReady
        {
            get { return _tempReady; }
            set { SetProperty(ref _tempReady, value); }
        }
        #endregion

        #region ValveI property

        /// <summary>
        /// The valve positions are enums carried as single bytes.
        /// </summary>
        private ValvePosition _valveI;

        public ValvePosition ValveI
        {
            get { return _valveI; }
            set { SetProperty(ref _valveI, value); }
        }
        #endregion

        #region ValveII property

        private ValvePosition _valveIi;

        public ValvePosition ValveII
        {
            get { return _valveIi; }
            set { SetProperty(ref _valveIi, value); }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Sets only the id; the fields stay at their defaults until a wrapper's setters fill them.
        /// </summary>
        public StatePacket(string id = "StatePacket")
        {
            _id = id;
        }
        #endregion
    }
}
