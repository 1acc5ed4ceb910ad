/*
 * Keeps a serial port open in the background and forwards received bytes. Open only sets IsActual
 * and queues GuardConnection, which polls each second, rebuilds the port when IsConnected is
 * false, probes it through CheckConnected and raises Connected; CloseConnection tears a port down
 * and raises Disconnected. Close clears IsActual so the loop ends, while Refresh and serial errors
 * only drop the port and leave reconnection to the loop.
 */
using System;
using System.Linq;
using System.IO.Ports;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;

using Rennodex.VirtualChromatograph.Common.Interfaces;


namespace Rennodex.VirtualChromatograph.EasySep
{
  internal class SerialConnection : NotifyPropertyChanged, ILcSerialConnection
  {
    SerialPort _serialPort;

    public string Port { get; set; }
    public SerialBaudRate BaudRate { get; set; }
    public bool Cts { get; set; }

    /// <summary>
    /// Reused for every read, so segments passed to DataReceived are valid only until the next
    /// read.
    /// </summary>
    readonly byte[] _buffer = new byte[64000];
    readonly object _writeSync = new object();

    public SerialConnection()
    {
      Cts = true;
      EventsLogger.Debug(this, "COM PORT NAMES: " + String.Join("; ", SerialPort.GetPortNames()));
    }

    void SerialErrorReceived(object sender, SerialErrorReceivedEventArgs e)
    {
      string message;

      switch (e.EventType)
      {
        case SerialError.RXOver:
          message = "An input buffer overflow has occurred. There is either no room in the input buffer, or a character was received after the end-of-file (EOF) character.";
          break;
        case SerialError.Overrun:
          message = "A character-buffer overrun has occurred. The next character is lost.";
          break;
        case SerialError.RXParity:
          message = "The hardware detected a parity error.";
          break;
        case SerialError.Frame:
          message = "The hardware detected a framing error.";
          break;
        case SerialError.TXFull:
          message = "The application tried to transmit a character, but the output buffer was full.";
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }

      EventsLogger.Debug(this, "Получена ошибка COM порта: {0}", message);
      EventsLogger.Debug(this, "Переподключаемся...");

      // While the connection is still wanted, dropping the port is enough because the running
      // guard loop reopens it; otherwise Close and Open start a new loop.
      if (IsActual)
      {
        Refresh();
        return;
      }
      Close();
      Open();
    }


    void SerialDataReceived(object sender, SerialDataReceivedEventArgs e)
    {
      try
      {
        var port = sender as SerialPort;
        if (port == null)
        {
          return;
        }

        // Reads whatever is available, up to 64000 bytes, into the shared buffer.
        var count = port.Read(_buffer, 0, _buffer.Length);
        if (count <= 0)
        {
          return;
        }
        
        DataReceived?.Invoke(new ArraySegment<byte>(_buffer, 0, count));
      }
      catch (Exception ex)
      {
        EventsLogger.Error(this, ex, "{C3478CF8-8D4D-457B-A506-5C28B49EFB01}");
      }
    }

    public event Action<ArraySegment<byte>> DataReceived;

    public bool Open()
    {
      try
      {
        // No port is opened here; the worker thread started below does it, so true only means the
        // loop was queued.
        IsActual = true;
        PanelThreadHelper.QueueUserWorkItem(GuardConnection);
        return true;
      }
      catch (Exception e)
      {
        EventsLogger.Error(this, e, "{85CE3C31-9C11-4E7F-9E3D-632F884A6BEC}");
      }

      return false;
    }

    public bool IsActual { get; set; }

    private void CreateSerialPort()
    {
      // The 115200 rate is only the construction value; callers set BaudRate and HandShake after
      // Open.
      _serialPort = new SerialPort(Port, 115200, Parity.None, 8, StopBits.One)
      {
        ReadBufferSize = 10240,
        WriteBufferSize = 10240,
        DtrEnable = true,
        RtsEnable = true,
        ReadTimeout = 3000,
        WriteTimeout = 3000
      };
      // These handlers are detached again in CloseConnection before the port is disposed.
      _serialPort.DataReceived += SerialDataReceived;
      _serialPort.PinChanged += SerialPortPinChanged;
      _serialPort.ErrorReceived += SerialErrorReceived;
    }

    /// <summary>
    /// Opens on the calling thread without GuardConnection or the CheckConnected probe, and reports
    /// any failure as false.
    /// </summary>
    public bool OpenSync()
    {
      try
      {
        CreateSerialPort();
        _serialPort.Open();
        _serialPort.BaudRate = (int) BaudRate;
        _serialPort.Handshake = HandShake;
        return true;
      }
      catch
      {
        return false;
      }
    }

    public void Refresh()
    {
      CloseConnection();
    }

    void GuardConnection()
    {
      while (IsActual)
      {
        try
        {
          Thread.Sleep(1000);
          if (IsConnected)
          {
            continue;
          }

          try
          {
            // While set, IsConnected reports false, so observers do not see the half-built port as
            // connected.
            _connecting = true;
            CloseConnection();

            // IsActual is rechecked between steps so that a Close called meanwhile stops the loop
            // before a new port is opened.
            if (!IsActual)
              break;
            
            CreateSerialPort();
            if (!IsActual)
              break;

            EventsLogger.Info(this, "Connecting to Port " + Port);
            _serialPort.Open();
            EventsLogger.Info(this, $"SerialPort is open = {_serialPort.IsOpen}");

            _serialPort.BaudRate = (int) BaudRate;
            _serialPort.Handshake = HandShake;

            EventsLogger.Info(this, "Checking is connected to Port " + Port);
            // A failed probe closes the port again and the next poll retries.
            if (!OnCheckConnected(_serialPort))
            {
              EventsLogger.Info(this, "CheckConnected to Port " + Port + " = false");
              CloseConnection();
              RaisePropertyChanged(nameof(IsConnected));
              continue;
            }

            EventsLogger.Info(this, "Connected to Port " + Port);
            if (!IsActual)
              break;

            Connected?.Invoke(this, EventArgs.Empty);
            RaisePropertyChanged(nameof(IsConnected));
          }
          finally
          {
            _connecting = false;
          }
        }
        catch (Exception e)
        {
          EventsLogger.Error(this, e, "{C023C9C5-73F7-43E0-9C1E-2184219A08F6}");
        }
      }
    }

    bool OnCheckConnected(SerialPort port)
    {
      // With no subscriber the port is accepted; with several, only the last handler's result
      // counts, as for any multicast delegate.
      return CheckConnected == null || CheckConnected(port);
    }

    public event Predicate<SerialPort> CheckConnected;

    public Handshake HandShake { get; set; }

    public bool IsConnected
    {
      get
      {
        // Also false while GuardConnection is rebuilding the port, even if the new port is already
        // open.
        return !_connecting && _serialPort != null && _serialPort.IsOpen;
      }
    }

    public void Close()
    {
      try
      {
        // IsActual is cleared first so the guard loop exits instead of reopening the port closed
        // here.
        IsActual = false;
        CloseConnection();
      }
      catch (Exception e)
      {
        EventsLogger.Error(this, e, "{10D59CB3-360A-4265-8319-168E92843B55}");
      }
    }

    public event EventHandler Connected;

    public event EventHandler Disconnected;

    void CloseConnection()
    {
      if (_serialPort == null)
      {
        return;
      }
      _serialPort.Close();
      _serialPort.DataReceived -= SerialDataReceived;
      _serialPort.ErrorReceived -= SerialErrorReceived;
      _serialPort.PinChanged -= SerialPortPinChanged;
      _serialPort.Dispose();
      _serialPort = null;

      // Fires on every teardown of an existing port, including reconnect attempts in
      // GuardConnection.
      Disconnected?.Invoke(this, EventArgs.Empty);
      RaisePropertyChanged(nameof(IsConnected));
    }

    void SerialPortPinChanged(object sender, SerialPinChangedEventArgs e)
    {
      
    }

    public void Write(byte[] data)
    {
      Write(new ArraySegment<byte>(data, 0, data.Length));
    }

    public void Write(ArraySegment<byte> data)
    {
      // Writes are dropped without error when no port is open; the lock keeps concurrent writers
      // from interleaving their bytes.
      var port = _serialPort;
      if(port == null || !port.IsOpen)
        return;
      
      if (data.Array != null)
        lock (_writeSync)
        {
          _serialPort.Write(data.Array, data.Offset, data.Count);
        }
    }

    bool _connecting;

    protected string GetConnectionInfo()
    {
      return Port;
    }
  }
}
