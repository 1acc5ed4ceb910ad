/*
 * Holds one step of a timed program: the step count, the current step number, a duration and three
 * output bytes. Serialize maps these fields to a packet body. The same method reads or writes
 * depending on the Wrapper passed in. Updated fires only after a read, so subscribers find all six
 * fields already set.
 */
namespace Rennodex.Panel.HPLC.Rennodex.Pump
{
    using System;
    using global::Rennodex.Panel.Common.Helpers;
    using global::Rennodex.Panel.HPLC.Rennodex.Helpers;

    public class ModeIIPacket : NotifyPropertyChanged, IPacket
    {
        private const byte Id = 4;
        private byte _stepCount;
        private byte _stepNumber;
        private double _time;
        private byte _extSwitchI;
        private byte _extSwitchIi;
        private byte _markOut;

        public event EventHandler? Updated;

        public byte StepCount { get => _stepCount; set => SetProperty(ref _stepCount, value); }

        public byte StepNumber { get => _stepNumber; set => SetProperty(ref _stepNumber, value); }

        public double Time { get => _time; set => SetProperty(ref _time, value); }

        public byte ExtSwitchI { get => _extSwitchI; set => SetProperty(ref _extSwitchI, value); }

        public byte ExtSwitchII { get => _extSwitchIi; set => SetProperty(ref _extSwitchIi, value); }

        public byte MarkOut { get => _markOut; set => SetProperty(ref _markOut, value); }

        byte IPacket.Id => Id;

        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte
            (
                () => StepCount,
                b => StepCount = b
            );

            wrapper.AsByte
            (
                () => StepNumber,
                b => StepNumber = b
            );

            // Time is sent in hundredths as a UInt32, so 90.25 becomes 9025. Reading divides by
            // 100 to restore the value.
            wrapper.AsUInt32
            (
                () => Time * 100.0,
                d => Time = d / 100.0
            );

            wrapper.AsByte
            (
                () => ExtSwitchI,
                b => ExtSwitchI = b
            );

            wrapper.AsByte
            (
                () => ExtSwitchII,
                b => ExtSwitchII = b
            );

            wrapper.AsByte
            (
                () => MarkOut,
                b => MarkOut = b
            );

            // The ReaderWrapper check keeps Updated from firing when the packet is being written
            // out.
            if (wrapper is ReaderWrapper)
                RaiseUpdated();
        }

        /// <summary>
        /// The method is virtual so a subclass can add work around the notification. The
        /// null-conditional call does nothing when there are no subscribers.
        /// </summary>
        protected virtual void RaiseUpdated() => Updated?.Invoke(this, EventArgs.Empty);
    }
}
