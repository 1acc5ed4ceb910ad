/*
 * Wraps one accepted TcpClient with its network stream, its remote address text and the local time
 * it was wrapped, so the server can track, address and write to each connection.
 */
#nullable disable
using System;
using System.Net.Sockets;

namespace Rennodex.GCEmulator.Communication
{
    /// <summary>
    /// Клиенский поток.
    /// </summary>
    public class ClientStream
    {
        private readonly TcpClient _client;        
        private readonly NetworkStream _stream;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="client">Клиент.</param>
        public ClientStream(TcpClient client)
        {
            // This is set before the null check, so even a null client gets a connection time.
            ConnectedAt = DateTime.Now;            
            _client = client;

            // With a null client the constructor stops here, and Stream and Address stay null.
            if (_client == null)
            {                
                return;
            }

            _stream = _client.GetStream();

            // Address is the endpoint's string form, which for IP endpoints is "address:port". It
            // falls back to an empty string when no remote endpoint is known.
            Address = _client.Client.RemoteEndPoint?.ToString() ?? "";
        }

        /// <summary>
        /// Клиент.
        /// </summary>
        /// <value>Клиент.</value>
        public TcpClient Client
        {
            get
            {
                return _client;
            }
        }

        /// <summary>
        /// Поток.
        /// </summary>
        /// <value>Поток.</value>
        public NetworkStream Stream
        {
            get
            {
                return _stream;
            }
        }

        /// <summary>
        /// Адрес.
        /// </summary>
        /// <value>Адрес.</value>
        public string Address { get; private set; }

        /// <summary>
        /// Дата подключения.
        /// </summary>
        /// <value>Дата подключения.</value>
        public DateTime ConnectedAt { get; private set; }
    }
}
