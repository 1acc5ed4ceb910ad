/*
 * Holds the pump's configuration values and converts them to and from binary packet type 0x2.
 * Serialize gives the wrapper a getter and a setter for each field in one fixed order, so a single
 * method defines the layout for both reading and writing; the wrapper decides which side is used.
 * Each property setter goes through SetProperty, which raises change notification under the
 * property's name. Device listens for those changes and queues the packet to be sent.
 */
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.Pump
{
    class ConfigPacket : NotifyPropertyChanged, IPacket, IBinarySerializable
    {
        #region SaveSettings
        public const string SaveSettingsPropertyName = "SaveSettings";
        private byte _saveSettings;
        #endregion

        #region SleepModeFlow
        public const string SleepModeFlowPropertyName = "SleepModeFlow";
        private ushort _sleepModeFlow;
        #endregion

        private double _maxPressure;
        private double _minPressure;
        private double _rinseInterval;
        private byte _defaultSwitchI;
        private byte _defaultSwitchII;
        private byte _defaultMarkOut;
        #region SleepModeTime
        public const string SleepModeTimePropertyName = "SleepModeTime";
        private double _sleepModeTime;
        #endregion

        /// <summary>
        /// Type code returned through the explicit IPacket.Id implementation, so the packet exposes
        /// no public Id property.
        /// </summary>
        private const byte Id = 0x2;

        /// <summary>
        /// The call order here is the wire layout: the two pressures and the rinse interval, the
        /// three default bytes, sleep time and sleep flow, two skipped positions, then the save
        /// flag. Reordering or dropping any call, including the Skip, shifts every field after it.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            // Pressures, rinse interval and sleep time travel as integers in hundredths, so a
            // MaxPressure of 5.5 is handed to the wrapper as 550.
            wrapper.AsUInt16(() => MaxPressure * 100, d => MaxPressure = d / 100);
            wrapper.AsUInt16(() => MinPressure * 100, d => MinPressure = d / 100);
            wrapper.AsUInt16(() => RinseInterval * 100, d => RinseInterval = d / 100);
            wrapper.AsByte(() => DefaultSwitchI, b => DefaultSwitchI = b);
            wrapper.AsByte(() => DefaultSwitchII, b => DefaultSwitchII = b);
            wrapper.AsByte(() => DefaultMarkOut, b => DefaultMarkOut = b);
            wrapper.AsUInt32(() => SleepModeTime * 100, d => SleepModeTime = d/100);
            // SleepModeFlow is already an integer and goes through unscaled.
            wrapper.AsUInt16(() => SleepModeFlow, d => SleepModeFlow = d);
            wrapper.Skip(2);
            wrapper.AsByte(() => SaveSettings, b => SaveSettings = b);
        }

        [ConfigParameter]
        public double MaxPressure
        {
            get { return _maxPressure; }
            set { SetProperty(ref _maxPressure, value, "MaxPressure"); }
        }

        [ConfigParameter]
        public double MinPressure
        {
            get { return _minPressure; }
            set { SetProperty(ref _minPressure, value, "MinPressure"); }
        }

        [ConfigParameter]
        public double RinseInterval
        {
            get { return _rinseInterval; }
            set { SetProperty(ref _rinseInterval, value, "RinseInterval"); }
        }

        [ConfigParameter]
        public byte DefaultSwitchI
        {
            get { return _defaultSwitchI; }
            set { SetProperty(ref _defaultSwitchI, value, "DefaultSwitchI"); }
        }

        [ConfigParameter]
        public byte DefaultSwitchII
        {
            get { return _defaultSwitchII; }
            set { SetProperty(ref _defaultSwitchII, value, "DefaultSwitchII"); }
        }

        [ConfigParameter]
        public byte DefaultMarkOut
        {
            get { return _defaultMarkOut; }
            set { SetProperty(ref _defaultMarkOut, value, "DefaultMarkOut"); }
        }

        [ConfigParameter]
        public double SleepModeTime
        {
            get { return _sleepModeTime; }
            // Uses the public name constant, so code that watches these notifications can compare
            // against SleepModeTimePropertyName instead of a literal.
            set { SetProperty(ref _sleepModeTime, value, SleepModeTimePropertyName); }
        }

        [ConfigParameter]
        public ushort SleepModeFlow
        {
            get { return _sleepModeFlow; }
            set { SetProperty(ref _sleepModeFlow, value, SleepModeFlowPropertyName); }
        }

        [ConfigParameter]
        public byte SaveSettings
        {
            get { return _saveSettings; }
            set { SetProperty(ref _saveSettings, value, SaveSettingsPropertyName); }
        }

        [IgnoreParameter]
        byte IPacket.Id
        {
            get { return Id; }
        }
    }
}
