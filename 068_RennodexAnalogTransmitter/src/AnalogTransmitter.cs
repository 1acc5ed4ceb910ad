/*
 * Root settings object that holds the configured devices. Initialize starts the data providers of
 * the output channels of every AnalogDevice in it.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Rennodex.AnalogTransmitter
{
    [Serializable]
    public class AnalogTransmitter : INotifyPropertyChanged
    {
        private readonly ObservableCollection<DeviceBase> _devices = new ObservableCollection<DeviceBase>();

        internal AnalogTransmitter()
        {
        }

        public ObservableCollection<DeviceBase> Devices => _devices;

        internal void Initialize()
        {
            // Only channels of AnalogDevice instances are considered. Other device types, and
            // channels without a provider, are skipped.
            var providers = this.Devices.OfType<AnalogDevice>()
                              .SelectMany((analogDevice) => analogDevice.Channels)
                              .Where((ch) => ch.Provider != null);
            foreach (var outputChannel in providers)
            {
                outputChannel.Provider.Initialize();
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
