/*
 * Holds the pump's compressibility-compensation settings as change-notifying properties and lays
 * them out as a binary packet with type id 0x0D. Each setter stores through SetProperty with the
 * name constant for that property. Serialize passes the Wrapper one getter/setter pair per field,
 * and that order fixes the byte layout. The layout is a mode byte, four 16-bit values, two 32-bit
 * offsets, then the save byte.
 */
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.Pump
{
    internal class CompressibilityCompensationPacket : NotifyPropertyChanged, IPacket
    {
        #region ModeCompensation

        public const string ModeCompensationPropertyName = "ModeCompensation";
        private byte _modeCompensation;

        /// <summary>
        /// Carried as a single byte, the first field of the packet.
        /// </summary>
        [ConfigParameter]
        public byte ModeCompensation
        {
            get
            {
                return _modeCompensation;
            }
            set
            {
                SetProperty(ref _modeCompensation, value, ModeCompensationPropertyName);
            }
        }

        #endregion

        #region CoeffVelocity

        public const string CoeffVelocityPropertyName = "CoeffVelocity";
        private double _coeffVelocity;

        /// <summary>
        /// Stored as a double but sent as thousandths in a 16-bit field, so the range is 0 to
        /// 65.535.
        /// </summary>
        [ConfigParameter]
        public double CoeffVelocity
        {
            get
            {
                return _coeffVelocity;
            }
            set
            {
                SetProperty(ref _coeffVelocity, value, CoeffVelocityPropertyName);
            }
        }

        #endregion

        #region AccelCompensation

        public const string AccelCompensationPropertyName = "AccelCompensation";
        private double _accelCompensation;

        [ConfigParameter]
        public double AccelCompensation
        {
            get
            {
                return _accelCompensation;
            }
            set
            {
                SetProperty(ref _accelCompensation, value, AccelCompensationPropertyName);
            }
        }

        #endregion

        #region StepsCompensation

        public const string StepsCompensationPropertyName = "StepsCompensation";
        private double _stepsCompensation;

        [ConfigParameter]
        public double StepsCompensation
        {
            get
            {
                return _stepsCompensation;
            }
            set
            {
                SetProperty(ref _stepsCompensation, value, StepsCompensationPropertyName);
            }
        }

        #endregion

        #region DecelCompensation

        public const string DecelCompensationPropertyName = "DecelCompensation";
        private double _decelCompensation;

        [ConfigParameter]
        public double DecelCompensation
        {
            get
            {
                return _decelCompensation;
            }
            set
            {
                SetProperty(ref _decelCompensation, value, DecelCompensationPropertyName);
            }
        }

        #endregion

        #region StepsOffsetI

        public const string StepsOffsetIPropertyName = "StepsOffsetI";
        private int _stepsOffsetI;

        /// <summary>
        /// An int property carried in a 32-bit unsigned field, so only non-negative offsets have a
        /// direct unsigned match on the wire.
        /// </summary>
        [ConfigParameter]
        public int StepsOffsetI
        {
            get
            {
                return _stepsOffsetI;
            }
            set
            {
                SetProperty(ref _stepsOffsetI, value, StepsOffsetIPropertyName);
            }
        }

        #endregion

        #region StepsOffsetII

        public const string SepsOffsetIIPropertyName = "StepsOffsetII";
        private int _stepsOffsetIi;

        [ConfigParameter]
        public int StepsOffsetII
        {
            get
            {
                return _stepsOffsetIi;
            }
            set
            {
                SetProperty(ref _stepsOffsetIi, value, SepsOffsetIIPropertyName);
            }
        }

        #endregion

        #region SaveSettings

        public const string SaveSettingsPropertyName = "SaveSettings";
        private byte _saveSettings;

        /// <summary>
        /// The closing byte of the packet, following both step offsets.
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
        /// Unlike the calibration packet, the id here is a public property that returns a fixed
        /// 0x0D. It can be reached both on the class and through IPacket.
        /// </summary>
        public byte Id
        {
            get
            {
                return 0x0D;
            }
        }

        /// <summary>
        /// The call order is the byte layout. Reordering these lines changes where every later
        /// field sits in the packet.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => ModeCompensation, b => ModeCompensation = b);
            // Only CoeffVelocity is scaled: 1.5 travels as 1500 and comes back as 1.5.
            wrapper.AsUInt16(() => CoeffVelocity*1000, d => CoeffVelocity = d/1000);
            // These three doubles go out unscaled in 16-bit fields. Such fields hold only whole
            // numbers from 0 to 65535, so any fractional part is not carried.
            wrapper.AsUInt16(() => AccelCompensation, d => AccelCompensation = d);
            wrapper.AsUInt16(() => StepsCompensation, d => StepsCompensation = d);
            wrapper.AsUInt16(() => DecelCompensation, d => DecelCompensation = d);
            // Each step offset takes four bytes, placed after the three 16-bit compensation
            // values.
            wrapper.AsUInt32(() => StepsOffsetI, d => StepsOffsetI = d);
            wrapper.AsUInt32(() => StepsOffsetII, d => StepsOffsetII = d);
            wrapper.AsByte(() => SaveSettings, b => SaveSettings = b);
        }
    }
}
