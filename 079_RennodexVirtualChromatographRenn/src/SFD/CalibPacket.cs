/*
 * Holds one calibration record as four observable properties, a byte State and three unsigned
 * 16-bit step values, and describes them to a Wrapper through Serialize. Serialize hands the
 * wrapper a getter and a setter for each field in a fixed order, so this one method describes the
 * fields for whichever direction the wrapper moves data. Every setter goes through SetProperty
 * with its name constant. Id returns 0x07 and is not among the serialized fields.
 */
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using Rennodex.Panel.Common.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;

namespace Rennodex.VirtualChromatograph.Rennodex.SFD
{
    internal class CalibPacket : NotifyPropertyChanged, IPacket
    {

        public void Serialize(Wrapper wrapper)
        {
            // The wrapper sees the fields in this call order, so moving a line shifts every field
            // after it.
            wrapper.AsByte(() => State, b => State = b);
            wrapper.AsUInt16(() => ZeroPeakStep, b => ZeroPeakStep = b);
            wrapper.AsUInt16(() => RedPeakStep, b => RedPeakStep = b);
            wrapper.AsUInt16(() => Peak486Step, b => Peak486Step = b);
        }

        /// <summary>
        /// Fixed per class rather than stored, so every instance reports the same Id.
        /// </summary>
        [IgnoreParameter]
        public byte Id { get { return 0x07; } }


        /// <summary>
        /// Название свойства <see cref="State"/>
        /// </summary>
        public const string StatePropertyName = "State";
        /// <summary>
        /// Backing fields start at zero, so serializing a fresh packet yields zeros until a setter
        /// or the wrapper fills them.
        /// </summary>
        private byte _state = default(byte);
        [MeasuredParameter]
        public byte State
        {
            get { return _state; }

            set { SetProperty(ref _state, value, StatePropertyName); }
        }


        /// <summary>
        /// Название свойства <see cref="ZeroPeakStep"/>
        /// </summary>
        public const string ZeroPeakStepPropertyName = "ZeroPeakStep";
        private ushort _zeroPeakStep = default(ushort);
        [MeasuredParameter]
        public ushort ZeroPeakStep
        {
            get { return _zeroPeakStep; }

            set { SetProperty(ref _zeroPeakStep, value, ZeroPeakStepPropertyName); }
        }


        /// <summary>
        /// Название свойства <see cref="RedPeakStep"/>
        /// </summary>
        public const string RedPeakStepPropertyName = "RedPeakStep";
        private ushort _redPeakStep = default(ushort);
        [MeasuredParameter]
        public ushort RedPeakStep
        {
            get { return _redPeakStep; }

            set { SetProperty(ref _redPeakStep, value, RedPeakStepPropertyName); }
        }


        /// <summary>
        /// Название свойства <see cref="Peak486Step"/>
        /// </summary>
        public const string Peak486StepPropertyName = "Peak486Step";
        private ushort _peak486Step = default(ushort);
        [MeasuredParameter]
        public ushort Peak486Step
        {
            get { return _peak486Step; }

            set { SetProperty(ref _peak486Step, value, Peak486StepPropertyName); }
        }
    }
}
