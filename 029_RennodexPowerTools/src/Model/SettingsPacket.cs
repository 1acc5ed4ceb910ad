/*
 * Defines packet Id 3, which carries the power settings in a fixed field order. The fields are the
 * enabled flag as one byte, the percentage byte, the shutdown timeout as a double, the device type
 * as a byte, a 32-bit port-name length, and then the port name itself. Only ComPortName from
 * ConnectionParameters travels on the wire. The connection type and any other parameters stay
 * local.
 */
using System;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.PowerTools.Model
{
    public class SettingsPacket : NotifyPropertyChanged, IPacket<byte>
    {
        public byte Id { get; } = 3;

        public void Serialize(Wrapper wrapper)
        {
            // Writes 1 or 0. When reading, any nonzero byte counts as enabled.
            wrapper.AsByte(() => IsEnabled? 1 : 0, b => IsEnabled = b > 0);
            wrapper.AsByte(() => Percentage, b => Percentage = b);    
            wrapper.AsDouble(() => ShutdownTimeOut, d => ShutdownTimeOut = d);
            // The enum is cast to a byte both ways without range checks, so a byte with no
            // matching member still becomes a PowerDeviceType value.
            wrapper.AsByte(() => (byte)DeviceType, b => DeviceType = (PowerDeviceType)b);
            
            // A null port name counts as length 0 and is written as an empty string. For "COM1"
            // the length 4 is written, followed by four characters.
            var portNameLength = ConnectionParameters.ComPortName?.Length ?? 0;
            // When the setter runs during a read, it replaces this local length. The next call
            // then uses the length taken from the stream as the string length.
            wrapper.AsInt32(() => portNameLength, i => portNameLength = i);
            wrapper.AsString(portNameLength, () => ConnectionParameters.ComPortName ?? "", s => ConnectionParameters.ComPortName = s);
        }

        public byte MaxLength => this.Length();
        public event EventHandler Updated;
        
        public static string ShutdownTimeOutPropertyName = "ShutdownTimeOut";
        private double _shutdownTimeOut = 2.0;
        public double ShutdownTimeOut
        {
            get => _shutdownTimeOut;
            set => SetProperty(ref _shutdownTimeOut, value, ShutdownTimeOutPropertyName);
        }

        public const string PercentagePropertyName = "Percentage";
        private byte _percentage = 100;
        public byte Percentage
        {
            get => _percentage;
            set => SetProperty(ref _percentage, value, PercentagePropertyName);
        }

        private const string IsEnabledPropertyName = "IsEnabled";
        private bool _isEnabled;
        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value, IsEnabledPropertyName);
        }

        public const string DeviceTypePropertyName = "DeviceType";
        private PowerDeviceType _deviceType;
        public PowerDeviceType DeviceType
        {
            get => _deviceType;
            set => SetProperty(ref _deviceType, value, DeviceTypePropertyName);
        }

        public const string ConnectionParametersPropertyName = "ConnectionParameters";
        private ConnectionParameters _connectionParameters = new ConnectionParameters
        {
            ConnectionType = ConnectionType.COM,
            ComPortName = "COM1"
        };
        public ConnectionParameters ConnectionParameters
        {
            get => _connectionParameters;
            set => SetProperty(ref _connectionParameters, value, ConnectionParametersPropertyName);
        }
    }
}
