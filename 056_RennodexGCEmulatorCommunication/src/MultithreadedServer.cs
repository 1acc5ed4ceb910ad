/*
 * A TCP server that accepts any number of clients and hands each received chunk to DataReceived.
 * It sends outgoing data either on demand through Write or by polling NeedData. Open starts the
 * listener plus two tasks: one accepts connections and starts an asynchronous read chain per
 * client, and the other polls NeedData about once per millisecond and copies the result to every
 * client. The _isServerActual flag, set by Open and cleared by Close, is what ends the accept
 * loop, the polling loop and the read chains. Every change to Clients goes through
 * PanelThreadHelper.Invoke, and readers iterate a ToArray snapshot.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Rennodex.Converter.Logger;
using Rennodex.GCEmulator.Communication.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.GCEmulator.Communication
{
    /// <summary>
    /// Сервер.
    /// </summary>
    [Serializable]
    public class MultithreadedServer : NotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// By default the server listens on all local interfaces, port 2010. Both values are read
        /// only when Open builds the listener.
        /// </summary>
        private IPAddress _ip = IPAddress.Any;
        private int _port = 2010;
        /// <summary>
        /// This stays null until the first Open; IsWorking and Close both test it.
        /// </summary>
        private TcpListenerEx _server;

        /// <summary>
        /// Запускает сервер.
        /// </summary>
        public void Open()
        {
            // The flag is set before the tasks start, because both loops exit as soon as they see
            // it false.
            _isServerActual = true;

            // A failure here, such as the port already being in use, is logged and not rethrown.
            // The notifications below run either way, so IsWorking reflects whether the listener
            // actually started.
            try
            {
                _server = new TcpListenerEx(Ip, Port);
                _server.Start();
                
                _connectionTask = new Task(ConnectionWork);
                _connectionTask.Start();

                _serverTask = new Task(ServerWork);
                _serverTask.Start();
            }
            catch (Exception ex)
            {                
                EventsLogger.Error(this, ex, "{B73F66D6-03E3-4807-8DA8-B882E4211A35}");
            }

            RaisePropertyChanged("IsWorking");

            EventsLogger.Info(this, $"Server started {Ip}:{Port}");

            RaiseOnStart();
        }
        private bool _isServerActual = true;

        /// <summary>
        /// Клиенты.
        /// </summary>
        /// <value>Клиенты.</value>
        public ObservableCollection<ClientStream> Clients
        {
            get
            {
                return _clients;
            }
        }        
        private readonly ObservableCollection<ClientStream> _clients = new ObservableCollection<ClientStream>();

        /// <summary>
        /// Закрывает сервер.
        /// </summary>
        public void Close()
        {
            _isServerActual = false;                        

            // Closing a server that was never opened only clears the flag, with no OnStop.
            if (_server == null)
            {
                return;
            }

            // A snapshot is taken so that closing sockets cannot disturb iteration. Each closed
            // client's pending read then fails in AsyncReadCallback.
            foreach (var client in Clients.ToArray())
            {
                client.Client.Close();
            }

            PanelThreadHelper.Invoke(new Action(() => Clients.Clear()));

            // Stopping the listener makes the blocked AcceptTcpClient in ConnectionWork throw. An
            // Interrupted error code ends that loop.
            _server.Stop();
            
            RaisePropertyChanged("IsWorking");

            EventsLogger.Info(this, $"Server closed {Ip}:{Port}");

            RaiseOnStop();
        }       

        /// <summary>
        /// IP.
        /// </summary>
        /// <value>IP.</value>
        public IPAddress Ip
        {
            get
            {
                return _ip;
            }
            set
            {
                // SetProperty raises PropertyChanged only when the value differs. A running server
                // keeps its old endpoint until the next Open.
                SetProperty(ref _ip, value);
            }
        }

        /// <summary>
        /// Порт.
        /// </summary>
        /// <value>Порт.</value>
        public int Port
        {
            get
            {
                return _port;
            }
            set
            {
                SetProperty(ref _port, value);
            }
        }

        /// <summary>
        /// Утилизирует сервер.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
        
        /// <summary>
        /// Сервер запущен.
        /// </summary>
        /// <value>Признак.</value>
        public bool IsWorking
        {
            get
            {
                // This is false before Open and after Close, since stopping a TcpListener clears
                // Active.
                return _server != null && _server.Active;
            }
        }

        private Task _connectionTask;
        private Task _serverTask;
        /// <summary>
        /// Runs on _connectionTask and blocks in AcceptTcpClient until each new client arrives.
        /// </summary>
        private void ConnectionWork()
        {
            while (_isServerActual)
            {
                try
                {
                    TcpClient client = _server.AcceptTcpClient();

                    var clientStream = new ClientStream(client);

                    PanelThreadHelper.Invoke(new Action(() => Clients.Add(clientStream)));

                    EventsLogger.Info(this, $"Client {clientStream.Client.Client.RemoteEndPoint} connected.");
                        
                    // Each client gets its own buffer, sized from _readingBuffer (10000 bytes),
                    // because reads of different clients overlap. _readingBuffer is used only for
                    // that size.
                    var readingBuffer = new byte[_readingBuffer.Length];
                    // The tuple carries the client and its buffer to AsyncReadCallback, which
                    // reuses both for every later read of that client.
                    clientStream.Stream.BeginRead(readingBuffer, 0, readingBuffer.Length, AsyncReadCallback, Tuple.Create(clientStream, readingBuffer));

                    RaiseClientConnected(clientStream);
                }
                catch (SocketException e)
                {
                    if (e.SocketErrorCode == SocketError.Interrupted)
                    {                        
                        break;
                    }

                    // Other socket errors are logged, and the loop keeps accepting.
                    EventsLogger.Error(this, e, "{E47B3F28-48E8-4912-9D2C-54FB38F72632}");
                }
            }
        }

        private readonly byte[] _readingBuffer = new byte[10000];
        /// <summary>
        /// One link of a client's read chain: it finishes the pending read, passes the bytes on,
        /// and starts the next read with the same state.
        /// </summary>
        private void AsyncReadCallback(IAsyncResult ar)
        {
            var readState = (Tuple<ClientStream, byte[]>)ar.AsyncState;
            var clientStream = readState.Item1;
            var readingBuffer = readState.Item2;

            try
            {
                int bytesRead = clientStream.Stream.EndRead(ar);

                // Zero bytes means the peer closed the connection in an orderly way.
                if (bytesRead == 0)
                {
                    clientStream.Client.Close();

                    PanelThreadHelper.Invoke(new Action(() => Clients.Remove(clientStream)));
                
                    RaiseClientDisconnected(clientStream);

                    EventsLogger.Info(this, $"Client {clientStream.Address} disconnected.");
                    return;
                }                    
                
                if (bytesRead > 0)
                {
                    // The chunk is copied into a fresh stream rewound to 0, so 3 bytes give a
                    // stream of length 3 at position 0. The stream is disposed when handlers
                    // return, so they must read it synchronously. A TCP read returns whatever
                    // bytes have arrived, so one message may span several callbacks.
                    using (var memoryStream = new MemoryStream())
                    {
                        memoryStream.Write(readingBuffer, 0, bytesRead);
                        memoryStream.Position = 0;
                        RaiseDataReceived(memoryStream, clientStream);                        
                    }                    
                }

                // Once Close has cleared the flag, no further read is started and the chain ends.
                if (!_isServerActual)
                {
                    return;
                }

                clientStream.Stream.BeginRead(readingBuffer, 0, readingBuffer.Length, AsyncReadCallback, readState);
            }
            catch (Exception ex)
            {
                // Any failure removes the client and raises OnClientDisconnected. This includes
                // the read error that follows a socket closed by Close or Disconnect.
                clientStream.Client.Close();

                PanelThreadHelper.Invoke(new Action(() => Clients.Remove(clientStream)));    

                RaiseClientDisconnected(clientStream);
                
                EventsLogger.Error(this, ex, "{D293ED0E-5387-4A07-A62E-EC1384D3F947}");
            }
        }

        /// <summary>
        /// Событие получения данных с сервера.
        /// </summary>
        public event ServerDataReceivedEventHandler DataReceived;
        /// <summary>
        /// Вызывает событие получения данных с сервера.
        /// </summary>
        /// <param name="stream">Данные.</param>
        protected virtual void RaiseDataReceived(Stream stream, ClientStream clientStream)
        {
            // Copying the delegate to a local keeps an unsubscribe between the null check and the
            // call from causing a null call.
            var handler = DataReceived;
            if (handler != null)
            {
                handler(stream, clientStream);
            }
        }

        /// <summary>
        /// Событие отправления данных на сервер.
        /// </summary>
        public event ServerDataEventHandler NeedData;
        /// <summary>
        /// Вызывает событие отправления данных на сервер.
        /// </summary>
        /// <param name="stream">Данные.</param>
        protected virtual void RaiseNeedData(Stream stream)
        {
            var handler = NeedData;
            if (handler != null)
            {
                handler(stream);
            }
        }

        /// <summary>
        /// Событие запуска сервера.
        /// </summary>
        public event EventHandler OnStart;
        /// <summary>
        /// Вызывает событие запуска сервера.
        /// </summary>
        protected virtual void RaiseOnStart()
        {
            OnStart?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Событие остановки сервера.
        /// </summary>
        public event EventHandler OnStop;
        /// <summary>
        /// Вызывает событие остановки сервера.
        /// </summary>
        protected virtual void RaiseOnStop()
        {
            OnStop?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Событие клиент подключился.
        /// </summary>
        public event ClientEventHandler OnClientConnected;
        /// <summary>
        /// Вызывает событие клиент подключился.
        /// </summary>
        protected virtual void RaiseClientConnected(ClientStream clientstream)
        {
            OnClientConnected?.Invoke(this, clientstream);
        }

        /// <summary>
        /// Событие клиент отключился.
        /// </summary>
        public event ClientEventHandler OnClientDisconnected;
        /// <summary>
        /// Вызывает событие клиент отключился.
        /// </summary>
        protected virtual void RaiseClientDisconnected(ClientStream clientstream)
        {
            OnClientDisconnected?.Invoke(this, clientstream);
        }
                
        /// <summary>
        /// Runs on _serverTask. About every millisecond while clients exist, it lets NeedData fill
        /// one reused buffer and sends the same bytes to each client.
        /// </summary>
        private void ServerWork()
        {
            var bakStream = new MemoryStream();

            while (_isServerActual)
            {
                Thread.Sleep(1);

                if (Clients.Count == 0)
                {
                    continue;
                }

                // The buffer is emptied before every call, so handlers write into an empty stream.
                // A stream still empty afterwards means there is nothing to send.
                bakStream.SetLength(0);
                RaiseNeedData(bakStream);

                if (bakStream.Length == 0)
                {
                    continue;
                }

                var clients = Clients.ToArray();

                foreach (var client in clients)
                {
                    try
                    {
                        // CopyTo reads from the current position, so rewinding before each client
                        // lets every client get the full content. For example, 5 bytes written by
                        // a handler reach each client as the same 5 bytes.
                        bakStream.Position = 0;
                        bakStream.CopyTo(client.Stream);
                    }
                    catch (Exception ex)
                    {
                        // A client that fails a write is closed and dropped from Clients.
                        client.Client.Close();

                        var clientStream = client;

                        PanelThreadHelper.Invoke(new Action(() => Clients.Remove(clientStream)));                         

                        EventsLogger.Error(this, ex, "{5592ABC9-EA9B-4B4F-B8A0-1BDF510D6414}");
                    }                    
                }
            }
        }

        /// <summary>
        /// Отключает клиента.
        /// </summary>
        /// <param name="address">Адрес.</param>
        /// <returns>Клиент найден.</returns>
        public bool Disconnect(string address)
        {
            // Address is the "address:port" text set by ClientStream, so the match must include
            // the port. Only the first match is closed.
            var client = Clients.ToArray().FirstOrDefault(c => c != null && c.Address == address);

            if (client == null)
            {
                return false;
            }

            // Only the socket is closed here. Removing the client and raising OnClientDisconnected
            // are left to its pending read failing in AsyncReadCallback.
            client.Client.Close();

            return true;
        }

        /// <summary>
        /// Записывает данные.
        /// </summary>
        /// <param name="data">Данные.</param>
        /// <param name="ip">IP.</param>
        public void Write(ArraySegment<byte> data, string ip = null)
        {
            try
            {                
                // A null ip sends to every client; otherwise data goes only to clients whose
                // Address equals the given text exactly. Writes run synchronously on the caller's
                // thread.
                var clients = Clients.ToArray().Where(c => ip == null || c.Address == ip).ToArray();

                foreach (var client in clients)
                {
                    try
                    {
                        client.Stream.Write(data.Array, data.Offset, data.Count);
                    }
                    catch (Exception ex)
                    {
                        client.Client.Close();

                        var clientStream = client;

                        PanelThreadHelper.Invoke(new Action(() => Clients.Remove(clientStream))); 

                        EventsLogger.Error(this, ex, "{67758726-D5B5-4D24-8460-81F113EA6F78}");
                    }
                }
            }
            catch (Exception e)
            {
                // This catches failures outside the per-client writes, such as while taking the
                // snapshot.
                EventsLogger.Error(this, e, "{AAEA9300-6E01-4A9C-B2C3-C1DB2D2F50CF}");
            }
        }
    }
}
