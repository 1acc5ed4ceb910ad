/*
 * Carries the pump calibration settings as one binary packet with identifier 0x0C and exposes each
 * value as a bindable property. Serialize states the wire layout once, pairing a getter and a
 * setter for every field, so the same sequence of calls serves both writing the properties out and
 * reading them back in through the Wrapper it is given. Fractional values travel as scaled 16-bit
 * integers, the four voltages as Single values, and SaveSettings is a trailing byte. Every
 * property setter goes through SetProperty with its own name constant.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Rennodex.Helpers;

namespace Rennodex.Panel.HPLC.Rennodex.Pump
{
    public class CommandCalibrationPacket : NotifyPropertyChanged, IPacket, IBinarySerializable
    {
        /// <summary>
        /// Packet identifier returned through IPacket.Id; it is private, so other code reads it
        /// only through the interface.
        /// </summary>
        private const byte Id = 0x0C;

        private ushort _pumpAccelToReadyFlow;

        /// <summary>
        /// Built with nameof, so it follows a rename of PumpAccelToReadyFlow, while the string
        /// constants below are literals that must be kept equal to their property names by hand.
        /// </summary>
        public static string PumpAccelToReadyFlowPropertyName = nameof(PumpAccelToReadyFlow);

        public const string CalibrationFlowAPropertyName = "CalibrationFlowA";

        private double _calibrationFlowA;

        public const string CalibrationFlowBPropertyName = "CalibrationFlowB";

        private double _calibrationFlowB;

        public const string VolumeHead_IPropertyName = "VolumeHead_I";

        private double _volumeHeadI;

        public const string VolumeHead_IIPropertyName = "VolumeHead_II";

        private double _volumeHeadIi;

        public const string PressureAOPropertyName = "PressureAO";

        private double _pressureAo;

        public const string VoltageAOPropertyName = "VoltageAO";

        private double _voltageAo;

        public const string PressureAIPropertyName = "PressureAI";

        private double _pressureAi;

        public const string VoltageAIPropertyName = "VoltageAI";

        private double _voltageAi;

        public const string PressureBOPropertyName = "PressureBO";

        private double _pressureBo;

        public const string VoltageBOPropertyName = "VoltageBO";

        private double _voltageBo;

        public const string PressureBIPropertyName = "PressureBI";

        private double _pressureBi;

        public const string VoltageBIPropertyName = "VoltageBI";

        private double _voltageBi;

        public const string SaveSettingsPropertyName = "SaveSettings";

        private byte _saveSettings;

        /// <summary>
        /// The order of these calls is the byte layout: the channel A group (flow, head volume,
        /// PressureAO, VoltageAO, PressureAI, VoltageAI) comes first, then the same six for channel
        /// B, which differs from the order the fields are declared in. Adding, removing or
        /// reordering a call changes the layout for reading and writing at once.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            // Sent unscaled as a 16-bit integer, so the property's ushort range is the wire range.
            wrapper.AsUInt16(() => PumpAccelToReadyFlow, d => PumpAccelToReadyFlow = d);

            // Flow is multiplied by 1000 on the way out and divided by 1000 on the way in: 1.25
            // goes out as 1250, and 1250 reads back as 1.25. Only three decimal places survive,
            // and 65.535 is the largest value an unsigned 16-bit field can hold.
            wrapper.AsUInt16(() => CalibrationFlowA * 1000.0, d => CalibrationFlowA = d / 1000.0);
            // Head volume keeps one decimal: 12.3 travels as 123, and the 16-bit range caps it at
            // 6553.5.
            wrapper.AsUInt16(() => VolumeHead_I * 10.0, d => VolumeHead_I = d / 10.0);
            // Pressures keep two decimals: 45.67 travels as 4567, capped at 655.35 by the 16-bit
            // range; the same scaling applies to the other three pressure fields.
            wrapper.AsUInt16(() => PressureAO * 100.0, d => PressureAO = d / 100.0);
            // Voltages pass as Single without scaling, so they keep their fraction but lose double
            // precision on the round trip.
            wrapper.AsSingle(() => VoltageAO, d => VoltageAO = d);
            wrapper.AsUInt16(() => PressureAI * 100.0, d => PressureAI = d / 100.0);
            wrapper.AsSingle(() => VoltageAI, d => VoltageAI = d);
            wrapper.AsUInt16(() => CalibrationFlowB * 1000.0, d => CalibrationFlowB = d / 1000.0);
            wrapper.AsUInt16(() => VolumeHead_II * 10.0, d => VolumeHead_II = d / 10.0);
            wrapper.AsUInt16(() => PressureBO * 100.0, d => PressureBO = d / 100.0);
            wrapper.AsSingle(() => VoltageBO, d => VoltageBO = d);
            wrapper.AsUInt16(() => PressureBI * 100.0, d => PressureBI = d / 100.0);
            wrapper.AsSingle(() => VoltageBI, d => VoltageBI = d);
            // Last byte of the packet; sent as is, with no scaling.
            wrapper.AsByte<byte>(() => SaveSettings, b => SaveSettings = b);
        }

        [AssignedParameter]
        public ushort PumpAccelToReadyFlow
        {
            get { return _pumpAccelToReadyFlow; }
            set
            {
                this.SetProperty(ref _pumpAccelToReadyFlow, value, PumpAccelToReadyFlowPropertyName);
            }
        }

        [AssignedParameter]
        public double CalibrationFlowA
        {
            get { return _calibrationFlowA; }
            set
            {
                this.SetProperty(ref _calibrationFlowA, value, CalibrationFlowAPropertyName);
            }
        }

        [AssignedParameter]
        public double CalibrationFlowB
        {
            get { return _calibrationFlowB; }
            set
            {
                this.SetProperty(ref _calibrationFlowB, value, CalibrationFlowBPropertyName);
            }
        }

        [AssignedParameter]
        public double VolumeHead_I
        {
            get { return _volumeHeadI; }
            set
            {
                this.SetProperty(ref _volumeHeadI, value, VolumeHead_IPropertyName);
            }
        }

        [AssignedParameter]
        public double VolumeHead_II
        {
            get { return _volumeHeadIi; }
            set
            {
                this.SetProperty(ref _volumeHeadIi, value, VolumeHead_IIPropertyName);
            }
        }

        [AssignedParameter]
        public double PressureAO
        {
            get { return _pressureAo; }
            set
            {
                this.SetProperty(ref _pressureAo, value, PressureAOPropertyName);
            }
        }

        [AssignedParameter]
        public double VoltageAO
        {
            get { return _voltageAo; }
            set
            {
                this.SetProperty(ref _voltageAo, value, VoltageAOPropertyName);
            }
        }

        [AssignedParameter]
        public double PressureAI
        {
            get { return _pressureAi; }
            set
            {
                this.SetProperty(ref _pressureAi, value, PressureAIPropertyName);
            }
        }

        [AssignedParameter]
        public double VoltageAI
        {
            get { return _voltageAi; }
            set
            {
                this.SetProperty(ref _voltageAi, value, VoltageAIPropertyName);
            }
        }

        [AssignedParameter]
        public double PressureBO
        {
            get { return _pressureBo; }
            set
            {
                this.SetProperty(ref _pressureBo, value, PressureBOPropertyName);
            }
        }

        [AssignedParameter]
        public double VoltageBO
        {
            get { return _voltageBo; }
            set
            {
                this.SetProperty(ref _voltageBo, value, VoltageBOPropertyName);
            }
        }

        [AssignedParameter]
        public double PressureBI
        {
            get { return _pressureBi; }
            set
            {
                this.SetProperty(ref _pressureBi, value, PressureBIPropertyName);
            }
        }

        [AssignedParameter]
        public double VoltageBI
        {
            get { return _voltageBi; }
            set
            {
                this.SetProperty(ref _voltageBi, value, VoltageBIPropertyName);
            }
        }

        [AssignedParameter]
        public byte SaveSettings
        {
            get { return _saveSettings; }
            set
            {
                this.SetProperty(ref _saveSettings, value, SaveSettingsPropertyName);
            }
        }

        /// <summary>
        /// Marked IgnoreParameter rather than AssignedParameter like the settings above, and
        /// implemented explicitly, so it is reachable only through an IPacket reference.
        /// </summary>
        [IgnoreParameter]
        byte IPacket.Id => Id;
    }
}
