/*
 * Holds the pump's configuration values and maps them to and from a packet body through one
 * Serialize routine that a Wrapper drives in either direction. Each property raises change
 * notification through SetProperty. The fixed order of the Wrapper calls in Serialize decides
 * where each value sits in the body. Fractional values travel as integers scaled by 100, and the
 * explicit IPacket.Id supplies the packet identifier.
 */
namespace Rennodex.Panel.HPLC.Rennodex.Pump
{
    using global::Rennodex.Panel.Common.Helpers;
    using global::Rennodex.Panel.Common.ParamsModelPresenter;
    using global::Rennodex.Panel.HPLC.Rennodex.Helpers;
    using Wrapper = global::Rennodex.Panel.HPLC.Rennodex.Helpers.Wrapper;

    public class ConfigPacket : NotifyPropertyChanged, IPacket
    {
        /// <summary>
        /// Identifier 2 is exposed only through the explicit IPacket.Id, so code reaches it through
        /// an IPacket reference, not through ConfigPacket itself.
        /// </summary>
        private const byte Id = 2;
        private double _maxPressure;
        private double _minPressure;
        private double _rinseInterval;
        private byte _defaultSwitchI;
        private byte _defaultSwitchII;
        private byte _defaultMarkOut;

        /// <summary>
        /// These constants equal the property names, so other code can match PropertyChanged
        /// notifications without hard-coded strings.
        /// </summary>
        public const string SleepModeTimePropertyName = nameof(SleepModeTime);
        private double _sleepModeTime;

        public const string SleepModeFlowPropertyName = nameof(SleepModeFlow);
        private ushort _sleepModeFlow;

        public const string SaveSettingsPropertyName = nameof(SaveSettings);
        private byte _saveSettings;

        [AssignedParameter]
        public double MaxPressure { get => _maxPressure; set => SetProperty(ref _maxPressure, value); }

        [AssignedParameter]
        public double MinPressure { get => _minPressure; set => SetProperty(ref _minPressure, value); }

        [AssignedParameter]
        public double RinseInterval { get => _rinseInterval; set => SetProperty(ref _rinseInterval, value); }

        [AssignedParameter]
        public byte DefaultSwitchI { get => _defaultSwitchI; set => SetProperty(ref _defaultSwitchI, value); }

        [AssignedParameter]
        public byte DefaultSwitchII { get => _defaultSwitchII; set => SetProperty(ref _defaultSwitchII, value); }

        [AssignedParameter]
        public byte DefaultMarkOut { get => _defaultMarkOut; set => SetProperty(ref _defaultMarkOut, value); }

        [AssignedParameter]
        public double SleepModeTime { get => _sleepModeTime; set => SetProperty(ref _sleepModeTime, value); }

        [AssignedParameter]
        public ushort SleepModeFlow { get => _sleepModeFlow; set => SetProperty(ref _sleepModeFlow, value); }

        [AssignedParameter]
        public byte SaveSettings { get => _saveSettings; set => SetProperty(ref _saveSettings, value); }

        [IgnoreParameter]
        byte IPacket.Id => Id;

        public void Serialize(Wrapper wrapper)
        {
            // Pressures are multiplied by 100 on the way out and divided by 100 on the way in, so
            // 12.34 becomes 1234. A pressure must stay within 0 to 655.35 for its scaled form to
            // fit a UInt16.
            wrapper.AsUInt16
            (
                () => MaxPressure * 100.0,
                d => MaxPressure = d / 100.0
            );

            wrapper.AsUInt16
            (
                () => MinPressure * 100.0,
                d => MinPressure = d / 100.0
            );

            wrapper.AsUInt16
            (
                () => RinseInterval * 100.0,
                d => RinseInterval = d / 100.0
            );

            wrapper.AsByte
            (
                () => DefaultSwitchI,
                b => DefaultSwitchI = b
            );

            wrapper.AsByte
            (
                () => DefaultSwitchII,
                b => DefaultSwitchII = b
            );

            wrapper.AsByte
            (
                () => DefaultMarkOut,
                b => DefaultMarkOut = b
            );

            // SleepModeTime keeps the hundredths scaling but uses a four-byte field, so 3600.5 is
            // carried as 360050.
            wrapper.AsUInt32
            (
                () => SleepModeTime * 100.0,
                d => SleepModeTime = d / 100.0
            );

            // SleepModeFlow is carried as its raw ushort, with no scaling.
            wrapper.AsUInt16
            (
                () => SleepModeFlow,
                d => SleepModeFlow = d
            );

            // Skip(2) leaves a gap before SaveSettings. Dropping or moving it would put
            // SaveSettings at the wrong position in the body.
            wrapper.Skip(2);

            wrapper.AsByte
            (
                () => SaveSettings,
                b => SaveSettings = b
            );
        }
    }
}
