/*
 * Presents the TCP connections of several single-pump devices as one connection. The constructor
 * collects each device's connection and subscribes to its Connected and Disconnected events. Open,
 * Close and Port are passed on to every inner connection. IsConnected is true only while all inner
 * connections are connected, and the inner events are turned into group-level events and
 * property-change notices.
 */
using System;
using System.Linq;
using System.Net;
using Rennodex.Panel.Common.Helpers;
using Rennodex.VirtualChromatograph.Common.Interfaces;

namespace Rennodex.VirtualChromatograph.Rennodex.MultiplePump
{
    class Connection : NotifyPropertyChanged, ILcTcpConnection
    {
        private readonly ILcTcpConnection[] _connections;

        public Connection(SinglePumpDevice[] devices)
        {
            // Devices whose Connection is not an ILcTcpConnection are silently dropped, so the
            // array can be shorter than the device list.
            _connections = devices.Select(d => d.Connection).OfType<ILcTcpConnection>().ToArray();
            _connections.ProcessAll(c => c.Connected += OnInnerConnectionConnected);
            _connections.ProcessAll(c => c.Disconnected += OnInnerConnectionDisconnected);
        }

        private void OnInnerConnectionDisconnected(object sender, EventArgs e)
        {
            // The inner connection has just dropped, so the group is not fully connected and
            // Disconnected is raised for each inner disconnect.
            if (!IsConnected)
            {
                Disconnected?.Invoke(this, System.EventArgs.Empty);
            }

            RaisePropertyChanged(nameof(IsConnected));
        }

        private void OnInnerConnectionConnected(object sender, EventArgs e)
        {
            // Connected is raised only by the inner connection that completes the set, once all of
            // them report connected.
            if (IsConnected)
            {
                Connected?.Invoke(this, System.EventArgs.Empty);
            }

            RaisePropertyChanged(nameof(IsConnected));
        }

        public bool Open()
        {
            _connections.ProcessAll(c => c.Open());
            // Returns true no matter what the inner Open calls did.
            return true;
        }


        public bool IsConnected => _connections.All(c => c.IsConnected);

        public void Close()
        {
            _connections.ProcessAll(c => c.Close());
        }

        public event EventHandler Connected;


        public event EventHandler Disconnected;

        public IPAddress Ip
        {
            // Reads only the first connection and throws if there are none.
            get { return _connections.First().Ip; }
            set
            {
                for (int i = 0; i < _connections.Length; ++i)
                {
                    byte[] ip = value.GetAddressBytes();
                    ip[3] = (byte) (ip[3] +i);
                    _connections[i].Ip = new IPAddress( ip);
                }
            }
        }

        public int Port
        {
            get { return _connections.First().Port; }
            set { _connections.ProcessAll(c => c.Port = value); }
        }
    }
}
