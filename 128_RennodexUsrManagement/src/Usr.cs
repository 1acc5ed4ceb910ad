/*
 * Observable description of one discovered device, filled by ToUsr from a configuration reply. It
 * holds the static IP, the module name without NUL characters, the hex MAC text and a port. Each
 * setter raises a change notification through SetProperty.
 */
using System.Collections.Concurrent;
using System.Net;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.UsrManagement
{
    public class Usr : NotifyPropertyChanged
    {
        public static string IpAddressPropertyName = nameof(IpAddress);
        private IPAddress _ipAddress;
        public IPAddress IpAddress
        {
            get { return _ipAddress; }
            set { SetProperty(ref _ipAddress, value, IpAddressPropertyName); }
        }

        public static string NamePropertyName = nameof(Name);
        private string _name;
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value, NamePropertyName); }
        }

        /// <summary>
        /// MacAddress holds the hex text built from the config packet, one "X2" group per byte.
        /// </summary>
        private string _macAddress;
        public string MacAddress
        {
            get { return _macAddress; }
            set { SetProperty(ref _macAddress, value); }
        }

        public const string PortPropertyName = nameof(Port);
        private int _port;
        /// <summary>
        /// Taken from the configuration's telnet local port and widened from ushort, so it ranges
        /// from 0 to 65535.
        /// </summary>
        public int Port
        {
            get { return _port; }
            set { SetProperty(ref _port, value, PortPropertyName); }
        }
    }
}
