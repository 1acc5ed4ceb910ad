/*
 * Holds the client-side power-management settings, with a notification for each property change.
 * The defaults are Percentage 100, ShutdownTimeOut 2.0, a COM connection on COM1 and the first
 * PowerDeviceType value. Per-property notifications fire on assignment, but Changed fires only
 * when a caller invokes RaiseChanged. That lets a batch of edits be reported as one change.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.PowerTools.Model
{
    public class PowerSettings : NotifyPropertyChanged
    {
        public event System.Action<PowerSettings> Changed;
        private const string PercentagePropertyName = "Percentage";
        private bool _isEnabled;
        private const string IsEnabledPropertyName = "IsEnabled";
        private const string DeviceTypePropertyName = "DeviceType";
        private PowerDeviceType _deviceType;
        private const string ConnectionParametersPropertyName = "ConnectionParameters";
        
        private static string ShutdownTimeOutPropertyName = "ShutdownTimeOut";
        private double _shutdownTimeOut = 2.0;
        public double ShutdownTimeOut
        {
            get => _shutdownTimeOut;
            set => SetProperty(ref _shutdownTimeOut, value, ShutdownTimeOutPropertyName);
        }

        private byte _percentage = 100;
        public byte Percentage
        {
            get => _percentage;
            set => SetProperty(ref _percentage, value, PercentagePropertyName);
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value, IsEnabledPropertyName);
        }

        public PowerDeviceType DeviceType
        {
            get => _deviceType;
            set => SetProperty(ref _deviceType, value, DeviceTypePropertyName);
        }

        /// <summary>
        /// A plain auto-property, so assigning it raises no notification.
        /// </summary>
        public string UpsFileName { get; set; } = "/dev/usb/hiddev0";
        
        private ConnectionParameters _connectionParameters = new ConnectionParameters
        {
            ConnectionType = ConnectionType.COM,
            ComPortName = "COM1"
        };
        public ConnectionParameters ConnectionParameters
        {
            get => _connectionParameters;
            // Raises the notification on every assignment without comparing values. Changing
            // ComPortName inside the existing object raises nothing here.
            set
            {
                _connectionParameters = value;
                RaisePropertyChanged(ConnectionParametersPropertyName);
            }
        }

        public void RaiseChanged()
        {
            Changed?.Invoke(this);
        }
    }
}
