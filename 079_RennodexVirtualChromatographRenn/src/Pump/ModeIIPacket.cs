/*
 * Carries the pump's step-program status under packet Id 0x04: step count and number, elapsed
 * time, two external switch bytes and a mark-out byte. Serialize pushes these through a Wrapper in
 * a fixed order and scales time to hundredths for the wire. After a full read through a
 * ReaderWrapper it raises Updated, giving listeners one notification per received packet alongside
 * the per-property change events.
 */
#region

using System;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Helpers;

#endregion

namespace Rennodex.VirtualChromatograph.Rennodex.Pump
{
    internal class ModeIIPacket : NotifyPropertyChanged, IPacket
    {
        #region Constants

        private const byte Id = 0x04;

        #endregion

        #region Private Fields

        private byte _stepCount;
        private byte _stepNumber;
        private double _time;
        private byte _extSwitchI;
        private byte _extSwitchIi;
        private byte _markOut;

        #endregion

        #region IBinarySerializable Implementation

        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => StepCount, b => StepCount = b);
            wrapper.AsByte(() => StepNumber, b => StepNumber = b);
            // Time is sent as an unsigned 32-bit count of hundredths: a Time of 1.5 is written as
            // 150, and the read side divides the received value by 100. Negative times and values
            // beyond the unsigned 32-bit range cannot be expressed in this field.
            wrapper.AsUInt32(() => Time * 100, d => Time = d / 100);
            // The two switch bytes and MarkOut follow the time field, in that order, one byte
            // each.
            wrapper.AsByte(() => ExtSwitchI, b => ExtSwitchI = b);
            wrapper.AsByte(() => ExtSwitchII, b => ExtSwitchII = b);
            wrapper.AsByte(() => MarkOut, b => MarkOut = b);

            // Only a read announces Updated, and only after every field, the scaled time included,
            // has been assigned.
            if (wrapper is ReaderWrapper)
                RaiseUpdated();
        }

        #endregion

        #region Public Properties

        public byte StepCount
        {
            get { return _stepCount; }
            set { SetProperty(ref _stepCount, value); }
        }

        public byte StepNumber
        {
            get { return _stepNumber; }
            set { SetProperty(ref _stepNumber, value); }
        }

        public double Time
        {
            get { return _time; }
            set { SetProperty(ref _time, value); }
        }

        public byte ExtSwitchI
        {
            get { return _extSwitchI; }
            set { SetProperty(ref _extSwitchI, value); }
        }

        public byte ExtSwitchII
        {
            get { return _extSwitchIi; }
            set { SetProperty(ref _extSwitchIi, value); }
        }

        public byte MarkOut
        {
            get { return _markOut; }
            set { SetProperty(ref _markOut, value); }
        }

        #endregion

        #region IPacket Implementation

        byte IPacket.Id
        {
            get { return Id; }
        }

        #endregion

        /// <summary>
        /// A plain EventHandler with empty arguments, so handlers read the packet's properties
        /// themselves.
        /// </summary>
        public event EventHandler Updated;

        protected virtual void RaiseUpdated()
        {
            var handler = Updated;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
