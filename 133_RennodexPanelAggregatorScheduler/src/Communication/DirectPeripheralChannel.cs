/*
 * Adapts one Client connection into a peripheral channel. Initialize moves the event subscriptions
 * from the previous client to the new one, passes the given bytes to DataReceived subscribers and
 * then reports the connection state. Afterwards, each client event is forwarded as
 * ConnectedStateChanged, a property-change notification, Disconnecting or DataReceived. SendData
 * and Reset act on whatever client is currently held, and SetSerialNumber writes into the
 * connection parameters and info that Initialize stored.
 */
using System;
using System.IO;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Peripheral.Common;

namespace Rennodex.Panel.Aggregator.Scheduler.Communication;

public class DirectPeripheralChannel : NotifyPropertyChanged, IDirectPeripheralChannel, IDisconnectablePeripheralChannel, IPeripheralChannel
{
    private Client _client;
    public ConnectionParameters Parameters;
    private InstrumentInfo _info;

    public DirectPeripheralChannel(IPeripheralPlugin plugin)
    {
        Owner = plugin;
    }

    /// <summary>
    /// The initial bytes are raised after the old client's handlers are removed and before the new
    /// client's handlers are added, so subscribers see them ahead of any data from the new client.
    /// With a null client nothing is subscribed, and IsConnected reports false.
    /// </summary>
    public void Initialize(Client client, InstrumentInfo info, byte[] data)
    {
        _info = info;
        Parameters = info.ConnectionParameters;
        InstrumentId = info.Id;
        if (_client != null)
        {
            _client.DataReceived -= ClientDataReceived;
            _client.Connected -= ClientConnected;
            _client.Disconnected -= ClientDisconnected;
            _client.ConnectionFailed -= ClientConnectionFailed;
            _client.Disconnecting -= ClientDisconnecting;
        }

        _client = client;
        RaiseDataReceived(data);
        if (_client != null)
        {
            _client.DataReceived += ClientDataReceived;
            _client.Connected += ClientConnected;
            _client.Disconnected += ClientDisconnected;
            client.ConnectionFailed += ClientConnectionFailed;
            _client.Disconnecting += ClientDisconnecting;
        }

        RaiseConnectedStateChanged(this, IsConnected);
        RaisePropertyChanged("IsConnected", "Name", "Client");
    }

    public string InstrumentId { get; private set; }

    private void ClientConnectionFailed(object sender, EventArgs e)
    {
        RaiseConnectedStateChanged(this, IsConnected);
        RaisePropertyChanged("IsConnected");
    }

    /// <summary>
    /// Catching here means an exception from a Disconnecting subscriber is logged rather than
    /// thrown back into the client's disconnect sequence.
    /// </summary>
    private void ClientDisconnecting(object sender, EventArgs e)
    {
        try
        {
            RaiseDisconnecting(this);
        }
        catch (Exception exception)
        {
            EventsLogger.Error(this, exception, "{6777483d-6891-4bbe-9e94-6adf182de307}");
        }
    }

    private void ClientDisconnected(object sender, EventArgs e)
    {
        RaiseConnectedStateChanged(this, IsConnected);
        RaisePropertyChanged("IsConnected");
    }

    private void ClientConnected(object sender, EventArgs e)
    {
        RaiseConnectedStateChanged(this, IsConnected);
        RaisePropertyChanged("IsConnected");
    }

    /// <summary>
    /// The buffer is sized to the stream's full Length and filled with one Read call, so
    /// subscribers get a new array for each received stream.
    /// </summary>
    private void ClientDataReceived(Stream stream)
    {
        byte[] array = new byte[stream.Length];
        stream.Read(array, 0, array.Length);
        RaiseDataReceived(array);
    }

    public event Action<byte[]> DataReceived;

    /// <summary>
    /// Data sent while there is no client, or while it is disconnected, is silently dropped.
    /// </summary>
    public void SendData(byte[] data)
    {
        if (_client == null || !_client.IsConnected)
        {
            return;
        }

        _client.Write(data);
    }

    public int GetInletsCount()
    {
        return 1;
    }

    public int GetStartChannelsCount()
    {
        return 1;
    }

    public bool IsConnected => _client is { IsConnected: true };

    public string Name
    {
        get
        {
            if (_client != null)
            {
                return _client.ToString();
            }

            return null;
        }
    }

    public event Action<IPeripheralChannel, bool> ConnectedStateChanged;
    public event Action<IPeripheralChannel> Disconnecting;
    /// <summary>
    /// Parameters and _info are set only by Initialize, so this method needs Initialize to have run
    /// first; otherwise it dereferences null.
    /// </summary>
    public void SetSerialNumber(string serialNumber)
    {
        Parameters.Serial = serialNumber;
        _info.SerialNumber = serialNumber;
    }

    protected virtual void RaiseDisconnecting(IPeripheralChannel obj)
    {
        this.Disconnecting?.Invoke(obj);
    }

    public IPeripheralPlugin Owner { get; }

    /// <summary>
    /// Without a client this only logs. Otherwise the client is closed and reopened, and
    /// PrepareConnection runs between the two with an empty body.
    /// </summary>
    public void Reset()
    {
        EventsLogger.Info(this, "Выполняю переподключение по запросу плагина");
        if (_client == null)
        {
            return;
        }

        _client.Close();
        PrepareConnection(_client);
        _client.Open();
    }

    private void PrepareConnection(Client abstractClient)
    {
    }

    protected virtual void RaiseDataReceived(byte[] obj)
    {
        // The handler is copied to a local first, so a subscriber removed between the null check
        // and the call cannot cause a null invocation.
        Action<byte[]> dataReceived = this.DataReceived;
        if (dataReceived != null)
        {
            dataReceived(obj);
        }
    }

    protected virtual void RaiseConnectedStateChanged(IPeripheralChannel arg1, bool arg2)
    {
        Action<IPeripheralChannel, bool> connectedStateChanged = this.ConnectedStateChanged;
        if (connectedStateChanged != null)
        {
            connectedStateChanged(arg1, arg2);
        }
    }

    public Client Client => _client;
}
