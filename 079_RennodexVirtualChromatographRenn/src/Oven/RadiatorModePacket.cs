using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.Oven
{
    /// <summary>
    /// Режим радиатора
    /// </summary>
    internal abstract class RadiatorModePacket : NotifyPropertyChanged, IPacket, IBinarySerializable
    {
        /// <summary>
        /// Идентификатор посылки
        /// </summary>
        [IgnoreParameter]
        public abstract byte Id { get; }

        /// <summary>
        /// Nothing here checks StepNumber against StepCount; any pair of bytes is accepted.
        /// </summary>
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

        private float _temperature;
        /// <summary>
        /// Температура
        /// </summary>
        [IgnoreParameter]
        public float Temperature
        {
            get { return _temperature; }
            set { SetProperty(ref _temperature, value, "Temperature"); }
        }

        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => StepCount, b => StepCount = b);
            wrapper.AsByte(() => StepNumber, b => StepNumber = b);
            // Time goes out as an unsigned 32-bit count of hundredths, so 12.5 becomes 1250 and is
            // divided by 100 again on input.
            wrapper.AsUInt32(() => Time*100, f => Time = f/100);
            // Temperature uses a signed 16-bit value, unlike the unsigned limits of the
            // configuration packet, so negative set points can pass: -5.25 travels as -525 and
            // reads back as -5.25.
            wrapper.AsInt16(() => Temperature*100, f => Temperature = f/100);
        }
    }

    #region RadiatorIModePacket

    /// <summary>
    /// Режим радиатора I
    /// </summary>
    internal class RadiatorIModePacket : RadiatorModePacket
    {
        /// <summary>
        /// Идентификатор
        /// </summary>
        private readonly byte _id = 3;

        /// <summary>
        /// Идентификатор посылки
        /// </summary>
        [IgnoreParameter]
        public override byte Id
        {
            get { return _id; }
        }
    }

    #endregion

    #region RadiatorIIModePacket

    /// <summary>
    /// Режим радиатора II
    /// </summary>
    internal class RadiatorIIModePacket : RadiatorModePacket
    {
        /// <summary>
        /// Идентификатор
        /// </summary>
        private readonly byte _id = 4;

        /// <summary>
        /// Идентификатор посылки
        /// </summary>
        [IgnoreParameter]
        public override byte Id
        {
            get { return _id; }
        }
    }

    #endregion
}
