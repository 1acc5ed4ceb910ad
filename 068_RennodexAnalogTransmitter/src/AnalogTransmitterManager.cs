/*
 * Lazily created single manager that owns the AnalogTransmitter settings object. The object is
 * loaded from a settings file on first access, or created empty, and SaveSettings writes it back
 * to the same path.
 */
using System.ComponentModel;
using Rennodex.AnalogTransmitter.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using System.IO;

namespace Rennodex.AnalogTransmitter
{
    public class AnalogTransmitterManager: INotifyPropertyChanged
    {
        private static AnalogTransmitterManager _instance;
        private AnalogTransmitter _analogTransmitter;

        private AnalogTransmitterManager()
        {
            // Reading the AnalogTransmitter property here loads the settings, so creating the
            // manager both loads them and initializes the channel providers.
            AnalogTransmitter.Initialize();
        }

        public static AnalogTransmitterManager Instance => _instance ?? (_instance = new AnalogTransmitterManager());

        /// <summary>
        /// If deserialization returns null, an empty transmitter is used. It is only written to
        /// disk by SaveSettings.
        /// </summary>
        public AnalogTransmitter AnalogTransmitter => _analogTransmitter ?? (_analogTransmitter = Helpers.Serializer.Deserialize<AnalogTransmitter>(TransmitterSettingsPath) ?? new AnalogTransmitter());

        public void Initialize()
        {
            AnalogTransmitter.Initialize();
        }

        public void SaveSettings()
        {
            Helpers.Serializer.Serialize(AnalogTransmitter, TransmitterSettingsPath);
        }

        /// <summary>
        /// Without data_dir the app folder is used; otherwise data_dir/AnalogTransmitter is used. A
        /// ProfileId adds a subfolder, for example data_dir/AnalogTransmitter/p1/Settings.ats. The
        /// directory is created on each read if it is missing.
        /// </summary>
        private static string TransmitterSettingsPath
        {
            get
            {
                var dataDir = CommandLine.data_dir == null
                        ? Rennodex.Panel.Common.Helpers.PathHelper.GetAppFolder()
                        : Path.Combine(CommandLine.data_dir, "AnalogTransmitter");
                var dataDirWithProfile = CommandLine.ProfileId == null ? dataDir : Path.Combine(dataDir, CommandLine.ProfileId);
                if (!Directory.Exists(dataDirWithProfile))
                {
                    Directory.CreateDirectory(dataDirWithProfile);
                }
                return Path.Combine(dataDirWithProfile, "Settings.ats");
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
