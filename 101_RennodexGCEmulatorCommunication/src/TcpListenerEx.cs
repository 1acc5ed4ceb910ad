using System.Net;
using System.Net.Sockets;

namespace Rennodex.GCEmulator.Communication
{
    /// <summary>
    /// "TcpListener" with visible "Active" property
    /// </summary>
    public class TcpListenerEx : TcpListener
    {
        /// <summary>
        /// Creates instance of TcpListenerEx
        /// </summary>
        /// <param name="localEp">The local IPEndPoint to which you bind the TCP connection.</param>
        public TcpListenerEx(IPEndPoint localEp)
            : base(localEp)
        {
        }

        /// <summary>
        /// Creates instance of TcpListenerEx
        /// </summary>
        /// <param name="localaddr">An IPAddress that represents the local IP address.</param>
        /// <param name="port">The port on which to listen for incoming connection attempts.</param>
        public TcpListenerEx(IPAddress localaddr, int port)
            : base(localaddr, port)
        {
        }

        /// <summary>
        /// Gets a value indicating whether the listener is actively listening.
        /// </summary>
        public bool Active
        {
            // TcpListener.Active is protected; this property re-exposes it so
            // MultithreadedServer.IsWorking can read it from outside the listener.
            get
            {
                return base.Active;
            }
        }
    }
    /// <summary>
    /// Pairs a connected TcpClient with its NetworkStream and with the remote address captured once
    /// at connect time.
    /// </summary>
    public class ClientStream
    {
        private readonly TcpClient _client;
        private readonly NetworkStream _stream;

        public ClientStream(TcpClient client)
        {
            _client = client;
            // A null client leaves Stream and Address null.
            if (_client != null)
            {
                _stream = _client.GetStream();
                // Address is read here because RemoteEndPoint throws once the socket is closed,
                // and the disconnect log reads Address after Close. An empty string stands in when
                // RemoteEndPoint is null.
                Address = _client.Client.RemoteEndPoint?.ToString() ?? "";
            }
        }

        public TcpClient Client
        {
            get
            {
                return _client;
            }
        }

        public NetworkStream Stream
        {
            get
            {
                return _stream;
            }
        }

        public string Address { get; private set; }
    }
}
