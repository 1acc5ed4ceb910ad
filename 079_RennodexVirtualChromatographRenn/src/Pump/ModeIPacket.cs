using System;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.Pump
{
    class ModeIPacket : NotifyPropertyChanged, IPacket, IBinarySerializable
    {
        private byte _stepCount;
        private byte _stepNumber;
        private double _time;
        private double _flow;
        private byte _a;
        private byte _b;
        private byte _c;
        private byte _d;
        private const byte Id = 0x3;

        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => StepCount, b => StepCount = b);
            wrapper.AsByte(() => StepNumber, b => StepNumber = b);
            // Time travels as an integer in hundredths and Flow in thousandths, so a Time of 2.5
            // is written as 250 and a Flow of 1.5 as 1500.
            wrapper.AsUInt32(() => Time * 100, d => Time = d / 100);
            wrapper.AsUInt16(() => Flow * 1000, d => Flow = d / 1000);
            wrapper.AsByte(() => A, b => A = b);
            wrapper.AsByte(() => B, b => B = b);
            wrapper.AsByte(() => C, b => C = b);
            wrapper.AsByte(() => D, b => D = b);

            if (wrapper is ReaderWrapper)
                RaiseUpdated();
        }

        [ModeParameter]
        public byte StepCount
        {
            get { return _stepCount; }
            set { SetProperty(ref _stepCount, value, "StepCount"); }
        }

        [ModeParameter]
        public byte StepNumber
        {
            get { return _stepNumber; }
            set { SetProperty(ref _stepNumber, value, "StepNumber"); }
        }

        [ModeParameter]
        public double Time
        {
            get { return _time; }
            set { SetProperty(ref _time, value, "Time"); }
        }

        [ModeParameter]
        public double Flow
        {
            get { return _flow; }
            set { SetProperty(ref _flow, value, "Flow"); }
        }

        [ModeParameter]
        public byte A
        {
            get { return _a; }
            set { SetProperty(ref _a, value, "A"); }
        }

        [ModeParameter]
        public byte B
        {
            get { return _b; }
            set { SetProperty(ref _b, value, "B"); }
        }

        [ModeParameter]
        public byte C
        {
            get { return _c; }
            set { SetProperty(ref _c, value, "C"); }
        }

        [ModeParameter]
        public byte D
        {
            get { return _d; }
            set { SetProperty(ref _d, value, "D"); }
        }

        [IgnoreParameter]
        byte IPacket.Id
        {
            get { return Id; }
        }

        /// <summary>
        /// Raised once per decoded packet, after every field has been assigned; each property still
        /// raises its own notification through SetProperty as its field is read.
        /// </summary>
        public event EventHandler Updated;

        protected virtual void RaiseUpdated()
        {
            var handler = Updated;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
