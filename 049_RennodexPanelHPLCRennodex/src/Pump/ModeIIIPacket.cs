/*
 * Reports one step of a multi-step run: the step count, the current step, a signed motor position
 * and the valve state. Serialize reads or writes these fields in that order. After a full read
 * through a ReaderWrapper it raises Updated once, so listeners act on a complete set of values
 * rather than on each separate property change.
 */
namespace Rennodex.Panel.HPLC.Rennodex.Pump
{
    using System;
    using global::Rennodex.Panel.Common.Helpers;
    using global::Rennodex.Panel.HPLC.Rennodex.Helpers;

    public class ModeIIIPacket : NotifyPropertyChanged, IPacket
    {
        private const byte Id = 5;
        private byte _stepCount;
        private byte _stepNumber;
        private int _motorPosition;
        private ValvesState _valveState;
        
        /// <summary>
        /// These names are passed to SetProperty for MotorPosition and ValveState. Because the
        /// fields are static and writable, reassigning them changes the names those notifications
        /// carry.
        /// </summary>
        public static string MotorPositionPropertyName = nameof(MotorPosition);
        public static string ValveStatePropertyName = nameof(ValveState);

        public event EventHandler? Updated;

        public byte StepCount { get => _stepCount; set => SetProperty(ref _stepCount, value); }

        public byte StepNumber { get => _stepNumber; set => SetProperty(ref _stepNumber, value); }

        public int MotorPosition { get => _motorPosition; set => SetProperty(ref _motorPosition, value, MotorPositionPropertyName); }

        public ValvesState ValveState { get => _valveState; set => SetProperty(ref _valveState, value, ValveStatePropertyName); }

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

            wrapper.AsInt32
            (
                () => MotorPosition,
                i => MotorPosition = i
            );

            // ValveState goes through AsByte, so it travels as a single byte at the end of the
            // body.
            wrapper.AsByte
            (
                () => ValveState,
                b => ValveState = b
            );

            if (wrapper is ReaderWrapper)
                RaiseUpdated();
        }

        protected virtual void RaiseUpdated() => Updated?.Invoke(this, EventArgs.Empty);
    }
}
