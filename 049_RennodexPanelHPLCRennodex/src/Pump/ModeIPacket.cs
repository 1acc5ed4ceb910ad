/*
 * Describes one step of a flow program: step count, step number, time, flow and four single-byte
 * values A to D, each marked as an assigned parameter. Serialize lays these out in a fixed order
 * through the Wrapper. It scales time by 100 and flow by 1000 so fractional values travel as
 * integers. When the wrapper is a ReaderWrapper, Updated is raised once after every field has been
 * set.
 */
namespace Rennodex.Panel.HPLC.Rennodex.Pump
{
    using System;
    using global::Rennodex.Panel.Common.Helpers;
    using global::Rennodex.Panel.Common.ParamsModelPresenter;
    using global::Rennodex.Panel.HPLC.Rennodex.Helpers;
    using Wrapper = global::Rennodex.Panel.HPLC.Rennodex.Helpers.Wrapper;
    using ReaderWrapper = global::Rennodex.Panel.HPLC.Rennodex.Helpers.ReaderWrapper;

    public class ModeIPacket : NotifyPropertyChanged, IPacket
    {
        private const byte Id = 3;
        private byte _stepCount;
        private byte _stepNumber;
        private double _time;
        private double _flow;
        private byte _a;
        private byte _b;
        private byte _c;
        private byte _d;

        public event EventHandler? Updated;

        [AssignedParameter]
        public byte StepCount { get => _stepCount; set => SetProperty(ref _stepCount, value); }

        [AssignedParameter]
        public byte StepNumber { get => _stepNumber; set => SetProperty(ref _stepNumber, value); }

        [AssignedParameter]
        public double Time { get => _time; set => SetProperty(ref _time, value); }

        [AssignedParameter]
        public double Flow { get => _flow; set => SetProperty(ref _flow, value); }

        [AssignedParameter]
        public byte A { get => _a; set => SetProperty(ref _a, value); }

        [AssignedParameter]
        public byte B { get => _b; set => SetProperty(ref _b, value); }

        [AssignedParameter]
        public byte C { get => _c; set => SetProperty(ref _c, value); }

        [AssignedParameter]
        public byte D { get => _d; set => SetProperty(ref _d, value); }

        [IgnoreParameter]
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

            // Time uses hundredths in a UInt32, so 12.5 is sent as 1250.
            wrapper.AsUInt32
            (
                () => Time * 100.0,
                d => Time = d / 100.0
            );

            // Flow uses thousandths in a UInt16, so 1.5 becomes 1500, and the largest flow that
            // fits is 65.535.
            wrapper.AsUInt16
            (
                () => Flow * 1000.0,
                d => Flow = d / 1000.0
            );

            // A through D follow as one byte each, in that order, and close the body.
            wrapper.AsByte
            (
                () => A,
                b => A = b
            );

            wrapper.AsByte
            (
                () => B,
                b => B = b
            );

            wrapper.AsByte
            (
                () => C,
                b => C = b
            );

            wrapper.AsByte
            (
                () => D,
                b => D = b
            );

            // Raising Updated here, after the last field, means handlers never see a half-read
            // step.
            if (wrapper is ReaderWrapper)
                RaiseUpdated();
        }

        /// <summary>
        /// With no subscribers, Updated is null and nothing is invoked.
        /// </summary>
        protected virtual void RaiseUpdated() => Updated?.Invoke(this, EventArgs.Empty);
    }
}
