/*
 * Runs a ModBus TCP server and routes each register read or write to the panel-instrument channel
 * registered for the request's unit id. Run builds the single instance. Its constructor starts the
 * server, attaches connect and disconnect handlers and the four register handlers, and records
 * whether the port could be taken. Channels are created per aggregator profile in ProfileConnected
 * and claim unit ids through RegisterSlaveId; two dictionaries link profile ids and unit ids to
 * the same channel objects. Connected master addresses and the server state are pushed to every
 * open channel whenever they change.
 */
using Rennodex.Converter.Logger;
using Rennodex.ModBus;
using Rennodex.ModBus.Helpers;
using Rennodex.ModBusServer.Communication;
using Rennodex.ModBusServer.Model.Panel;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Models = Rennodex.ModBusServer.Model;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Rennodex.ModBusServer.Model
{
  public class ModBusManager : NotifyPropertyChanged
  {
    /// <summary>
    /// 502 is the standard ModBus TCP port; IPAddress.Any makes the server listen on every local
    /// interface.
    /// </summary>
    private const int ModBusPort = 502;
    private static readonly IPAddress ModBusAddress = IPAddress.Any;

    /// <summary>
    /// The constructor is private, so instances come only from Run.
    /// </summary>
    private ModBusManager()
    {
      EventsLogger.Info(this, $"Запуск сервера ModBus IP:{ModBusAddress} Port:{ModBusPort}");
      var server = new Server
      {
        Ip = ModBusAddress,
        Port = ModBusPort
      };
      // Attached right after creation, so a later switch of IsWorking to true is caught even when
      // the server started out not working.
      server.PropertyChanged += OnServerPropertyChanged;

      var mb = new ModBus.ModBus(server);

      server.OnClientConnected += OnMasterConnected;
      server.OnClientDisconnected += OnMasterDisconnected;
      // Clients that were already connected before the handlers were attached are added too;
      // ToArray takes a snapshot before iterating.
      foreach (var clientStream in server.Clients.ToArray())
        AddMasterClient(clientStream);

      mb.OnReadHoldingRegisters += OnReadHoldingRegisters;
      mb.OnReadInputRegisters += OnReadInputRegisters;
      mb.OnWriteMultipleRegisters += OnWriteMultipleRegisters;
      mb.OnWriteSingleRegister += OnWriteSingleRegister;

      // When the server is not working, ProbePort tries the bind itself so the state carries the
      // error code and message that explain why.
      ServerState = server.IsWorking
        ? new ModBusServerState { IsWorking = true, Port = ModBusPort }
        : ProbePort();

      if (ServerState.IsWorking)
        EventsLogger.Info(this, "Сервер ModBus запущен.");
      else
        EventsLogger.Warning(this, $"Сервер ModBus не запущен, ждём освобождения порта: {ServerState.Error} {ServerState.Message}");
    }

    public ModBusServerState ServerState { get; private set; }

    /// <summary>
    /// Срабатывает когда свойство server.IsWorking меняет значение, в случае если был запущен поток, который ожидал освобождения порта и ждал перезапуска сервера
    /// </summary>
    private void OnServerPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Reacts only when a Server reports IsWorking turning true, and only once: if the state
      // already says working, nothing is replaced or sent.
      if (e.PropertyName != nameof(Server.IsWorking))
        return;
      if (sender is not Server srv || !srv.IsWorking)
        return;
      var current = ServerState;
      if (current != null && current.IsWorking)
        return;

      ServerState = new ModBusServerState { IsWorking = true, Port = ModBusPort };
      EventsLogger.Info(this, $"Сервер ModBus запущен: порт {ModBusPort} освободился.");

      // Every channel is handed the new state so its copy matches the manager's.
      foreach (var client in _modBusChannelClients.Values)
        client.UpdateServerState(ServerState);
    }

    /// <summary>
    /// Проверка условия "порт ModBus занят"
    /// </summary>
    private static ModBusServerState ProbePort()
    {
      // Opens and closes a listener on the same address and port. If the bind succeeds, Error gets
      // the generic SocketError name and Message stays empty. A SocketException supplies its own
      // code, such as AddressAlreadyInUse when another process holds the port. Any other exception
      // keeps the generic code and records its message. IsWorking is false in every case.
      var state = new ModBusServerState { IsWorking = false, Port = ModBusPort };
      try
      {
        var listener = new TcpListener(ModBusAddress, ModBusPort);
        listener.Start();
        listener.Stop();
        // Порт свободен
        state.Error = SocketError.SocketError.ToString();
      }
      catch (SocketException ex)
      {
        state.Error = ex.SocketErrorCode.ToString();
        state.Message = ex.Message;
      }
      catch (Exception ex)
      {
        state.Error = SocketError.SocketError.ToString();
        state.Message = ex.Message;
      }
      return state;
    }
    
    /// <summary>
    /// Keyed by aggregator profile Id, holding one channel per connected profile.
    /// </summary>
    private readonly ConcurrentDictionary<string, ModBusChannelClient> _modBusChannelClients = new();
    /// <summary>
    /// Keyed by ModBus unit id, and a unit id maps to at most one channel. The four request
    /// handlers look channels up here.
    /// </summary>
    private readonly ConcurrentDictionary<byte, ModBusChannelClient> _modBusChannelClientsBySlaveId = new();

    /// <summary>
    /// Также со словарём потоков коллекции будут храниться IP-адреса
    /// </summary>
    private readonly ConcurrentDictionary<ClientStream, ModBusClientInfo> _masterClients = new();
    /// <summary>
    /// Held while the master list is built and sent, so two connect or disconnect events cannot
    /// send to the channels at the same time.
    /// </summary>
    private readonly object _masterClientsSync = new();
    
    /// <summary>
    /// Список подключенных клиентов ModBus, упорядоченный по времени подключения
    /// </summary>
    public ModBusClientInfo[] MasterClients => _masterClients.Values
      .OrderBy(c => c.ConnectedAt)
      .ToArray();

    private void OnMasterConnected(object sender, ClientStream clientStream)
    {
      AddMasterClient(clientStream);
      SendMasterClients();
    }

    private void OnMasterDisconnected(object sender, ClientStream clientStream)
    {
      // A stream that was never recorded, such as one whose endpoint could not be read, triggers
      // no broadcast.
      if (clientStream == null || !_masterClients.TryRemove(clientStream, out _))
        return;
      SendMasterClients();
    }

    /// <summary>
    /// Добавляет адрес клиента ModBus в коллекцию
    /// </summary>
    private void AddMasterClient(ClientStream clientStream)
    {
      try
      {
        // Adds nothing when any link in the chain is null or the endpoint is not an IP endpoint.
        if (clientStream?.Client?.Client?.RemoteEndPoint is not IPEndPoint endpoint)
          return;

        // On a dual-stack socket an IPv4 client appears as ::ffff:a.b.c.d; mapping stores the
        // plain a.b.c.d form.
        var addr = endpoint.Address.IsIPv4MappedToIPv6
          ? endpoint.Address.MapToIPv4()
          : endpoint.Address;

        // The indexer overwrites, so adding the same stream twice keeps one entry with the later
        // connection time.
        _masterClients[clientStream] = new ModBusClientInfo
        {
          Address = addr.ToString(),
          Port = endpoint.Port,
          ConnectedAt = DateTime.UtcNow
        };
      }
      catch (Exception ex)
      {
        // A failure here is only logged, and the client is not listed.
        EventsLogger.Warning(this, "Не удалось прочитать адрес клиента ModBus: " + ex.Message);
      }
    }

    /// <summary>
    /// Отправка списка адресов клиентов ModBus во все каналы панельных приборов
    /// </summary>
    private void SendMasterClients()
    {
      lock (_masterClientsSync)
      {
        var clients = MasterClients;
        foreach (var channel in _modBusChannelClients.Values)
          channel.SendMasterClients(clients);
      }
    }

    private void OnWriteSingleRegister(object sender, ModBusReadWriteEventArgs e)
    {
      // An unregistered or disconnected unit id answers with DeviceFailure instead of
      // blocking.
      if (!_modBusChannelClientsBySlaveId.TryGetValue(e.DeviceId, out var channelClient) || !channelClient.IsConnected)
        e.ModBusException = (byte)ModBusException.DeviceFailure;
      else
        channelClient.WriteSingleRegister(e).Result.CopyTo(e);
    }

    private void OnWriteMultipleRegisters(object sender, ModBusReadWriteEventArgs e)
    {
      // Uses the same unit-id lookup as the single-register write, and also blocks until the
      // channel replies.
      if (!_modBusChannelClientsBySlaveId.TryGetValue(e.DeviceId, out var channelClient) || !channelClient.IsConnected)
        e.ModBusException = (byte)ModBusException.DeviceFailure;
      else
        channelClient.WriteMultipleRegisters(e).Result.CopyTo(e);
    }

    private void OnReadInputRegisters(object sender, ModBusReadWriteEventArgs e)
    {
      // Input-register reads are answered by the channel too, not from a local cache.
      if (!_modBusChannelClientsBySlaveId.TryGetValue(e.DeviceId, out var channelClient) || !channelClient.IsConnected)
        e.ModBusException = (byte)ModBusException.DeviceFailure;
      else
        channelClient.ReadInputRegisters(e).Result.CopyTo(e);
    }

    private void OnReadHoldingRegisters(object sender, ModBusReadWriteEventArgs e)
    {
      // A unit id mapped to a channel that is not connected gets DeviceFailure, just like an
      // unknown unit id.
      if (!_modBusChannelClientsBySlaveId.TryGetValue(e.DeviceId, out var channelClient) || !channelClient.IsConnected)
        e.ModBusException = (byte)ModBusException.DeviceFailure;
      else
        channelClient.ReadHoldingRegisters(e).Result.CopyTo(e);
    }

    //Инкапсулирует обьект ModBusManager
    public static ModBusManager Run()
    {
      // Each call builds a new manager with its own Server and replaces Instance.
      return Instance = new ModBusManager();
    }
    public static ModBusManager Instance { get; private set; }

    public void ProfileConnected(AggregatorProfile profile, int port)
    {
      // A second connect of the same profile first disposes the old channel and releases its entry.
      DestroyChannelClient(profile);

      // CreateClient has already opened the connection by the time the channel is stored.
      var channel = CreateClient(profile, port);

      _modBusChannelClients[profile.Id] = channel;

      // The channel received the manager's state at creation; the current one is pushed only if
      // ServerState has been replaced since.
      if (!ReferenceEquals(channel.ServerState, ServerState))
        channel.UpdateServerState(ServerState);
    }

    public void ProfileDisconnected(AggregatorProfile profile)
    {
      DestroyChannelClient(profile);
    }

    private ModBusChannelClient CreateClient(AggregatorProfile profile, int port)
    {
      // Each profile's channel is reached on the loopback address at the given port, under the
      // path /modBusChannel.
      var channelClient = new ModBusChannelClient($"http://127.0.0.1:{port}/modBusChannel")
      {
        RegisterFunc = RegisterSlaveId,
        UnRegisterFunc = UnRegisterSlaveId,
        ServerState = ServerState,
        MasterClientsSource = () => MasterClients
      };
      channelClient.Open();

      return channelClient;
    }

    /// <summary>
    /// The first registration wins: a unit id already held by any channel, even the same one, is
    /// refused with false and a warning.
    /// </summary>
    private bool RegisterSlaveId(ModBusChannelClient channelClient, byte slaveId)
    {
      EventsLogger.Info(this, $"Попытка регистрации SlaveId {slaveId}");
      if (_modBusChannelClientsBySlaveId.TryGetValue(slaveId, out _))
      {
        EventsLogger.Warning(this, new Exception($"Неудачная попытка регистрации {slaveId}"), "");
        return false;
      }

      EventsLogger.Info(this, $"SlaveId {slaveId} зарегистрирован");

      _modBusChannelClientsBySlaveId[slaveId] = channelClient;
      return true;
    }

    private bool UnRegisterSlaveId(ModBusChannelClient channelClient, byte slaveId)
    {
      EventsLogger.Info(this, $"Удаление регистрации SlaveId {slaveId}");
      // Removes the entry whichever channel holds it; channelClient is not consulted, and the
      // answer is always true.
      _modBusChannelClientsBySlaveId.TryRemove(slaveId, out _);
      return true;
    }

    private void DestroyChannelClient(AggregatorProfile profile)
    {
      if (_modBusChannelClients.TryGetValue(profile.Id, out var channel))
      {
        // Wait blocks until disposal completes, and only then are the entries dropped.
        channel.Dispose().Wait();

        _modBusChannelClients.Remove(profile.Id, out _);

        // With no match, FirstOrDefault returns a pair whose Value is null, so the check passes
        // only for a real match; only the first unit id found for this channel is removed.
        var slaveIdPair = _modBusChannelClientsBySlaveId.FirstOrDefault(c => c.Value == channel);
        if (slaveIdPair.Value == channel)
          _modBusChannelClientsBySlaveId.TryRemove(slaveIdPair.Key, out _);
      }
    }
  }
}
