/*
 * Turns a live list of instrument connection settings into peripheral devices. It creates a client
 * for each connection, probes it, and hands it to whichever plugin recognizes it. Clients follow
 * the observable list but are only opened by Connect, which rebuilds them on a worker thread. On
 * connect, a client whose settings already name a plugin is bound at once. Otherwise SendRequests
 * writes probe requests while ClientDataReceived gathers replies and asks each direct-connected
 * plugin to recognize them. AssociatePlugin then builds the device, records the plugin id in the
 * settings and adds the device to the locked list.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Peripheral.Common;
using Rennodex.Panel.Peripheral.Common.Exceptions;

namespace Rennodex.Panel.Aggregator.Scheduler.Communication;

public class DirectPeripheralManager : IPeripheralDeviceManager, IDisposable
{
    public IList<KeyValuePair<IPeripheralDevice, IPeripheralPlugin>> Devices
    {
        get
        {
            lock (_devs)
            {
                // Returns a copy taken under the lock, so callers can enumerate it while worker
                // threads add or clear devices.
                return _devs.ToList();
            }
        }
    }

    public event Action<IPeripheralDeviceManager>? DevicesCollectionChanged;

    /// <summary>
    /// Built-in probe request, sent alongside the plugins' own requests and used on reconnect when
    /// the bound plugin offers none.
    /// </summary>
    private static readonly byte[] Request = { 0xC0, 0x01, 0xF1, 0xE1, 0xC1 };

    private readonly AggregatorEngine _aggregator;
    private readonly PeripheralDeviceFactory _deviceFactory;
    private readonly List<KeyValuePair<IPeripheralDevice, IPeripheralPlugin>> _devs = [];
    /// <summary>
    /// Bytes received from each client since it last connected and not yet recognized by any
    /// plugin; ClientConnected resets the entry to empty.
    /// </summary>
    private readonly ConcurrentDictionary<Client, byte[]> _initialBuffers = new();
    private ConcurrentDictionary<Client, ManualResetEvent> _requestController = new();
    /// <summary>
    /// Maps each live client to the settings it was created from; RemoveClient finds a client by
    /// searching these values.
    /// </summary>
    private readonly ConcurrentDictionary<Client, InstrumentInfo> _connections = new();
    /// <summary>
    /// Holds the device bound to each client; while an entry exists, incoming data is not used for
    /// recognition and probing stops.
    /// </summary>
    private readonly ConcurrentDictionary<Client, IPeripheralDevice> _devices = new();

    public DirectPeripheralManager(ObservableCollection<InstrumentInfo> connections, AggregatorEngine aggregator, PeripheralDeviceFactory deviceFactory)
    {
        _aggregator = aggregator;
        _deviceFactory = deviceFactory;
        // Clients are created, and their events hooked, for connections already in the list, but
        // they are not opened until Connect.
        connections.ProcessAll(c => CreateClient(c));
        connections.CollectionChanged += ConnectionsCollectionChanged;
    }

    private void ConnectionsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Removals run before additions, so a replaced item closes its old client before a new one
        // is made.
        if (e.OldItems is not null)
        {
            foreach (var connection in e.OldItems.OfType<InstrumentInfo>())
            {
                RemoveClient(connection);
            }
        }

        if (e.NewItems is not null)
        {
            foreach (var connection in e.NewItems.OfType<InstrumentInfo>())
            {
                CreateClient(connection);
            }
        }
    }
        
    public void Connect()
    {
        PanelThreadHelper.QueueUserWorkItem(() =>
        {
            // The devices of an earlier Connect leave the list before their clients are replaced.
            Disconnect();

            // A snapshot is iterated because the loop removes and re-adds entries in the same
            // dictionary.
            foreach (var keyValue in _connections.ToArray())
            {
                // The old client is unsubscribed, closed and dropped, its device disposed, and a
                // fresh client created, so each Connect opens new links rather than reusing closed
                // ones or leaving earlier ones open.
                RemoveClient(keyValue.Value);
                if (_devices.TryRemove(keyValue.Key, out var device))
                {
                    device.Dispose();
                }
                var client = CreateClient(keyValue.Value)!;
                _connections[client] = keyValue.Value;

                client.Open();

                if (client is ClientTcp tcp)
                {
                    PrepareMoxa(tcp.Ip);
                }
            }
        });
    }

    /// <summary>
    /// A TCP connection gets a client built from its address and port, a serial one gets no client,
    /// and any other type throws. A created client is registered in the connection map and has all
    /// four handlers attached before it is returned, so Connect only has to open it.
    /// </summary>
    private Client? CreateClient(InstrumentInfo info)
    {
        Client? client = null;
        switch (info.ConnectionParameters.ConnectionType)
        {
            case ConnectionType.Tcp:
                client = new ClientTcp(client1 => { })
                {
                    Ip = new System.Net.IPAddress(info.ConnectionParameters.Address),
                    Port = info.ConnectionParameters.Port
                };
                break;
            case ConnectionType.Serial:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        if (client is null)
        {
            return null;
        }

        _connections[client] = info;

        client.DataReceivedEx += ClientDataReceived;
        client.Connected += ClientConnected;
        client.Disconnected += ClientDisconnected;
        client.ConnectionFailed += ClientFailed;

        return client;
    }

    private void RemoveClient(InstrumentInfo connection)
    {
        // The search is by value equality; when nothing matches, FirstOrDefault yields a default
        // pair whose key is null, and nothing is done.
        var pair = _connections.FirstOrDefault(p => Equals(p.Value, connection));
        if (pair.Key == null)
        {
            return;
        }

        // Handlers are detached before Close, so nothing the client raises from then on reaches
        // this manager.
        pair.Key.DataReceivedEx -= ClientDataReceived;
        pair.Key.Connected -= ClientConnected;
        pair.Key.Disconnected -= ClientDisconnected;
        pair.Key.ConnectionFailed -= ClientFailed;
        pair.Key.Close();

        _connections.TryRemove(pair.Key, out _);
    }

    private void ClientFailed(object? sender, EventArgs e)
    {
        var client = sender as Client;
        if (client is null)
        {
            return;
        }

        EventsLogger.Info(this, "Периферийное устройство {0} отключилось.", client);

        // A failed attempt is logged like a disconnect, and listeners are told to re-read Devices.
        RaiseDevicesCollectionChanged(this);

        if (sender is ClientTcp tcp)
        {
            PrepareMoxa(tcp.Ip);
        }
    }


    private void PrepareMoxa(System.Net.IPAddress ip)
    {
    }

    private void ClientDisconnected(object? sender, EventArgs e)
    {
        var client = sender as Client;
        if (client is null)
        {
            return;
        }

        // The client's device stays in the device map, so a later reconnect of the same client
        // finds it and skips probing.
        EventsLogger.Info(this, "Периферийное устройство {0} отключилось.", client);

        RaiseDevicesCollectionChanged(this);
    }

    private void ClientConnected(object? sender, EventArgs e)
    {
        var client = sender as Client;
        if (client is null)
        {
            return;
        }

        // Each new connection starts recognition from an empty buffer, dropping bytes left over
        // from an earlier session.
        _initialBuffers[client] = new byte[0];

        EventsLogger.Info(this, "Периферийное устройство {0} подключилось.", client);

        var configuration = _connections[client];

        // Settings name a plugin once AssociatePlugin has bound this connection before. The client
        // is then bound directly with no probe bytes, and a device that needs it is initialized on
        // each such connect.
        if (!string.IsNullOrEmpty(configuration.PluginId))
        {
            var plugin = PeripheralPluginManager.Instance[configuration.PluginId!];
            if (plugin is not null)
            {
                if (AssociatePlugin(client, plugin, []) is IInitializablePeripheralDevice initializablePluginAssociated)
                {
                    initializablePluginAssociated.Initialize();
                }

                return;
            }
        }

        // Reached when no plugin is named, or when the named plugin is not registered.
        SendRequests(client);

        RaiseDevicesCollectionChanged(this);
    }

    private void SendRequests(Client client)
    {
        // Each plugin that supports an interactive check contributes a request built from the
        // client's string form; the built-in request is appended last.
        var requests = PeripheralPluginManager.Instance.Plugins.OfType<IInteractiveCheckSupportPeripheralPlugin>()
            .Select(p => p.GetRequest(client.ToString()!))
            .ToList();

        requests.Add(Request);
            
        PanelThreadHelper.QueueUserWorkItem(
            () =>
            {
                // A client that already has a device gets a single request. That is its plugin's
                // own request, or the built-in one if the plugin has no interactive check or
                // Disconnect has cleared the device from the list.
                if (_devices.TryGetValue(client, out var device))
                {
                    IInteractiveCheckSupportPeripheralPlugin? plugin;
                    lock (_devs)
                    {
                        plugin = _devs.FirstOrDefault(d => d.Key == device).Value as IInteractiveCheckSupportPeripheralPlugin;
                    }
                    SendRequest(client, plugin?.GetRequest(client.ToString()!) ?? Request);

                    return;
                }

                // Requests go out longest first, one per second, stopping when the client
                // disconnects or a device has been bound. Take plugin requests of 8, 5 and 8 bytes
                // plus the 5-byte built-in: the stable sort sends the first 8, the second 8, the
                // plugin's 5, then the built-in.
                foreach (var request in requests.OrderByDescending(r => r.Length))
                {
                    if (!client.IsConnected)
                    {
                        return;
                    }

                    if (_devices.TryGetValue(client, out device))
                    {
                        return;
                    }

                    SendRequest(client, request);

                    Thread.Sleep(1000);
                }
            });
    }

    /// <summary>
    /// Write failures are logged rather than thrown, so one failed request does not end the probing
    /// loop.
    /// </summary>
    private void SendRequest(Client client, byte[] request)
    {
        try
        {
            client.Write(request);

            EventsLogger.Info(
                this,
                "{0} <<< {1}",
                client,
                string.Join(" ", request.Select(b => b.ToString("X2"))));
        }
        catch (Exception e)
        {
            EventsLogger.Error(this, e);
        }
    }

    private void ClientDataReceived(Client sender, Stream stream)
    {
        if (_devices.TryGetValue(sender, out _))
        {
            return;
        }

        // The whole stream is read from its start, whatever its current position.
        stream.Position = 0;
        var data = new byte[stream.Length];
        stream.Read(data, 0, data.Length);

        EventsLogger.Info(this,
            "{0} >>> {1}",
            sender,
            string.Join(" ", data.Select(b => b.ToString("X2"))));

        // New bytes are appended to everything received since connect, so plugins always test the
        // full accumulated buffer.
        _initialBuffers.TryGetValue(sender, out var initialBuffer);
        data = initialBuffer is null ? data : initialBuffer.Concat(data).ToArray();
        _initialBuffers[sender] = data;

        // The first direct-connected plugin that accepts the buffer wins; a plugin whose check
        // throws counts as not matching.
        var plugin = PeripheralPluginManager.Instance.Plugins.OfType<IDirectConnectedPlugin>()
            .FirstOrDefault(p =>
            {
                try
                {
                    return p.CheckSupport(data);
                }
                catch
                {
                    return false;
                }
            });

        if (plugin is null)
        {
            // With no match after more than 2000 accumulated bytes the client is closed. For
            // example, 1500 bytes followed by 600 give 2100 and end the connection.
            if (data.Length > 2000)
            {
                sender.Close();
            }

            return;
        }

        AssociatePlugin(sender, plugin, data);
    }

    /// <summary>
    /// A second call for the same client only raises the change event and returns the existing
    /// device. A new device's master is tied to the aggregator, and its channel receives the
    /// client, the settings and the bytes that led to recognition.
    /// </summary>
    private IPeripheralDevice AssociatePlugin(Client sender, IPeripheralPlugin plugin, byte[] data)
    {
        if (_devices.TryGetValue(sender, out var existDevice))
        {
            RaiseDevicesCollectionChanged(this);
            return existDevice;
        }

        EventsLogger.Info(this, "Канал {0} передан плагину {1}", sender, plugin.Id);
        var device = _deviceFactory[plugin, _connections[sender].ConnectionParameters];

        ((PeripheralMaster)device.Communication.Master).Initialize(_aggregator);

        var configuration = _connections[sender];
        // Storing the plugin id in the shared settings lets the next ClientConnected bind directly
        // without probing.
        configuration.PluginId = plugin.Id;

        ((DirectPeripheralChannel)device.Communication.Channel).Initialize(sender, configuration, data);

        // The device map is filled before the list, so data arriving meanwhile is already ignored
        // by ClientDataReceived.
        _devices[sender] = device;

        EventsLogger.Debug(this, $"Добавляю подключенное периферийное устройство {configuration.ConnectionParameters}");
        lock (_devs)
        {
            _devs.Add(new KeyValuePair<IPeripheralDevice, IPeripheralPlugin>(device, plugin));
        }
        RaiseDevicesCollectionChanged(this);

        return device;
    }

    public void Disconnect()
    {
        // Devices are cleared from the list but stay in the per-client map, so a reconnect of the
        // same client reuses them; Connect, which replaces the clients, disposes them.
        _connections.Keys.ProcessAll(c => c.Close());

        lock (_devs)
        {
            _devs.Clear();
        }
        RaiseDevicesCollectionChanged(this);
    }

    protected virtual void RaiseDevicesCollectionChanged(IPeripheralDeviceManager obj)
    {
        EventsLogger.Debug(this, $"!!!!!!!!!!!! RaiseDevicesCollectionChanged devs = {_devs.Count} devices = {_devices.Count}");
        DevicesCollectionChanged?.Invoke(obj);
    }

    public void Dispose()
    {
        Disconnect();

        // Clients are closed and listed devices cleared first; then clients are unhooked and
        // dropped, and only then are all devices disposed and forgotten.
        _connections.Values.ProcessAll(RemoveClient);
        _devices.ProcessAll(d => d.Value.Dispose());
        _devices.Clear();
    }
}
