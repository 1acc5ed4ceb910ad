/*
 * Carries one cell's configuration as five byte fields. Serialize passes NumCell and then
 * Frequency, SignalOffset, TimeConst and Inversion through the wrapper in that fixed order. After
 * a read through a ReaderWrapper it raises Updated with the filled packet. SubId exposes NumCell,
 * so code working with ISubIdPacket can tell packets for different cells apart. The four settings
 * carry ConfigParameter, while Id and NumCell carry IgnoreParameter.
 */
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using System;

namespace Rennodex.VirtualChromatograph.Rennodex.TwinConductometricDetector
{
    /// <summary>
    /// The configuration
    /// </summary>
    class ConfigPacket : NotifyPropertyChanged, IUpdatablePacket, ISubIdPacket
    {
        #region Private fields

        /// <summary>
        /// Id defaults to 2 and is not written or read by Serialize.
        /// </summary>
        private byte _id = 2;
        private byte _frequency;
        private byte _signalOffset;
        private byte _timeConst;
        private byte _inversion;
        private byte _numCell;

        #endregion

        #region IPacket implementation

        public void Serialize(Wrapper wrapper)
        {
            // Reordering, adding or removing a call here changes the layout for both sending and
            // receiving, because the same method drives both directions.
            wrapper.AsByte(() => NumCell, b => NumCell = b);
            wrapper.AsByte(() => Frequency, frequency => Frequency = frequency);
            wrapper.AsByte(() => SignalOffset, signalOffset => SignalOffset = signalOffset);
            wrapper.AsByte(() => TimeConst, timeConst => TimeConst = timeConst);
            wrapper.AsByte(() => Inversion, inversion => Inversion = inversion);

            // Updated fires only after all five fields have been read, so a handler never sees a
            // half-filled packet; writing raises nothing.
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

        [ConfigParameter(Alias = "Frequency")]
        public byte Frequency
        {
            get { return _frequency; }
            set { SetProperty(ref _frequency, value); }
        }

        [ConfigParameter]
        public byte SignalOffset
        {
            get { return _signalOffset; }
            set { SetProperty(ref _signalOffset, value); }
        }

        [ConfigParameter]
        public byte TimeConst
        {
            get { return _timeConst; }
            set { SetProperty(ref _timeConst, value); }
        }

        [ConfigParameter]
        public byte Inversion
        {
            get { return _inversion; }
            set { SetProperty(ref _inversion, value); }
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
        /// SubId has no field of its own and simply mirrors NumCell, so it changes whenever a read
        /// sets NumCell.
        /// </summary>
        public byte SubId { get { return NumCell; } }
    }
}
