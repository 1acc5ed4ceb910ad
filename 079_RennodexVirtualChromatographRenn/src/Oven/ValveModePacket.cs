/*
 * Describes one step of a valve program: step count, step number, time and valve position. The
 * abstract base owns the fields and the four-field serialization order. ValveIModePacket and
 * ValveIIModePacket differ only in the identifier they report, 5 and 6.
 */
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.Oven
{
    /// <summary>
    /// Режим Вентиля
    /// </summary>
    internal abstract class ValveModePacket : NotifyPropertyChanged, IPacket, IBinarySerializable
    {
        /// <summary>
        /// Идентификатор посылки
        /// </summary>
        [IgnoreParameter]
        public abstract byte Id { get; }

        private byte _stepCount;
        /// <summary>
        /// Количество шагов
        /// </summary>
        [IgnoreParameter]
        public byte StepCount
        {
            get { return _stepCount; }
            set { SetProperty(ref _stepCount, value, "StepCount"); }
        }

        private byte _stepNumber;
        /// <summary>
        /// Номер шага
        /// </summary>
        [IgnoreParameter]
        public byte StepNumber
        {
            get { return _stepNumber; }
            set { SetProperty(ref _stepNumber, value, "StepNumber"); }
        }

        private float _time;
        /// <summary>
        /// Время
        /// </summary>
        [IgnoreParameter]
        public float Time
        {
            get { return _time; }
            set { SetProperty(ref _time, value, "Time"); }
        }

        /// <summary>
        /// In place of the radiator packet's temperature, a valve step carries a one-byte position.
        /// </summary>
        private byte _valvePosition;

        /// <summary>
        /// Положение вентиля
        /// </summary>
        [IgnoreParameter]
        public byte ValvePosition
        {
            get { return _valvePosition; }
            set { SetProperty(ref _valvePosition, value, "ValvePosition"); }
        }

        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => StepCount, b => StepCount = b);
            wrapper.AsByte(() => StepNumber, b => StepNumber = b);
            // Time is sent as an unsigned 32-bit value in hundredths, so 3.5 travels as 350 and is
            // divided by 100 on input.
            wrapper.AsUInt32(() => Time*100, f => Time = f/100);
            // The position is the last byte and is neither scaled nor checked.
            wrapper.AsByte(() => ValvePosition, b => ValvePosition = b);
        }
    }

    #region ValveIModePacket

    /// <summary>
    /// Режим вентиля I
    /// </summary>
    internal class ValveIModePacket : ValveModePacket
    {
        /// <summary>
        /// Идентификатор посылки
        /// </summary>
        public override byte Id
        {
            // The _id field is declared below this property, but its initializer runs when the
            // object is constructed, so Id returns 5 from the start.
            get { return _id; }
        }

        /// <summary>
        /// Идентификатор
        /// </summary>
        private readonly byte _id = 5;
    }

    #endregion

    #region ValveIIModePacket

    /// <summary>
    /// Режим вентиля II
    /// </summary>
    internal class ValveIIModePacket : ValveModePacket
    {
        /// <summary>
        /// Идентификатор посылки
        /// </summary>
        public override byte Id
        {
            get { return _id; }
        }

        /// <summary>
        /// Идентификатор
        /// </summary>
        private readonly byte _id = 6;
    }

    #endregion
}
