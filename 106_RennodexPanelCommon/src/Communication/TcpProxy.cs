/*
 * Relays bytes between the local clients accepted by Server and one remote connection made through
 * ClientTcp. The constructor subscribes the virtual handlers to both sides' events, so a subclass
 * changes the relay by overriding those handlers. Data from the remote side goes to Server.Write,
 * and data from any local client goes to Client.Write. Each of these paths refreshes a one-minute
 * timer through Alive. The local Server is opened only when the remote Client reports Connected,
 * and it is closed when the remote side disconnects. Open starts with the remote connection; Close
 * shuts both sides and stops the timer.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel.Common.Communication
{
    public class TcpProxy
    {
        private readonly EndPoint _localEndPoint;
        private readonly EndPoint _remoteEndPoint;
        /// <summary>
        /// 60000 ms. This name hides System.Threading.Timeout inside the class, which is why Close
        /// spells that type out in full.
        /// </summary>
        private static readonly int Timeout = (int) TimeSpan.FromMinutes(1).TotalMilliseconds;

        public readonly ClientTcp Client;
        public readonly Server Server;
        
        private readonly Timer _isAliveTimer;

        public TcpProxy(IPEndPoint localEndPoint, IPEndPoint remoteEndPoint, int maxClientsCount)
        {
            _localEndPoint = localEndPoint;
            _remoteEndPoint = remoteEndPoint;

            Server = new Server()
                {
                    Ip = localEndPoint.Address,
                    Port = localEndPoint.Port,
                    MaxClientsCount = maxClientsCount
                };            
            // The constructor's callback argument is a no-op here.
            Client = new ClientTcp(client => { })
                {
                    Ip = remoteEndPoint.Address,
                    Port = remoteEndPoint.Port
                }
                ;

            Server.DataReceived += ServerDataReceived;
            Client.DataReceived1 += ClientDataReceived;
            Client.Connected += ClientConnected;
            Client.Disconnected += ClientDisconnected;

            Server.OnClientDisconnected += ServerClientDisconnected;
            Server.OnClientConnected += ServerClientConnected;

            // The callback is empty; the timer is armed only through Alive.
            _isAliveTimer = new Timer(state => { });
        }

        protected virtual void ServerClientConnected(object sender, ClientStream clientstream)
        {
        }

        protected virtual void ClientDisconnected(object sender, EventArgs e)
        {
            Server.Close();
        }

        protected virtual void ClientConnected(object sender, EventArgs e)
        {
            // Closing before opening restarts the local listener on every remote reconnect.
            Server.Close();
            Server.Open();
        }

        protected virtual void ServerClientDisconnected(object sender, ClientStream clientstream)
        {
        }

        protected virtual void ClientDataReceived(ArraySegment<byte> data)
        {
            Alive();
            Server.Write(data);
        }

        protected virtual void ServerDataReceived(ArraySegment<byte> data, ClientStream clientStream)
        {
            Alive();
            Client.Write(data);
        }        

        public void Open()
        {
            // The timer is armed before connecting, and IsAlive is set only after Client.Open
            // returns.
            Alive();
            Client.Open();
            IsAlive = true;
        }

        public void Close()
        {
            Server.Close();
            Client.Close();
            // The timer is only stopped, so calling Open after Close can rearm it through Alive.
            _isAliveTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            IsAlive = false;
        }

        protected void Alive()
        {
            // A due time of 60000 ms with period 0 makes a one-shot timer, so each call moves the
            // deadline one minute further out.
            _isAliveTimer.Change(Timeout, 0);
        }

        public bool IsAlive { get; private set; }  
    }  
}
