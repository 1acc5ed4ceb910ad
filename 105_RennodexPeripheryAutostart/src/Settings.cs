/*
 * Keeps per-device settings. Start channel, volume and work mode live in an InternalSettings
 * instance that is read and written as JSON through ModeState. AnalysisTime is stored on this
 * object. The forwarding properties raise their own change notifications, because changes on the
 * inner instance are raised on that instance and not here.
 */
using System.Xml.Serialization;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Peripheral.Common;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Periphery.Autostart
{
    internal class Settings : NotifyPropertyChanged, IPeripheralSettings
    {
        private double _analysisTime;

        #region PROPERTIES

        public string VolumePropertyName = "Volume";
        public string AnalysisTimePropertyName = "AnalysisTime";
        public string InternalSettingsPropertyName = "InternalSettings";

        private InternalSettings _internalSettings = new InternalSettings();

        #endregion

        public Settings(IPeripheralDevice device)
        {
            Device = device;
        }

        public string ModeState
        {
            // Serializes whatever InternalSettings currently holds.
            get { return InternalSettings.JsonSerializeToString(); }
            set
            {
                try
                {
                    // A null result or any exception replaces the state with fresh defaults
                    // (channel 0, volume 1, Autostart), so invalid JSON is dropped without an
                    // error.
                    InternalSettings = value.JsonDeserializeFromString<InternalSettings>() ?? new InternalSettings();
                }
                catch
                {
                    InternalSettings = new InternalSettings();
                }

                // Raised after the InternalSettings setter has already raised its own
                // notification.
                RaisePropertyChanged();
            }
        }

        public string AnalysisState { get; set; }

        public IPeripheralDevice Device { get; private set; }

        public int StartChannel
        {
            get { return InternalSettings.StartChannel; }
            set
            {
                // Writes through to the inner object, then raises StartChannel on this object as
                // well.
                InternalSettings.StartChannel = value;
                RaisePropertyChanged("StartChannel");
            }
        }

        /// <summary>
        /// Excluded from XML serialization.
        /// </summary>
        [XmlIgnore]
        public int VialNumber { get; set; }

        public double Volume
        {
            get { return InternalSettings.Volume; }
            set
            {
                // The inner setter may replace the value with 1, so the value read back can differ
                // from the one assigned.
                InternalSettings.Volume = value;
                RaisePropertyChanged(VolumePropertyName);
            }
        }

        public double AnalysisTime
        {
            get { return _analysisTime; }
            set { SetProperty(ref _analysisTime, value, AnalysisTimePropertyName); }
        }

        public InternalSettings InternalSettings
        {
            get { return _internalSettings; }
            set { SetProperty(ref _internalSettings, value, InternalSettingsPropertyName); }
        }
    }
}
