/*
 * Carries six integer readings about the device: type, software version, error, board version,
 * status and stage. Each reading raises PropertyChanged when set. Serialize exchanges only type,
 * software version and board version with the StreamWrapper, in that order; error, status and
 * stage change only through their properties.
 */
using System;
using System.ComponentModel;
using Rennodex.VirtualChromatograph.Rennodex.LiquidAutoSampler.LASDataManager.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.LiquidAutoSampler.LASDataManager.LASData
{
    [Serializable]
    public class LASInitialization : ILasInitialization
    {
        private int _deviceType;
        private int _deviceSoftVersion;
        private int _deviceError;
        private int _deviceBoardVersion;
        private int _deviceStatus;
        private int _deviceStage;

        public int DeviceType
        {
            get => _deviceType;
            set
            {
                _deviceType = value;
                OnPropertyChanged("DeviceType");
            }
        }

        public int DeviceSoftVersion
        {
            get => _deviceSoftVersion;
            set
            {
                _deviceSoftVersion = value;
                OnPropertyChanged("DeviceSoftVersion");
            }
        }

        /// <summary>
        /// NonSerialized on the backing field keeps subscribers out of serialized copies.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the delegate to a local before invoking it; with no subscribers nothing is
        /// raised. It is virtual, so a subclass can add work on each change.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public int DeviceError
        {
            get => _deviceError;
            set
            {
                _deviceError = value;
                OnPropertyChanged("DeviceError");
            }
        }

        public int DeviceBoardVersion
        {
            get => _deviceBoardVersion;
            set
            {
                _deviceBoardVersion = value;
                OnPropertyChanged("DeviceBoardVersion");
            }
        }

        public int DeviceStatus
        {
            get => _deviceStatus;
            set
            {
                _deviceStatus = value;
                OnPropertyChanged("DeviceStatus");
            }
        }

        public int DeviceStage
        {
            get => _deviceStage;
            set
            {
                _deviceStage = value;
                OnPropertyChanged("DeviceStage");
            }
        }

        /// <summary>
        /// The three int properties go through AsUInt32 calls. Their order (type, software version,
        /// board version) is the stream layout, and changing it shifts the values after it.
        /// </summary>
        public void Serialize(StreamWrapper stream)
        {
            stream.AsUInt32(() => DeviceType, val => DeviceType = val);
            stream.AsUInt32(() => DeviceSoftVersion, val => DeviceSoftVersion = val);
            stream.AsUInt32(() => DeviceBoardVersion, val => DeviceBoardVersion = val);
        }
    }
}
