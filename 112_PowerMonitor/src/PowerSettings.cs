/*
 * Settings that PowerServer saves to PowerSettings.xml and returns to clients. Each setter goes
 * through SetProperty with its name constant so changes are announced. The defaults are shutdown
 * after 2 minutes offline, the Standard device and COM port 1.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;

namespace PowerMonitor
{
    public class PowerSettings:NotifyPropertyChanged
    {
        public static string ShutdownTimeOutPropertyName = "ShutdownTimeOut";

        private double _shutdownTimeOut = 2;

        public const string DeviceTypePropertyName = "DeviceType";
        private PowerDeviceType _deviceType;

        public const string ConnectionParametersPropertyName = "ConnectionParameters";

        /// <summary>
        /// Measured in minutes, compared with the stopwatch's TotalMinutes.
        /// </summary>
        public double ShutdownTimeOut
        {
            get => _shutdownTimeOut;
            set => SetProperty(ref _shutdownTimeOut, value, ShutdownTimeOutPropertyName);
        }

        public PowerDeviceType DeviceType
        {
            get => _deviceType;
            set => SetProperty(ref _deviceType, value, DeviceTypePropertyName);
        }

        private ConnectionParameters _connectionParameters = new ConnectionParameters()
        {
            ConnectionType = ConnectionType.Com,
            ComPort = 1
        };

        /// <summary>
        /// PowerServer reads only ComPort from this, to build the port name.
        /// </summary>
        public ConnectionParameters ConnectionParameters
        {
            get => _connectionParameters;
            set => SetProperty(ref _connectionParameters, value , ConnectionParametersPropertyName);
        }
    }

    /// <summary>
    /// Standard reads only the Windows power status. Ippon also polls the UPS over the serial port.
    /// </summary>
    public enum PowerDeviceType
    {
        Standard,
        Ippon
    }

}
