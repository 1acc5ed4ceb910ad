/*
 * Acts as the client side of the ModBus hub. It answers "Register" and "UnRegister" broadcasts
 * through RegisterFunc/UnRegisterFunc and sends the result back as
 * RegisterResponse/UnRegisterResponse, which releases the hub's waiting thread. Register
 * read/write wrappers forward their arguments to the hub method of the same name. The server state
 * and the master-client list are pushed when they change while connected, and again in
 * OnConnected, so a reconnect restores them at the hub. Send failures are logged as warnings
 * instead of being thrown.
 */
using Rennodex.Converter.Logger;
using Rennodex.ModBus;
using Rennodex.ModBusServer.Model;
using Rennodex.Panel.Common.Communication;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;

namespace Rennodex.ModBusServer.Communication;

public class ModBusChannelClient : SignalClient
{
    public ModBusChannelClient(string url) : base(url, HttpTransportType.WebSockets, true)
    {
        Connection.On("Register", [typeof(byte)], OnRegister, null);
        Connection.On("UnRegister", [typeof(byte)], OnUnRegister, null);
    }

    private async Task OnUnRegister(object[] args, object arg2)
    {
        // The slave id arrives as the first argument; if no callback is set, the result is null
        // and is sent back as such.
        var slaveId = (byte)args[0];
        var result = UnRegisterFunc?.Invoke(this, slaveId);
        await Connection.InvokeAsync("UnRegisterResponse", result);
    }

    private async Task OnRegister(object[] args, object arg2)
    {
        var slaveId = (byte)args[0];
        var result = RegisterFunc?.Invoke(this, slaveId);
        await Connection.InvokeAsync("RegisterResponse", result);
    }

    /// <summary>
    /// The hub method name comes from GetCurrentMethod, and these wrapper names match the hub's
    /// ReadHoldingRegisters, ReadInputRegisters, WriteSingleRegister and WriteMultipleRegisters.
    /// </summary>
    public async Task<ModBusReadWriteEventArgs> ReadHoldingRegisters(ModBusReadWriteEventArgs args)
    {
        return await Invoke<ModBusReadWriteEventArgs>(GetCurrentMethod(), [args]);
    }

    public async Task<ModBusReadWriteEventArgs> ReadInputRegisters(ModBusReadWriteEventArgs args)
    {
        return await Invoke<ModBusReadWriteEventArgs>(GetCurrentMethod(), [args]);
    }

    public async Task<ModBusReadWriteEventArgs> WriteSingleRegister(ModBusReadWriteEventArgs args)
    {
        return await Invoke<ModBusReadWriteEventArgs>(GetCurrentMethod(), [args]);
    }

    public async Task<ModBusReadWriteEventArgs> WriteMultipleRegisters(ModBusReadWriteEventArgs args)
    {
        return await Invoke<ModBusReadWriteEventArgs>(GetCurrentMethod(), [args]);
    }

    public async Task<bool> RegisterSlaveResponse(bool result)
    {
        return await Invoke<bool>(GetCurrentMethod(), [result]);
    }

    public Func<ModBusChannelClient, byte, bool> RegisterFunc { private get; set; }
    public Func<ModBusChannelClient, byte, bool> UnRegisterFunc { private get; set; }

    public ModBusServerState ServerState { get; set; }

    /// <summary>
    /// The state is kept so that OnConnected can resend it; it goes out now only if connected, and
    /// errors are logged inside SendServerState.
    /// </summary>
    public void UpdateServerState(ModBusServerState state)
    {
        ServerState = state;
        if (IsConnected)
            SendServerState(state);
    }

    /// <summary>
    /// Replays the stored state and a fresh client list after every (re)connect, because the hub
    /// clears both when its last connection drops.
    /// </summary>
    protected override void OnConnected()
    {
        base.OnConnected();
        if (ServerState != null)
            SendServerState(ServerState);
        if (MasterClientsSource != null)
            SendMasterClients(MasterClientsSource.Invoke());
    }

    /// <summary>
    /// Queried on each connect so the hub receives the current list rather than a copy cached here.
    /// </summary>
    public Func<ModBusClientInfo[]> MasterClientsSource { private get; set; }

    public void SendMasterClients(ModBusClientInfo[] clients)
    {
        if (!IsConnected)
            return;

        SendMasterClientsAsync(clients);
    }

    private async Task SendMasterClientsAsync(ModBusClientInfo[] clients)
    {
        try
        {
            await Connection.SendAsync("MasterClients", clients);
        }
        catch (Exception ex)
        {
            EventsLogger.Warning(this, $"Не удалось передать клиентов сервера ModBus {Url}: {ex.Message}");
        }
    }

    private async Task SendServerState(ModBusServerState state)
    {
        try
        {
            await Connection.InvokeAsync("ServerState", state);
        }
        catch (Exception ex)
        {
            EventsLogger.Warning(this, $"Не удалось передать состояние сервера ModBus {Url}: {ex.Message}");
        }
    }
}
