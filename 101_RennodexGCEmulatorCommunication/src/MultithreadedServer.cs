/*
 * Runs a TCP server: one task accepts clients, each client is read asynchronously, and another
 * task broadcasts outgoing data. Open creates the listener and starts both tasks. Close clears
 * _isServerActual, closes each client and stops the listener, which ends the accept loop. Each
 * read reaches subscribers through DataReceived as its own MemoryStream. ServerWork keeps asking
 * NeedData to fill a stream and copies it to all clients. Write sends a byte segment to all
 * clients or to one address. Clients is the shared state, and every change to it goes through
 * PanelThreadHelper.Invoke.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.GCEmulator.Communication.Helpers;

namespace Rennodex.GCEmulator.Communication
{
    /// <summary>
    /// Multithreaded server for data transfer over TCP-communication
    /// </summary>
    [Serializable]
    public class MultithreadedServer : NotifyPropertyChanged, IDisposable
    {
        public MultithreadedServer()
        {
        }

        /// <summary>
        /// Raised on a thread-pool callback thread with the bytes of one read. The stream is
        /// disposed as soon as the handlers return.
        /// </summary>
        public event ServerDataReceivedEventHandler DataReceived;
        protected virtual void RaiseDataReceived(Stream stream, ClientStream clientStream)
        {
            if (DataReceived != null)
            {
                DataReceived(stream, clientStream);
            }
        }

        /// <summary>
        /// Handlers write the bytes to broadcast into the given stream. If they leave it empty,
        /// nothing is sent in that round.
        /// </summary>
        public event ServerDataEventHandler NeedData;
        protected virtual void RaiseNeedData(Stream stream)
        {
            if (NeedData != null)
            {
                NeedData(stream);
            }
        }

        public event EventHandler OnStart;
        protected virtual void RaiseOnStart()
        {
            if (OnStart != null)
            {
                OnStart(this, EventArgs.Empty);
            }
        }

        public event EventHandler OnStop;
        protected virtual void RaiseOnStop()
        {
            if (OnStop != null)
            {
                OnStop(this, EventArgs.Empty);
            }
        }

        public event ClientEventHandler OnClientConnected;
        protected virtual void RaiseClientConnected(ClientStream clientstream)
        {
            if (OnClientConnected != null)
            {
                OnClientConnected(this, clientstream);
            }
        }

        public event ClientEventHandler OnClientDisconnected;
        protected virtual void RaiseClientDisconnected(ClientStream clientstream)
        {
            // The handler is copied to a local first, so an unsubscribe on another thread between
            // the check and the call cannot leave a null delegate.
            var handler = OnClientDisconnected;
            if (handler != null)
            {
                handler(this, clientstream);
            }
        }

        /// <summary>
        /// Created anew by each Open. It stays set after Close, so IsWorking then relies on Active
        /// turning false.
        /// </summary>
        private TcpListenerEx _server;

        private Task _connectionTask;
        private Task _serverTask;
        private IPAddress _ip = IPAddress.Any;
        private int _port = 2010;
        /// <summary>
        /// Both loops and the read callback poll this flag. Close sets it false to make them stop.
        /// </summary>
        private bool _isServerActual = true;
        /// <summary>
        /// Defaults are any local address on port 2010. Both can be changed through Ip and Port
        /// before Open.
        /// </summary>
        private readonly ObservableCollection<ClientStream> _clients = new ObservableCollection<ClientStream>();

        /// <summary>
        /// Starts the server and raises OnStart
        /// </summary>
        public void Open()
        {
            // The flag is reset first so that a server closed earlier can be opened again and its
            // loops will run.
            _isServerActual = true;
            try
            {
                _server = new TcpListenerEx(Ip, Port);
                _server.Start();

                // The accept loop blocks in AcceptTcpClient, so it runs on its own task, separate
                // from the polling broadcast loop.
                _connectionTask = new Task(ConnectionWork);
                _connectionTask.Start();

                _serverTask = new Task(ServerWork);
                _serverTask.Start();

            }
            catch (Exception e)
            {
                // A bind failure, for example a port already in use, is only logged. OnStart is
                // not raised and no exception reaches the caller.
                EventsLogger.Error(this, e, "{B73F66D6-03E3-4807-8DA8-B882E4211A35}");
                return;
            }
            RaisePropertyChanged("IsWorking");
            EventsLogger.Info(this, string.Format("Server started {0}:{1}", Ip, Port));
            RaiseOnStart();
        }

        public ObservableCollection<ClientStream> Clients
        {
            get
            {
                return _clients;
            }
        }
        /// <summary>
        /// Stops the server and raises OnStop
        /// </summary>
        public void Close()
        {
            _isServerActual = false;
            if (_server == null)
            {
                return;
            }
            // Closing each socket makes its pending BeginRead complete. Its callback then removes
            // the client and raises OnClientDisconnected.
            foreach (var c in Clients)
            {
                c.Client.Close();
            }
            PanelThreadHelper.Invoke(() => Clients.Clear());
            // Stopping the listener makes the blocked AcceptTcpClient throw a SocketException with
            // the Interrupted code, which ends ConnectionWork.
            _server.Stop();
            
            RaisePropertyChanged("IsWorking");
            EventsLogger.Info(this, string.Format("Server closed {0}:{1}", Ip, Port));
            RaiseOnStop();
        }
        public IPAddress Ip
        {
            get
            {
                return _ip;
            }
            set
            {
                // The value is read only when Open creates the listener. Changing it while the
                // server runs does not rebind.
                SetProperty(ref _ip, value, "Ip");
            }
        }

        public int Port
        {
            get
            {
                return _port;
            }
            set
            {
                SetProperty(ref _port, value, "Port");
            }
        }
        public void Dispose()
        {
            Close();
        }

        public bool IsWorking
        {
            get
            {
                return _server != null && _server.Active;
            }
        }

        /// <summary>
        /// Only its Length (10000) is used, as the size of the separate buffer each client gets.
        /// </summary>
        private readonly Byte[] _readingBuffer = new byte[10000];

        /// <summary>
        /// Accepts clients one at a time until the server stops. Each new client is added to
        /// Clients, given its first asynchronous read, and announced through OnClientConnected.
        /// </summary>
        private void ConnectionWork()
        {
            while (_isServerActual)
            {
                try
                {
                    var client = new ClientStream(_server.AcceptTcpClient());
                    PanelThreadHelper.Invoke(() => Clients.Add(client));
                    EventsLogger.Info(this, string.Format("Client {0} connected.", client.Client.Client.RemoteEndPoint));
                    // Each client needs its own buffer, because reads from different clients
                    // complete at the same time on different threads.
                    var buffer = new byte[_readingBuffer.Length];
                    // The client and its buffer travel as the async state, so the callback can
                    // rearm the same read without a lookup.
                    client.Stream.BeginRead(buffer, 0, buffer.Length, AsyncReadCallback, Tuple.Create(client, buffer));
                    RaiseClientConnected(client);
                }
                catch (SocketException ex)
                {
                    if (ex.SocketErrorCode == SocketError.Interrupted)
                    {
                        // Interrupted means the listener was stopped by Close, so the loop exits.
                        // Other socket errors are logged and accepting goes on.
                        break;
                    }
                    EventsLogger.Error(this, ex, "{E47B3F28-48E8-4912-9D2C-54FB38F72632}");
                }
            }
        }



        /// <summary>
        /// Completes one read and hands the bytes on. It then starts the next read with the same
        /// state, so each client has at most one read pending.
        /// </summary>
        private void AsyncReadCallback(IAsyncResult ar)
        {
            var state = (Tuple<ClientStream, byte[]>)ar.AsyncState;
            var client = state.Item1;
            var buffer = state.Item2;
            try
            {
                int length = client.Stream.EndRead(ar);
                // A zero-length read means the remote side closed the connection. The client is
                // closed, removed and reported as disconnected.
                if (length == 0)
                {
                    client.Client.Close();
                    PanelThreadHelper.Invoke(() => Clients.Remove(client));
                    RaiseClientDisconnected(client);
                    EventsLogger.Info(this, string.Format("Client {0} disconnected.", client.Address));
                    return;
                }

                if (length > 0)
                {
                    
                    // The bytes are copied into a new stream positioned at 0. Handlers must copy
                    // what they need, because the stream is disposed when they return.
                    using (var data = new MemoryStream())
                    {
                        data.Write(buffer, 0, length);
                        data.Position = 0;
                        RaiseDataReceived(data, client);
                    }
                }
                
                // After Close no new read is started, so the client's read chain ends here.
                if (!_isServerActual)
                {
                    return;
                }
                client.Stream.BeginRead(buffer, 0, buffer.Length, AsyncReadCallback, state);
            }
            catch (Exception e)
            {
                client.Client.Close();
                PanelThreadHelper.Invoke(() => Clients.Remove(client));
                RaiseClientDisconnected(client);
                EventsLogger.Error(this, e, "{D293ED0E-5387-4A07-A62E-EC1384D3F947}");
            }
        }

        /// <summary>
        /// Polls about once a millisecond while clients exist. Each round it empties the shared
        /// stream, asks NeedData for content and writes it to every client.
        /// </summary>
        private void ServerWork()
        {
            var stream = new MemoryStream();
            while (_isServerActual)
            {
                Thread.Sleep(1);
                if (Clients.Count != 0)
                {
                    stream.SetLength(0);
                    RaiseNeedData(stream);
                    if (stream.Length != 0)
                    {
                        // A snapshot is iterated, so clients removed during the loop do not break
                        // the enumeration.
                        foreach (var c in Clients.ToArray())
                        {
                            try
                            {
                                // CopyTo reads from the current position, so the stream is rewound
                                // before each client. Otherwise only the first client would get
                                // data.
                                stream.Position = 0;
                                stream.CopyTo(c.Stream);
                            }
                            catch (Exception e)
                            {
                                {
                                    // A client whose write fails is closed and dropped from
                                    // Clients, and the loop moves on to the remaining clients.
                                    c.Client.Close();
                                    var cLocal = c;
                                    PanelThreadHelper.Invoke(() => Clients.Remove(cLocal));
                                }

                                EventsLogger.Error(this, e, "{5592ABC9-EA9B-4B4F-B8A0-1BDF510D6414}");
                            }
                        }
                    }
                }
            }
        }

        public void Write(ArraySegment<byte> data, string ip = null)
        {
            try
            {
                
                foreach (var c in Clients.Where(c => ip == null || c.Address == ip ).ToArray())
                {
                    try
                    {
                        c.Stream.Write(data.Array, data.Offset, data.Count);
                    }
                    catch (Exception e)
                    {
                        {
                            c.Client.Close();
                            var cLocal = c;
                            PanelThreadHelper.Invoke(() => Clients.Remove(cLocal));
                        }
                        EventsLogger.Error(this, e, "{67758726-D5B5-4D24-8460-81F113EA6F78}");
                    }
                }
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, "{AAEA9300-6E01-4A9C-B2C3-C1DB2D2F50CF}");
            }
        }
    }
}
