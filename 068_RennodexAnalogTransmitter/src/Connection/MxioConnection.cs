/*
 * Keeps an MXIO connection to an I/O module alive from a background thread. Open starts a guardian
 * loop that checks IsConnected every 1.5 seconds and calls the MXIO connect function whenever it
 * is false. When the state changes, the loop raises a property change. Changing Ip or Password
 * calls Close and then Open, so the loop reconnects with the new settings. After a successful
 * connect, the subclass hook OnConnected runs before the Connected event. Close clears the loop
 * flag, disconnects the handle and resets it to zero.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Serialization;

using Rennodex.Converter.Logger;

using MOXA_CSharp_MXIO;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.AnalogTransmitter.Helpers;

namespace Rennodex.AnalogTransmitter.Connection;

public abstract class MxioConnection : NotifyPropertyChanged, IConnection
{
    [XmlIgnore]
    public IPAddress? Ip
    {
        get
        {
            return _ip;
        }
        set
        {
            // Returns early when the address is unchanged, so setting the same address does not
            // force a reconnect; static Equals also handles null on either side.
            if (Equals(_ip, value))
            {
                return;
            }
            _ip = value;
            RaisePropertyChanged("Ip", "IpAddressAsString");
            // Close zeroes the handle, so the guardian loop sees a lost connection on its next
            // pass and connects to the new address.
            Close();
            Open();
        }
    }

    [XmlElement(ElementName = "Ip")]
    public string? IpAddressAsString
    {
        get
        {
            return Ip?.ToString();
        }
        set
        {
            // Empty or unparsable text sets Ip to null. For example, "abc" clears the address, and
            // Connect then returns without trying until a valid address is set.
            Ip = !string.IsNullOrEmpty(value) && IPAddress.TryParse(value, out var ip) ? ip : null;
        }
    }

    public string Password
    {
        get => _password;
        set
        {
            if (_password == value)
            {
                return;
            }
            _password = value;
            RaisePropertyChanged("Password");
            Close();
            Open();
        }
    }

    /// <summary>
    /// True only when a handle has been obtained and the last MXIO call returned 0. After Close,
    /// the zeroed handle makes this false whatever Disconnect returned.
    /// </summary>
    public bool IsConnected => ConnectionHandle != 0 && LastResult == 0;

    public bool Open()
    {
        _isConnectionActual = true;
        // A guardian thread that is still alive is reused. Because the flag was just set back to
        // true, it keeps looping instead of exiting after its sleep.
        if (_guardianThread != null && _guardianThread.IsAlive)
        {
            return false;
        }
        _guardianThread = PanelThreadHelper.StartThread(GuardConnection);
        return true;
    }

    private void GuardConnection()
    {
        while (_isConnectionActual)
        {
            try
            {
                // Reads the state once, so the same value decides both whether to connect and
                // whether to report a change.
                var isConnected = IsConnected;
                if (!isConnected)
                {
                    Connect();
                }
                if (_lastConnected != isConnected)
                {
                    RaisePropertyChanged("IsConnected");
                    _lastConnected = isConnected;
                }
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{3FAC9B9F-D9F1-42B5-A1FA-383A7F63E871}");
            }
            Thread.Sleep(1500);
        }
    }

    private void Connect()
    {
        try
        {
            // Drops any open session first. Close clears the loop flag, so the flag is set back to
            // keep the guardian running.
            if (IsConnected)
            {
                Close();
                _isConnectionActual = true;
            }

            if (Ip == null)
            {
                return;
            }

            var support = Encoding.UTF8.GetBytes(Ip.ToString());
            // The handle comes back in the one-element array and the status code goes into
            // LastResult; together they decide IsConnected.
            LastResult = MXIO_CS.MXEIO_E1K_Connect(support, 502, 1000U, _connectionHandles, Encoding.UTF8.GetBytes(Password));
            if (IsConnected)
            {
                OnConnected();
                RaiseConnected();
            }
        }
        catch (Exception ex)
        {
            EventsLogger.Error(this, ex, "{AD023E73-10EC-4A3C-BEB1-4BEF495A404D}");
        }
    }

    protected abstract void OnConnected();

    protected int LastResult { get; set; }

    /// <summary>
    /// The handle sits in a one-element array so that the MXIO connect call can fill it in.
    /// </summary>
    protected int ConnectionHandle => _connectionHandles[0];

    public void Close()
    {
        // Clearing the flag lets the guardian loop exit after its current sleep, unless Open sets
        // the flag again first.
        _isConnectionActual = false;
        try
        {
            LastResult = MXIO_CS.MXEIO_Disconnect(ConnectionHandle);
            _connectionHandles[0] = 0;
            RaisePropertyChanged("IsConnected");
        }
        catch (Exception ex)
        {
            EventsLogger.Error(this, ex, "{6D405AA2-5054-4825-BDD5-875F8D6A576C}");
        }
    }

    public event EventHandler? Connected;
    
    protected void RaiseConnected() => Connected?.Invoke(this, EventArgs.Empty);
    
    private readonly int[] _connectionHandles = new int[1];

    private readonly object _sync = new();

    private string _password = string.Empty;

    private bool _isConnectionActual;
    private Thread? _guardianThread;
    private IPAddress? _ip;

    private bool _lastConnected;
}
