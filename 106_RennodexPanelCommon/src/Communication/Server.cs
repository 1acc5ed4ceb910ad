/*
 * Runs a TCP listener and gives each accepted client its own reading thread. Open binds Ip:Port
 * and starts an accept thread. Each accepted connection is wrapped in a ClientStream and added to
 * the list, up to MaxClientsCount. OnClientConnected is then raised, and a reading thread raises
 * DataReceived and DataReceivedEx for every chunk. When a client's stream ends or fails, its
 * thread closes it, removes it and raises OnClientDisconnected. Close stops the listener and
 * closes every client, which ends all these threads. _sync guards the listener and the client list
 * shared by these threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel.Common.Communication
{
    /// <summary>
    /// Listens on Ip:Port, keeps the accepted clients and reads each of them, raising the data
    /// events per received chunk.
    /// </summary>
    public class Server : IDisposable
    {
        /// <summary>
        /// Shared by callers, the accept thread and every client reading thread.
        /// </summary>
        private readonly object _sync = new object();
        private readonly List<ClientStream> _clients = new List<ClientStream>();
        /// <summary>
        /// Null while not listening; Open and Close set and clear it under the lock.
        /// </summary>
        private TcpListener _listener;

        public IPAddress Ip { get; set; } = IPAddress.Any;

        public int Port { get; set; } = 2010;

        /// <summary>
        /// Clients past this number are accepted and closed at once.
        /// </summary>
        public int MaxClientsCount { get; set; } = 100;

        public bool IsWorking => _listener != null;

        /// <summary>
        /// Snapshot of the connected clients.
        /// </summary>
        public IReadOnlyCollection<ClientStream> Clients
        {
            get
            {
                lock (_sync)
                {
                    // A copy, so callers can enumerate while threads add or remove clients.
                    return _clients.ToArray();
                }
            }
        }

        public event Action<ArraySegment<byte>, ClientStream> DataReceived;
        public event Action<Server, ArraySegment<byte>, ClientStream> DataReceivedEx;
        public event ClientEventHandler OnClientConnected;
        public event ClientEventHandler OnClientDisconnected;

        /// <summary>
        /// Starts listening; when the port cannot be bound the error is logged and IsWorking stays
        /// false.
        /// </summary>
        public void Open()
        {
            lock (_sync)
            {
                // A second Open while listening is ignored; new Ip or Port values apply only after
                // Close and Open.
                if (_listener != null)
                {
                    return;
                }

                var listener = new TcpListener(Ip, Port);
                try
                {
                    listener.Start();
                }
                catch (SocketException e)
                {
                    EventsLogger.Error(this, e, $"Server {Ip}:{Port} is not started");
                    return;
                }

                // Set only after Start succeeds, so a failed bind leaves IsWorking false and a
                // later Open can try again.
                _listener = listener;
                // The thread gets this listener instance, so after Close and a new Open the old
                // thread ends on its own stopped listener.
                new Thread(() => AcceptWork(listener)) { IsBackground = true, Name = $"Server {Ip}:{Port}" }.Start();
            }

            EventsLogger.Info(this, $"Server started {Ip}:{Port}");
        }

        public void Close()
        {
            TcpListener listener;
            ClientStream[] clients;
            lock (_sync)
            {
                // Taken and cleared under the lock, so of concurrent Close calls only one stops
                // the listener and logs.
                listener = _listener;
                _listener = null;
                clients = _clients.ToArray();
            }

            if (listener == null)
            {
                return;
            }

            // Stopping makes AcceptTcpClient throw, which ends AcceptWork; closing a client makes
            // its blocked Read fail, so its ReadWork removes it and raises OnClientDisconnected.
            listener.Stop();
            foreach (var client in clients)
            {
                client.Client.Close();
            }

            EventsLogger.Info(this, $"Server closed {Ip}:{Port}");
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Sends to every client the filter accepts (all when it is null); a client whose write
        /// fails is closed.
        /// </summary>
        public void Write(ArraySegment<byte> data, Func<ClientStream, bool> filter = null)
        {
            // Writes go over a snapshot, one client after another, so a slow client delays the
            // rest; a null filter selects every client.
            foreach (var client in Clients.Where(c => filter == null || filter(c)))
            {
                try
                {
                    client.Stream.Write(data.Array, data.Offset, data.Count);
                }
                catch (Exception e)
                {
                    EventsLogger.Error(this, e, $"Writing to a client of {Ip}:{Port} failed");
                    // The client is not removed here; closing it ends its reading thread, which
                    // removes it and raises OnClientDisconnected.
                    client.Client.Close();
                }
            }
        }

        private void AcceptWork(TcpListener listener)
        {
            while (true)
            {
                TcpClient tcpClient;
                try
                {
                    tcpClient = listener.AcceptTcpClient();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    // The listener was stopped by Close.
                    return;
                }

                var clientStream = new ClientStream(tcpClient);
                lock (_sync)
                {
                    // Example: with MaxClientsCount 100 and 100 clients listed, the 101st
                    // connection is accepted and closed at once, and OnClientConnected is not
                    // raised for it.
                    if (_clients.Count >= MaxClientsCount)
                    {
                        EventsLogger.Debug(this, $"Max clients count({MaxClientsCount}) reached, {tcpClient.Client.RemoteEndPoint} is closed");
                        tcpClient.Close();
                        continue;
                    }

                    _clients.Add(clientStream);
                }

                // Raised outside the lock on the accept thread, before reading starts, so handlers
                // find the client in Clients and no data from it has arrived yet; a slow handler
                // delays the next accept.
                OnClientConnected?.Invoke(this, clientStream);
                new Thread(() => ReadWork(clientStream)) { IsBackground = true, Name = $"Server {Ip}:{Port} client" }.Start();
            }
        }

        private void ReadWork(ClientStream clientStream)
        {
            // 10000 bytes per read, reused per client; chunk boundaries follow TCP reads, not
            // messages, and a segment is overwritten by the next read.
            var buffer = new byte[10000];
            try
            {
                int count;
                while ((count = clientStream.Stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    var data = new ArraySegment<byte>(buffer, 0, count);
                    // Both events get the same segment, DataReceived first; an exception from
                    // either handler lands in the general catch below and ends reading of this
                    // client.
                    DataReceived?.Invoke(data, clientStream);
                    DataReceivedEx?.Invoke(this, data, clientStream);
                }
            }
            catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException || e is SocketException)
            {
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, $"Reading a client of {Ip}:{Port} failed");
            }

            // Reached on peer close (Read returned 0), socket errors and logged failures; removal
            // precedes OnClientDisconnected, so Clients no longer lists it.
            clientStream.Client.Close();
            lock (_sync)
            {
                _clients.Remove(clientStream);
            }

            OnClientDisconnected?.Invoke(this, clientStream);
        }
    }
}
