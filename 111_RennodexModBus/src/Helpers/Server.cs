/*
 * Runs a TCP listener that accepts clients, keeps them in an observable collection and passes
 * every received chunk of bytes to event subscribers. Open binds Ip:Port under _openLock. If the
 * bind fails with a socket error, Open starts a retry loop that runs until it binds, times out or
 * Close cancels it. Each accepted client gets its own buffer and a chain of asynchronous reads
 * that re-arms itself after every chunk. Close clears _isServerActual, which ends the accept loop
 * and the read chains, then drops all clients and stops the listener.
 */
#nullable enable
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Rennodex.Converter.Logger;

namespace Rennodex.ModBus.Helpers;

[Serializable]
public class Server :
    NotifyPropertyChanged,
    IDisposable
{
    /// <summary>
    /// Listens on all local interfaces and port 2010 unless Ip and Port are set before Open.
    /// </summary>
    private IPAddress _ip = IPAddress.Any;
    private int _port = 2010;
    private TcpListenerEx? _server;
    /// <summary>
    /// Once false, the accept loop ends and read callbacks stop queuing new reads.
    /// </summary>
    private bool _isServerActual = true;
    private readonly ObservableCollection<ClientStream> _clients = new();
    private readonly ConcurrentDictionary<ClientStream, byte[]> _readingBuffers = new();
    private Task? _connectionTask = null;
    /// <summary>
    /// Serializes Open, each retry attempt and the state change in Close, so starting and
    /// cancelling cannot interleave.
    /// </summary>
    private readonly object _openLock = new();
    /// <summary>
    /// Non-null while a port-wait loop is pending; setting it makes WaitForPort exit.
    /// </summary>
    private ManualResetEvent? _portWaitStop;

    /// <summary> Interval of re-trying to bind <see cref="Ip"/>:<see cref="Port"/> while it is busy. </summary>
    public int PortRetryInterval { get; set; } = 3000;
    /// <summary> Max time in ms to keep retrying while the port is busy. 0 means keep retrying forever. </summary>
    public int PortWaitTimeout { get; set; } = 0;

    public void Open()
    {
        lock (_openLock)
        {
            // Repeated calls do nothing while the listener is active or a retry loop is already
            // waiting.
            if (IsWorking || _portWaitStop != null)
                return;

            _isServerActual = true;

            SocketException? bindError;

            try
            {
                if (TryStart(out bindError))
                    return;
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{B73F66D6-03E3-4807-8DA8-B882E4211A35}");
                return;
            }

            EventsLogger.Error(this, bindError, "{B73F66D6-03E3-4807-8DA8-B882E4211A35}");
            EventsLogger.Warning(this, $"Port {Ip}:{Port} is busy, waiting for it to be released");

            var stop = new ManualResetEvent(false);
            _portWaitStop = stop;
            // LongRunning gives the loop its own thread, as it spends most of its time blocked in
            // WaitOne.
            Task.Factory.StartNew(() => WaitForPort(stop), TaskCreationOptions.LongRunning);
        }
    }

    private bool TryStart(out SocketException? bindError)
    {
        bindError = null;
        var server = new TcpListenerEx(Ip, Port);

        try
        {
            server.Start();
        }
        catch (SocketException ex)
        {
            bindError = ex;
            return false;
        }

        _server = server;
        // Runs on its own task because AcceptTcpClient blocks until a client connects or the
        // listener stops.
        _connectionTask = new Task(ConnectionWork);
        _connectionTask.Start();
        RaisePropertyChanged(nameof(IsWorking));
        EventsLogger.Info(this, $"Server started {Ip}:{Port}");
        return true;
    }

    private void WaitForPort(ManualResetEvent stop)
    {
        try
        {
            var started = DateTime.UtcNow;

            // WaitOne returns true once the stop event is set, ending the loop; otherwise it waits
            // PortRetryInterval ms before the next bind.
            while (!stop.WaitOne(PortRetryInterval))
            {
                lock (_openLock)
                {
                    // Re-checked under the lock because Close may have cancelled the wait while
                    // this thread was waiting for the lock.
                    if (stop.WaitOne(0))
                        return;

                    if (TryStart(out var bindError))
                    {
                        _portWaitStop = null;
                        return;
                    }

                    // Example: with interval 3000 and timeout 10000, attempts run near 3, 6, 9 and
                    // 12 s; if the one near 12 s fails, 12000 >= 10000 ends the wait. A timeout of
                    // 0 never ends it.
                    if (PortWaitTimeout > 0 && (DateTime.UtcNow - started).TotalMilliseconds >= PortWaitTimeout)
                    {
                        _portWaitStop = null;
                        EventsLogger.Error(this, bindError,
                            $"Port {Ip}:{Port} was not released in {PortWaitTimeout} ms, server not started");
                        return;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            lock (_openLock)
            {
                // Cleared only if it is still this loop's event, so a wait started by a later Open
                // is left alone.
                if (_portWaitStop == stop)
                    _portWaitStop = null;
            }

            EventsLogger.Error(this, ex, "{5C0E2A71-9B4D-4F3E-A6D2-7E1F08B3C94A}");
        }
    }

    /// <summary> Cancels waiting for the port; requires <see cref="_openLock"/> to be held. </summary>
    private void StopWaitingForPort()
    {
        var stop = _portWaitStop;

        if (stop == null)
            return;

        // Cleared before Set so a later Open can start a new wait immediately.
        _portWaitStop = null;
        stop.Set();
    }

    public ObservableCollection<ClientStream> Clients => _clients;

    public void Close()
    {
        lock (_openLock)
        {
            _isServerActual = false;
            StopWaitingForPort();
        }

        if (_server == null)
            return;

        // A snapshot, because read callbacks may remove clients from the collection while this
        // loop runs.
        foreach (var client in Clients.ToArray())
            client?.Client.Close();

        ModBusThreadHelper.Invoke(() => Clients.Clear());

        // A blocked accept fails when the listener stops; ConnectionWork exits its loop when that
        // error is Interrupted.
        _server.Stop();
        RaisePropertyChanged(nameof(IsWorking));
        EventsLogger.Info(this, $"Server closed {Ip}:{Port}");
    }

    public IPAddress Ip
    {
        get => _ip;

        set => SetProperty(ref _ip, value);
    }

    public int Port
    {
        get => _port;

        set => SetProperty(ref _port, value);
    }

    public void Dispose()
    {
        Close();
    }

    /// <summary>
    /// True only when a listener has been created and reports itself active; Close keeps the
    /// stopped listener in _server.
    /// </summary>
    public bool IsWorking => _server != null && _server.Active;

    private void ConnectionWork()
    {
        while (_isServerActual)
        {
            try
            {
                var clientStream = new ClientStream(_server!.AcceptTcpClient());

                // With the default limit of 100, the 101st simultaneous client is accepted and
                // then closed right away instead of being added.
                if (_clients.Count >= MaxClientsCount)
                {
                    EventsLogger.Debug(this, $"Max clients count({MaxClientsCount}) == clients count({_clients.Count})");
                    EventsLogger.Debug(this, $"Не могу подключить клиента {clientStream.Client.Client.RemoteEndPoint}");
                    clientStream.Stream.Write(new byte[0], 0, 0);
                    clientStream.Stream.Dispose();
                    clientStream.Client.Dispose();
                    continue;
                }

                ModBusThreadHelper.Invoke(() => Clients.Add(clientStream));
                RaiseClientConnected(clientStream);
                // One buffer per client, reused by every read of that client.
                var array = _readingBuffers.GetOrAdd(clientStream, _ => new byte[10000]);
                clientStream.Stream.BeginRead(array, 0, array.Length, AsyncReadCallback, clientStream);
            }
            catch (SocketException e)
            {
                // An Interrupted error marks the listener being stopped and ends the loop; other
                // socket errors are logged and accepting continues.
                if (e.SocketErrorCode == SocketError.Interrupted)
                    break;
                EventsLogger.Error(this, e, "{E47B3F28-48E8-4912-9D2C-54FB38F72632}");
            }
        }
    }

    private void AsyncReadCallback(IAsyncResult ar)
    {
        var clientStream = ar?.AsyncState as ClientStream;

        if (clientStream == null)
            return;

        try
        {
            var count = clientStream?.Stream?.EndRead(ar!) ?? 0;

            // Zero bytes means the peer closed its side, so the client is closed, removed and
            // reported as disconnected.
            if (count == 0)
            {
                clientStream?.Client?.Close();
                ModBusThreadHelper.Invoke(() => Clients.Remove(clientStream!));
                clientStream?.Stream?.Dispose();
                RaiseClientDisconnected(clientStream);
                return;
            }

            _readingBuffers.TryGetValue(clientStream!, out var array);

            if (count > 0)
            {
                // Both events see the same buffer region; the next BeginRead is issued only after
                // they return, so handlers must copy data they keep.
                RaiseDataReceived(new ArraySegment<byte>(array!, 0, count), clientStream!);
                DataReceivedEx?.Invoke(this, new ArraySegment<byte>(array!, 0, count), clientStream!);
            }

            if (!_isServerActual)
                return;

            if (!clientStream!.Client.Connected)
                return;

            clientStream?.Stream?.BeginRead(array!, 0, array!.Length, AsyncReadCallback, clientStream);
        }
        catch (Exception ex)
        {
            // Any failure in reading or in a handler drops the client and ends its read chain.
            clientStream?.Client?.Close();
            ModBusThreadHelper.Invoke(() => Clients.Remove(clientStream!));
            RaiseClientDisconnected(clientStream);
            EventsLogger.Error(this, ex, "{2626978D-74D9-46DF-BB3D-5CCBA31EF68E}");
        }
    }

    public event Action<ArraySegment<byte>, ClientStream>? DataReceived;
    public event Action<Server, ArraySegment<byte>, ClientStream>? DataReceivedEx;

    protected virtual void RaiseDataReceived(ArraySegment<byte> data, ClientStream client)
    {
        DataReceived?.Invoke(data, client);
    }

    public event EventHandler? OnStart;

    protected virtual void RaiseOnStart()
    {
        if (OnStart != null)
            OnStart(this, EventArgs.Empty);
    }

    public event EventHandler? OnStop;

    protected virtual void RaiseOnStop()
    {
        if (OnStop != null)
            OnStop(this, EventArgs.Empty);
    }

    public event ClientEventHandler? OnClientConnected;

    protected virtual void RaiseClientConnected(ClientStream clientstream)
    {
        EventsLogger.Info(this, $"Client {clientstream.Client.Client.RemoteEndPoint} connected.");

        if (OnClientConnected != null)
            OnClientConnected(this, clientstream);
    }

    public event ClientEventHandler? OnClientDisconnected;

    protected virtual void RaiseClientDisconnected(ClientStream? clientstream)
    {
        var server = this;
        EventsLogger.Info(server, $"Client {clientstream?.Client} disconnected.");
        _readingBuffers.TryRemove(clientstream!, out var _);

        if (OnClientDisconnected != null)
            OnClientDisconnected(this, clientstream!);
    }

    public void Write(ArraySegment<byte> data, Func<ClientStream, bool>? filter = null)
    {
        // A null filter writes to every client; the snapshot lets failing clients be removed
        // during the loop.
        foreach (var client in Clients.Where(c => filter == null || filter(c)).ToArray())
        {
            try
            {
                client?.Stream.Write(data.Array!, data.Offset, data.Count);
            }
            catch (Exception ex)
            {
                // A failed write closes and removes only that client; the remaining clients are
                // still written to.
                client!.Client.Close();
                var client2 = client;
                ModBusThreadHelper.Invoke(() => Clients.Remove(client2!));
                EventsLogger.Error(this, ex, "{67758726-D5B5-4D24-8460-81F113EA6F78}");
            }
        }
    }

    private int _maxClientsCount = 100;

    public static string MaxClientsCountPropertyName = nameof(MaxClientsCount);

    public int MaxClientsCount
    {
        get => _maxClientsCount;
        set => SetProperty(ref _maxClientsCount, value, MaxClientsCountPropertyName);
    }
}
