using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.PM2.Model
{
    /// <summary>
    /// The temperature module: its firmware version (versions packet index 0x20) and the ambient
    /// pressure the gas calculation and the pressure sensor use. EnvironmentPressureCorrected adds the
    /// pressure sensor offset of the config packet, as the chromatograph's PressureSensorOffset shows it.
    /// </summary>
    internal class TemperatureModule : NotifyPropertyChanged, IDisposable
    {
        private const byte VersionIndex = 0x20;
        private const double StandardPressure = 101.3;

        private readonly VersionsPacket _versionsPacket;
        private readonly ConfigPacket _configPacket;
        private string _version;
        private double _environmentPressure = StandardPressure;

        public TemperatureModule(VersionsPacket versionsPacket, ConfigPacket configPacket)
        {
            _versionsPacket = versionsPacket;
            _configPacket = configPacket;
            _versionsPacket.Updated += VersionsPacketUpdated;
            _configPacket.Updated += ConfigPacketUpdated;
        }

        public event Action<TemperatureModule> Updated;

        public string Version
        {
            get => _version;
            set => SetProperty(ref _version, value);
        }

        /// <summary>
        /// Ambient pressure, kPa.
        /// </summary>
        public double EnvironmentPressure
        {
            get => _environmentPressure;
            set
            {
                if (SetProperty(ref _environmentPressure, value, nameof(EnvironmentPressure), nameof(EnvironmentPressureCorrected)))
                {
                    Updated?.Invoke(this);
                }
            }
        }

        public double EnvironmentPressureCorrected => EnvironmentPressure + _configPacket.PressureSensorOffset;

        private void VersionsPacketUpdated(object sender, EventArgs e)
        {
            if (_versionsPacket.Index != VersionIndex)
                return;
            Version = new string(_versionsPacket.Version.SkipWhile(c => c != 'v').ToArray());
        }

        private void ConfigPacketUpdated(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(EnvironmentPressureCorrected));
        }

        public void Dispose()
        {
            _versionsPacket.Updated -= VersionsPacketUpdated;
            _configPacket.Updated -= ConfigPacketUpdated;
        }
    }
}
