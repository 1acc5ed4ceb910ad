/*
 * Holds the pump's compressibility compensation settings as bindable properties and maps them to
 * and from a binary packet. Serialize pairs each property with a getter and a setter on the
 * wrapper, in a fixed order, so the same list of calls can serve both reading and writing.
 * Property setters go through SetProperty, and each property's name is also kept as a constant for
 * code that watches changes. CoeffVelocity is scaled by 1000 on the wire, and the packet reports a
 * fixed Id.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Rennodex.Helpers;

namespace Rennodex.Panel.HPLC.Rennodex.Pump
{
    public class CompressibilityCompensationPacket : NotifyPropertyChanged, IPacket, IBinarySerializable
    {
        /// <summary>
        /// Each *PropertyName constant takes its value from nameof, so it follows a rename of the
        /// property.
        /// </summary>
        public const string ModeCompensationPropertyName = nameof(ModeCompensation);
        private byte _modeCompensation;

        public const string CoeffVelocityPropertyName = nameof(CoeffVelocity);
        private double _coeffVelocity;

        public const string AccelCompensationPropertyName = nameof(AccelCompensation);
        private double _accelCompensation;

        public const string StepsCompensationPropertyName = nameof(StepsCompensation);
        private double _stepsCompensation;

        public const string DecelCompensationPropertyName = nameof(DecelCompensation);
        private double _decelCompensation;

        public const string StepsOffsetIPropertyName = nameof(StepsOffsetI);
        private int _stepsOffsetI;

        public const string SepsOffsetIIPropertyName = nameof(StepsOffsetII);
        private int _stepsOffsetI1;

        public const string SaveSettingsPropertyName = nameof(SaveSettings);
        private byte _saveSettings;


        /// <summary>
        /// The order and kind of these calls set the layout: one byte, four 16-bit values, two
        /// 32-bit values, then one byte. Inserting or reordering a call shifts every later field.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => ModeCompensation, b => ModeCompensation = b);
            // Example: a CoeffVelocity of 1.25 is sent as 1250, and a received 1250 is set back as
            // 1.25.
            wrapper.AsUInt16(() => CoeffVelocity * 1000, d => CoeffVelocity = d / 1000); //Значения передаются в мвтак, а отображаются в см/так
            wrapper.AsUInt16(() => AccelCompensation, d => AccelCompensation = d);
            wrapper.AsUInt16(() => StepsCompensation, d => StepsCompensation = d);
            wrapper.AsUInt16(() => DecelCompensation, d => DecelCompensation = d);
            wrapper.AsUInt32(() => StepsOffsetI, i => StepsOffsetI = i);
            wrapper.AsUInt32(() => StepsOffsetII, i => StepsOffsetII = i);
            wrapper.AsByte(() => SaveSettings, b => SaveSettings = b);
        }

        [AssignedParameter]
        public byte ModeCompensation
        {
            get => _modeCompensation;
            set => SetProperty(ref _modeCompensation, value);
        }

        [AssignedParameter]
        public double CoeffVelocity
        {
            get => _coeffVelocity;
            set => SetProperty(ref _coeffVelocity, value);
        }

        [AssignedParameter]
        public double AccelCompensation
        {
            get => _accelCompensation;
            set => SetProperty(ref _accelCompensation, value);
        }

        [AssignedParameter]
        public double StepsCompensation
        {
            get => _stepsCompensation;
            set => SetProperty(ref _stepsCompensation, value);
        }

        [AssignedParameter]
        public double DecelCompensation
        {
            get => _decelCompensation;
            set => SetProperty(ref _decelCompensation, value);
        }

        [AssignedParameter]
        public int StepsOffsetI
        {
            get => _stepsOffsetI;
            set => SetProperty(ref _stepsOffsetI, value);
        }

        [AssignedParameter]
        public int StepsOffsetII
        {
            get => _stepsOffsetI1;
            set => SetProperty(ref _stepsOffsetI1, value);
        }

        [AssignedParameter]
        public byte SaveSettings
        {
            get => _saveSettings;
            set => SetProperty(ref _saveSettings, value);
        }


        /// <summary>
        /// This is a fixed packet identifier, the same for every instance.
        /// </summary>
        public byte Id => 0x0d;
    }
}
