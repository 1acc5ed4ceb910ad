/*
 * Keeps one TCP connection to Ip:Port and delivers what arrives on it. Connect waits up to 3
 * seconds for the socket. On success it stores the client with SetLink, runs the onConnected
 * callback and raises Connected, then starts a background thread. That thread raises each received
 * chunk as data until the peer closes or the stream fails, then passes the same client to Drop.
 * Write sends through whatever link is current, inside WriteTo.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel.Common.Communication
{
    /// <summary>
    /// TCP link to Ip:Port.
    /// </summary>
    public class ClientTcp : Client
    {
        /// <summary>
        /// Milliseconds Connect waits for ConnectAsync before giving up.
        /// </summary>
        private const int ConnectTimeout = 3000;

        private readonly Action<Client> _onConnected;

        /// <summary>
        /// onConnected is called each time the link comes up, before Connected is raised.
        /// </summary>
        public ClientTcp(Action<Client> onConnected)
        {
            _onConnected = onConnected;
        }

        public IPAddress Ip { get; set; } = IPAddress.Loopback;

        public int Port { get; set; }

        /// <summary>
        /// False while no TcpClient link is set, otherwise the socket's own Connected flag.
        /// </summary>
        public override bool IsConnected => GetLink<TcpClient>()?.Connected == true;

        protected override bool Connect()
        {
            var tcpClient = new TcpClient();
            try
            {
                // Wait returns false when 3000 ms pass first; a failed connect throws an
                // AggregateException, which the catch unwraps with GetBaseException for the log.
                if (!tcpClient.ConnectAsync(Ip, Port).Wait(ConnectTimeout) || !tcpClient.Connected)
                {
                    tcpClient.Dispose();
                    return false;
                }
            }
            catch (Exception e)
            {
                tcpClient.Dispose();
                EventsLogger.Debug(this, $"No connection to {this}: {e.GetBaseException().Message}");
                return false;
            }

            // The link is set before the callback and Connected, so handlers can already Write;
            // reading starts last, so no data is raised before Connected.
            SetLink(tcpClient);
            _onConnected?.Invoke(this);
            RaiseConnected();
            new Thread(() => ReadWork(tcpClient)) { IsBackground = true, Name = "ClientTcp " + this }.Start();
            return true;
        }

        private void ReadWork(TcpClient tcpClient)
        {
            // One buffer is reused for every read, so a raised segment is overwritten by the next
            // read and handlers must copy what they keep.
            var buffer = new byte[64 * 1024];
            try
            {
                var stream = tcpClient.GetStream();
                int count;
                // Read returns 0 when the peer closes, which ends the loop normally.
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    RaiseDataReceived(new ArraySegment<byte>(buffer, 0, count));
                }
            }
            catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, $"Reading from {this} failed");
            }

            // Reached after a normal end, an expected socket error or a logged failure, always
            // with the client this thread read.
            Drop(tcpClient);
        }

        public override void Write(ArraySegment<byte> data)
        {
            var tcpClient = GetLink<TcpClient>();
            // A default ArraySegment has a null Array; nothing is sent then or while no link is
            // set.
            if (tcpClient == null || data.Array == null)
            {
                return;
            }

            WriteTo(tcpClient, () => tcpClient.GetStream().Write(data.Array, data.Offset, data.Count));
        }

        public override string ToString()
        {
            return $"{Ip}:{Port}";
        }
    }
}
