/*
 * Runs a SignalR hub that connects one process-wide ModBusSlave to the connected clients. SignalR
 * creates a hub instance per call, so all shared state is static: the slave, the hub context, the
 * last server state and master-client list, and a connection count, each guarded by _sync.
 * Register and unregister requests from the slave are broadcast to every client, and the calling
 * thread blocks until a client answers through RegisterResponse or UnRegisterResponse. Register
 * read/write calls are served from the slave's Cache. The first connection marks the slave
 * connected, and the last disconnection clears the cached state.
 */
using Rennodex.ModBus;
using Rennodex.ModBusServer.Model;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;

namespace Rennodex.ModBusServer.Communication;

/// <summary>
/// Pairs the result of one client round-trip with the event the requesting thread waits on; one
/// static instance serves all register calls and another all unregister calls, so overlapping
/// requests of the same kind share one result and event.
/// </summary>
internal class SlaveRegistrationBundle
{
    public bool Result { get; set; }
    public ManualResetEvent Processing { get; } = new(false);
}

public class ModBusChannel : Hub
{
    private static ModBusSlave _slave;
    /// <summary>
    /// Set by every hub construction and used by the static RegisterSlave/UnRegisterSlave; it stays
    /// null until the first hub instance has been created.
    /// </summary>
    private static IHubContext<ModBusChannel> _context;
    private static readonly SlaveRegistrationBundle _registration = new();
    private static readonly SlaveRegistrationBundle _unRegistration = new();
    private static readonly object _sync = new();
    /// <summary>
    /// Number of live client connections; only the 0→1 and 1→0 transitions trigger slave
    /// notifications.
    /// </summary>
    private static int _connections;
    /// <summary>
    /// Last state and client list sent by a client, replayed to a slave assigned later while
    /// clients are still connected; both are cleared when the last connection drops.
    /// </summary>
    private static ModBusServerState _serverState;
    private static ModBusClientInfo[] _masterClients;

    public static ModBusSlave Slave
    {
        get => _slave;
        // Assigning a slave wires its register callbacks. If clients are already connected, it
        // also replays the cached state and clients and then calls Connected. Assigning null only
        // clears the slave.
        set
        {
            lock (_sync)
            {
                _slave = value;
                if (value == null)
                    return;

                value.RegisterFunc = RegisterSlave;
                value.UnRegisterFunc = UnRegisterSlave;
                if (_connections == 0)
                    return;

                if (_serverState != null)
                    value.SetServerState(_serverState);
                if (_masterClients != null)
                    value.SetMasterClients(_masterClients);
                value.Connected();
            }
        }
    }

    /// <summary>
    /// Reset comes before the broadcast so that a Set left over from an earlier answer cannot
    /// satisfy this wait; the result is false on a 3000 ms timeout, otherwise whatever the client
    /// reported.
    /// </summary>
    private static bool UnRegisterSlave(byte slaveId)
    {
        _unRegistration.Processing.Reset();
        _context.Clients.All.SendAsync("UnRegister", slaveId);
        return _unRegistration.Processing.WaitOne(3000) && _unRegistration.Result;
    }

    /// <summary>
    /// Called by a client; the result is stored before Set so the waiting thread reads the new
    /// value once it wakes.
    /// </summary>
    public void UnRegisterResponse(bool result)
    {
        _unRegistration.Result = result;
        _unRegistration.Processing.Set();
    }

    public void RegisterResponse(bool result)
    {
        _registration.Result = result;
        _registration.Processing.Set();
    }

    private static bool RegisterSlave(byte slaveId)
    {
        _registration.Processing.Reset();
        _context.Clients.All.SendAsync("Register", slaveId);
        return _registration.Processing.WaitOne(3000) && _registration.Result;
    }

    public ModBusChannel(IHubContext<ModBusChannel> hubContext, IHttpContextAccessor httpContextAccessor)
    {
        _context = hubContext;
    }

    /// <summary>
    /// Returns -1 when no slave is assigned.
    /// </summary>
    public int GetSlaveId()
    {
        if (Slave != null)
            return Slave.SlaveId;

        return -1;
    }

    public void ServerState(ModBusServerState state)
    {
        lock (_sync)
        {
            _serverState = state;
            Slave?.SetServerState(state);
        }
    }

    public void MasterClients(ModBusClientInfo[] clients)
    {
        lock (_sync)
        {
            _masterClients = clients;
            Slave?.SetMasterClients(clients);
        }
    }

    /// <summary>
    /// Without a slave the request comes back with exception code 77; otherwise Cache reads into or
    /// applies the request in place through ref, and the same object goes back to the caller.
    /// </summary>
    public ModBusReadWriteEventArgs ReadHoldingRegisters(ModBusReadWriteEventArgs request)
    {
        if (Slave == null)
        {
            request.ModBusException = 77;
            return request;
        }

        Slave.Cache.ReadHoldingRegisters(ref request);
        return request;
    }

    public ModBusReadWriteEventArgs ReadInputRegisters(ModBusReadWriteEventArgs request)
    {
        if (Slave == null)
        {
            request.ModBusException = 77;
            return request;
        }

        Slave.Cache.ReadInputRegisters(ref request);
        return request;
    }

    public ModBusReadWriteEventArgs WriteSingleRegister(ModBusReadWriteEventArgs request)
    {
        if (Slave == null)
        {
            request.ModBusException = 77;
            return request;
        }

        Slave.Cache.WriteSingleRegister(ref request);
        return request;
    }

    public ModBusReadWriteEventArgs WriteMultipleRegisters(ModBusReadWriteEventArgs request)
    {
        if (Slave == null)
        {
            request.ModBusException = 77;
            return request;
        }

        Slave.Cache.WriteMultipleRegisters(ref request);
        return request;
    }

    public override Task OnConnectedAsync()
    {
        lock (_sync)
        {
            if (++_connections == 1)
                _slave?.Connected();
        }

        return base.OnConnectedAsync();
    }

    public override Task OnDisconnectedAsync(Exception exception)
    {
        lock (_sync)
        {
            // The guard keeps the count from going negative, so a disconnect without a matching
            // connect changes nothing.
            if (_connections > 0)
            {
                if (--_connections == 0)
                {
                    _serverState = null;
                    _masterClients = null;
                    _slave?.Disconnected();
                }
            }
        }

        return base.OnDisconnectedAsync(exception);
    }
}
