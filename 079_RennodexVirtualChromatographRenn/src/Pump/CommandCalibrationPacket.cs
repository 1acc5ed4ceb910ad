/*
 * Holds the pump's calibration settings as change-notifying properties and lays them out as a
 * binary packet with type id 0x0C. Each setter stores its value through SetProperty, passing the
 * matching name constant so listeners are notified under that name. Serialize gives the Wrapper
 * one getter/setter pair per field, in wire order. Fractional values are scaled to fixed-point
 * integers for the 16-bit fields, and voltages go as single-precision floats. The order of those
 * calls, not the order the properties are declared in, fixes the byte layout.
 */
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.Pump
{
    internal class CommandCalibrationPacket : NotifyPropertyChanged, IPacket
    {
        /// <summary>
        /// Packet type id. It is reached only through the explicit IPacket.Id member further down,
        /// so callers see it through the interface.
        /// </summary>
        private const byte Id = 0x0C;

        #region PumpAccelToReadyFlow

        /// <summary>
        /// The name handed to SetProperty for change notification. It has to equal the property
        /// name for listeners that match by name to find it.
        /// </summary>
        public static string PumpAccelToReadyFlowPropertyName = "PumpAccelToReadyFlow";
        private ushort _pumpAccelToReadyFlow;

        /// <summary>
        /// Sent as a plain 16-bit value with no scaling, so it keeps the full ushort range of 0 to
        /// 65535.
        /// </summary>
        [ConfigParameter]
        public ushort PumpAccelToReadyFlow
        {
            get
            {
                return _pumpAccelToReadyFlow;
            }
            set
            {
                SetProperty(ref _pumpAccelToReadyFlow, value, PumpAccelToReadyFlowPropertyName);
            }
        }

        #endregion

        #region CalibrationFlowA

        public const string CalibrationFlowAPropertyName = "CalibrationFlowA";
        private double _calibrationFlowA;

        /// <summary>
        /// Kept as a double here but carried as thousandths in a 16-bit field, so only values from
        /// 0 to 65.535, in steps of 0.001, fit.
        /// </summary>
        [ConfigParameter]
        public double CalibrationFlowA
        {
            get
            {
                return _calibrationFlowA;
            }
            set
            {
                SetProperty(ref _calibrationFlowA, value, CalibrationFlowAPropertyName);
            }
        }

        #endregion

        #region CalibrationFlowB

        public const string CalibrationFlowBPropertyName = "CalibrationFlowB";
        private double _calibrationFlowB;

        [ConfigParameter]
        public double CalibrationFlowB
        {
            get
            {
                return _calibrationFlowB;
            }
            set
            {
                SetProperty(ref _calibrationFlowB, value, CalibrationFlowBPropertyName);
            }
        }

        #endregion

        #region VolumeHead_I

        public const string VolumeHead_IPropertyName = "VolumeHead_I";
        private double _volumeHeadI;

        /// <summary>
        /// Carried as tenths in a 16-bit field: 12.3 goes out as 123, and 123 comes back as 12.3.
        /// </summary>
        [ConfigParameter]
        public double VolumeHead_I
        {
            get
            {
                return _volumeHeadI;
            }
            set
            {
                SetProperty(ref _volumeHeadI, value, VolumeHead_IPropertyName);
            }
        }

        #endregion

        #region VolumeHead_II

        public const string VolumeHead_IIPropertyName = "VolumeHead_II";
        private double _volumeHeadIi;

        [ConfigParameter]
        public double VolumeHead_II
        {
            get
            {
                return _volumeHeadIi;
            }
            set
            {
                SetProperty(ref _volumeHeadIi, value, VolumeHead_IIPropertyName);
            }
        }

        #endregion

        #region PressureAO

        public const string PressureAOPropertyName = "PressureAO";
        private double _pressureAo;

        /// <summary>
        /// Carried as hundredths in 16 bits, while its paired voltage travels as a 32-bit float.
        /// </summary>
        [ConfigParameter]
        public double PressureAO
        {
            get
            {
                return _pressureAo;
            }
            set
            {
                SetProperty(ref _pressureAo, value, PressureAOPropertyName);
            }
        }

        #endregion

        #region VoltageAO

        public const string VoltageAOPropertyName = "VoltageAO";
        private double _voltageAo;

        [ConfigParameter]
        public double VoltageAO
        {
            get
            {
                return _voltageAo;
            }
            set
            {
                SetProperty(ref _voltageAo, value, VoltageAOPropertyName);
            }
        }

        #endregion

        #region PressureAI

        public const string PressureAIPropertyName = "PressureAI";
        private double _pressureAi;

        [ConfigParameter]
        public double PressureAI
        {
            get
            {
                return _pressureAi;
            }
            set
            {
                SetProperty(ref _pressureAi, value, PressureAIPropertyName);
            }
        }

        #endregion

        #region VoltageAI

        public const string VoltageAIPropertyName = "VoltageAI";
        private double _voltageAi;

        [ConfigParameter]
        public double VoltageAI
        {
            get
            {
                return _voltageAi;
            }
            set
            {
                SetProperty(ref _voltageAi, value, VoltageAIPropertyName);
            }
        }

        #endregion

        #region PressureBO

        public const string PressureBOPropertyName = "PressureBO";
        private double _pressureBo;

        [ConfigParameter]
        public double PressureBO
        {
            get
            {
                return _pressureBo;
            }
            set
            {
                SetProperty(ref _pressureBo, value, PressureBOPropertyName);
            }
        }

        #endregion

        #region VoltageBO

        public const string VoltageBOPropertyName = "VoltageBO";
        private double _voltageBo;

        [ConfigParameter]
        public double VoltageBO
        {
            get
            {
                return _voltageBo;
            }
            set
            {
                SetProperty(ref _voltageBo, value, VoltageBOPropertyName);
            }
        }

        #endregion

        #region PressureBI

        public const string PressureBIPropertyName = "PressureBI";
        private double _pressureBi;

        [ConfigParameter]
        public double PressureBI
        {
            get
            {
                return _pressureBi;
            }
            set
            {
                SetProperty(ref _pressureBi, value, PressureBIPropertyName);
            }
        }

        #endregion

        #region VoltageBI

        public const string VoltageBIPropertyName = "VoltageBI";
        private double _voltageBi;

        [ConfigParameter]
        public double VoltageBI
        {
            get
            {
                return _voltageBi;
            }
            set
            {
                SetProperty(ref _voltageBi, value, VoltageBIPropertyName);
            }
        }

        #endregion

        #region SaveSettings

        public const string SaveSettingsPropertyName = "SaveSettings";
        private byte _saveSettings;

        /// <summary>
        /// The last byte of the packet, written after every calibration value.
        /// </summary>
        [ConfigParameter]
        public byte SaveSettings
        {
            get
            {
                return _saveSettings;
            }
            set
            {
                SetProperty(ref _saveSettings, value, SaveSettingsPropertyName);
            }
        }

        #endregion

        /// <summary>
        /// Explicit interface member, so the constant id is visible only through IPacket and not on
        /// the class itself.
        /// </summary>
        [IgnoreParameter]
        byte IPacket.Id
        {
            get
            {
                return Id;
            }
        }

        #region Implementation of IBinarySerializable

        /// <summary>
        /// Calls run in wire order. The acceleration value comes first, then channel A's flow, head
        /// volume and output/input pressure-voltage pairs, then the same group for channel B, and
        /// SaveSettings last. Moving one call shifts every later field in the byte layout.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsUInt16(() => PumpAccelToReadyFlow, d => PumpAccelToReadyFlow = d);
            // Scaled by 1000 going out and divided by 1000 coming in, so 0.25 travels as 250 and
            // 250 reads back as 0.25.
            wrapper.AsUInt16(() => CalibrationFlowA*1000, d => CalibrationFlowA = d/1000);
            wrapper.AsUInt16(() => VolumeHead_I*10, d => VolumeHead_I = d/10);
            wrapper.AsUInt16(() => PressureAO * 100, d => PressureAO = d / 100);
            // Voltages have no scale factor. They travel as single-precision floats, which keeps
            // fractions but not full double precision.
            wrapper.AsSingle(() => VoltageAO, d => VoltageAO = d);
            wrapper.AsUInt16(() => PressureAI * 100, d => PressureAI = d / 100);
            wrapper.AsSingle(() => VoltageAI, d => VoltageAI = d);
            // Channel B's group starts here and repeats channel A's scales: flow times 1000, head
            // volume times 10, pressures times 100.
            wrapper.AsUInt16(() => CalibrationFlowB * 1000, d => CalibrationFlowB = d / 1000);
            wrapper.AsUInt16(() => VolumeHead_II * 10, d => VolumeHead_II = d / 10);
            wrapper.AsUInt16(() => PressureBO * 100, d => PressureBO = d / 100);
            wrapper.AsSingle(() => VoltageBO, d => VoltageBO = d);
            wrapper.AsUInt16(() => PressureBI * 100, d => PressureBI = d / 100);
            wrapper.AsSingle(() => VoltageBI, d => VoltageBI = d);
            wrapper.AsByte(() => SaveSettings, b => SaveSettings = b);
        }

        #endregion
    }
}
