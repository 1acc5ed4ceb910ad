/*
 * Wraps a plugin-supplied remote device so it can be configured and stored. Assigning Id looks up
 * the plugin and attaches its device; the other settings read from and write to that device and
 * its connection. Members marked XmlIgnore or NonSerialized are not persisted, so after
 * deserialization the device exists only because the Id setter recreated it. Command changes on
 * the device's parameters are re-raised from the wrapper.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Xml.Serialization;
using Rennodex.Panel.CommonPM3;
using Rennodex.VirtualChromatograph.Common;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.Common.Interfaces;

namespace Rennodex.VirtualChromatograph.Wrappers
{
    [Serializable]
    public class LcDeviceWrapper : NotifyPropertyChanged
    {
        [NonSerialized]
        private ILcRemoteDevice _lcDevice;

        private int _index;
        private string _id;
        private LcDeviceClass _deviceClass;
        private bool _isEnabled = true;
        
        [XmlIgnore]
        public ILcRemoteDevice LcDevice
        {
            get { return _lcDevice; }
            // Unsubscribes from the previous device before switching, so a replaced device no
            // longer forwards commands. The new device's Parameters is used immediately, so a
            // device must be supplied.
            private set
            {
                if (_lcDevice != null)
                {
                        _lcDevice.Parameters.CommandChanged -= DeviceCommandChanged;
                }
                SetProperty(ref _lcDevice, value);
                _lcDevice.Parameters.CommandChanged += DeviceCommandChanged;
            }
        }

        private void DeviceCommandChanged(object sender, Command command)
        {
            // RaiseCommandChanged passes the wrapper, not the original sender, as the event
            // source.
            RaiseCommandChanged(sender, command); 
        }

        public string Id
        {
            get { return _id; }
            set
            {
                SetProperty(ref _id, value);
                // An Id with no matching plugin keeps the previous device and DeviceClass.
                var plugin = DevicePluginManager.Instance.GetPluginById(value);
                if (plugin == null) return;
                var device = plugin.GetDevice();
                LcDevice = device;
                DeviceClass = plugin.DeviceClass;
            }
        }

        [XmlIgnore]
        public LcDeviceClass DeviceClass
        {
            get { return _deviceClass; }
            private set { SetProperty(ref _deviceClass, value); }
        }

        public int Index
        {
            // The getter reads through to the device, so _index only mirrors the last accepted
            // value. With no device attached, the getter returns 0 and sets are dropped, which is
            // why Id has to be assigned before Index.
            get { return _lcDevice != null ? _lcDevice.Parameters.DeviceNumber : 0; }
            set
            {
                if (_lcDevice == null) return;
                _lcDevice.Parameters.DeviceNumber = value;
                SetProperty(ref _index, value);
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetProperty(ref _isEnabled, value); }
        }

        [XmlIgnore]
        public ILcConnection Connection
        {
            get
            {
                return _lcDevice == null
                    ? null
                    : _lcDevice.Connection;
            }
        }

        /// <summary>
        /// The connection properties fall back when the connection is not of the matching kind: ""
        /// for the serial port, 0 for the IP port, SerialBaudRate.Бод115200 for the baud rate and
        /// null for Ip.
        /// </summary>
        public string ConnectionSerialPort
        {
            get
            {
                var conn = Connection as ILcSerialConnection;
                return conn != null ? conn.Port : "";
            }
            set
            {
                // PropertyChanged is raised even when there is no serial connection to update.
                // ConnectionIpPort does the same, while ConnectionBaudRate returns before raising
                // it.
                var conn = Connection as ILcSerialConnection;
                if (conn != null) conn.Port = value;
                RaisePropertyChanged("ConnectionSerialPort");
            }
        }

        public int ConnectionIpPort
        {
            get
            {
                var conn = Connection as ILcTcpConnection;
                return conn == null ? 0 : conn.Port;
            }
            set
            {
                var conn = Connection as ILcTcpConnection;
                if (conn != null) conn.Port = value;
                RaisePropertyChanged("ConnectionIpPort");
            }
        }

        public SerialBaudRate ConnectionBaudRate
        {
            get
            {return  Connection is ILcSerialConnection ? ((ILcSerialConnection)Connection).BaudRate : SerialBaudRate.Бод115200;}
            set
            {
                var conn = Connection as ILcSerialConnection;
                if (conn == null) return;
                conn.BaudRate = value;
                RaisePropertyChanged("ConnectionBaudRate");
            }
        }

        public string Ip
        {
            get { return Connection is ILcTcpConnection ? ((ILcTcpConnection)Connection).Ip.ToString() : null; }
            set
            {
                var conn = Connection as ILcTcpConnection;
                if (conn == null) return;
                IPAddress ip;
                // Text that IPAddress.TryParse rejects, such as "abc", is ignored, and this setter
                // raises no PropertyChanged.
                if (IPAddress.TryParse(value, out ip)) conn.Ip = ip;
            }
        }

        public event PropertyChangedEventHandler ParameterChanged;

        protected virtual void RaiseParameterChanged(PropertyChangedEventArgs e)
        {
            if (ParameterChanged != null) ParameterChanged(this, e);
        }

        public event CommandChangedEventHandler CommandChanged;

        protected virtual void RaiseCommandChanged(object sender, Command command)
        {
            if (CommandChanged != null) CommandChanged(this, command);
        }
    }
}
