/*
 * Adapts a hydrogen generator to the panel's instrument interface over TCP or a serial port.
 * Connect parses a serialized connection string, replaces any existing client and wires up that
 * client's events. Received bytes go first to the diagnostic listeners and then to the
 * HydrogenGeneratorUltra device object, which sends its output back through Write. Connect and
 * disconnect notifications are passed to the device and raised again as ConnectedStateChanged.
 * _client is swapped only under _clientSync, while readers take a local copy of it. Parameters are
 * created on demand by AddParam and described from an XML file of parameter info that is loaded at
 * construction.
 */
using System;
using System.IO.Ports;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Passive.HydrogenGeneratorUltra
{
    public class Instrument : NotifyPropertyChanged, IInstrument, IDisposable, IDiagnosticLogSupport
    {
        private const string ParamInfosFileName = "HydrogenGeneratorUltra_ParamInfos_Rus.xml";
        private const int DefaultBaudRate = 115200;

        private readonly ParamInfoEngine _paramInfoEngine;
        private readonly RefParamInfos _refParamInfos;

        private readonly Params _params = new Params();
        private readonly ParamInfos _paramInfos = new ParamInfos();
        private readonly HydrogenGeneratorUltra _device;
        /// <summary>
        /// Null while disconnected. It is replaced only inside _clientSync, and Write and
        /// IsConnected copy it to a local first so that a concurrent CloseClient cannot null it
        /// between their check and their use.
        /// </summary>
        private Client _client;

        private readonly object _clientSync = new object();

        public string GetModeText { get; set; } = string.Empty;

        public Instrument()
        {
            // Order matters here: _paramInfos must be filled before RefParamInfos wraps it, and
            // AddParam uses both, so they are ready before the device is created and given this
            // instance.
            _paramInfoEngine = new ParamInfoEngine(this);
            ParamInfoEngine.LoadParamInfos(_paramInfos, ParamInfosFileName);
            _refParamInfos = new RefParamInfos(_paramInfos);

            // The device gets Write as its only way to send and a live IsConnected check, so it
            // never holds the client itself.
            _device = new HydrogenGeneratorUltra(Write, () => IsConnected);
            _device.AttachParams(this);
        }

        private void Write(byte[] data)
        {
            var client = _client;
            if (client == null || !client.IsConnected)
                return;

            // The transmit diagnostics fire only after data was handed to a connected client;
            // while disconnected, data is dropped without any event.
            client.Write(data);
            DiagDataTx?.Invoke(this, new ArraySegment<byte>(data));
            // Encoding.ASCII turns any byte above 127 into '?', so the text log is lossy for
            // binary frames, while the byte event carries the exact data.
            DiagDataTextTx?.Invoke(this, Encoding.ASCII.GetString(data));
        }

        public void Dispose()
        {
            // Closing the client first stops more data from reaching the device before the device
            // is disposed.
            CloseClient();
            _device.Dispose();
        }

        public event Action<IDiagnosticLogSupport, ArraySegment<byte>> DiagDataRx;
        public event Action<IDiagnosticLogSupport, ArraySegment<byte>> DiagDataTx;
        public event Action<IDiagnosticLogSupport, string> DiagDataTextRx;
        public event Action<IDiagnosticLogSupport, string> DiagDataTextTx;

        public void Initialize(InstrumentSettings settings) { Settings = settings; }

        public string PluginId => Plugin.ID;
        public InstrumentNamespace NameSpace => InstrumentNamespace.Passive;
        public Params Params => _params;
        public ParamInfos ParamInfos => _paramInfos;

        public void RefreshParamInfos() { }
        public void RunConfig() { }

        public void Connect(string connection)
        {
            var settings = ConnectionParameters.Deserialize(connection);
            // Monitor locks are reentrant, so the lock that CloseClient takes on _clientSync nests
            // inside this one, and the old client is fully detached before the new one is built.
            lock (_clientSync)
            {
                CloseClient();

                var client = CreateClient(settings);
                // Handlers are attached before Open so that a Connected or ConnectionFailed event
                // raised while opening is not missed.
                client.DataReceived1 += ClientDataReceived;
                client.Connected += ClientConnected;
                client.Disconnected += ClientDisconnected;
                client.ConnectionFailed += ClientConnectionFailed;
                _client = client;

                client.Open();
            }
        }

        private Client CreateClient(ConnectionParameters settings)
        {
            // Any connection type other than TCP falls through to a serial client.
            if (settings.ConnectionType == ConnectionType.TCP)
            {
                // The constructor callback does nothing. A port of 0 or below falls back to
                // Plugin.DefaultTcpPort, so a saved port of 0 gives 4001.
                var tcp = new ClientTcp(_ => { })
                {
                    Ip = new IPAddress(settings.Address),
                    Port = settings.Port > 0 ? settings.Port : Plugin.DefaultTcpPort
                };

                EventsLogger.Info(this, "Генератор водорода Ультра: подключение по TCP к {0}:{1}",
                                        tcp.Ip, tcp.Port);

                return tcp;
            }

            // A baud rate of 0 or below becomes 115200. CTS comes from the settings, while the
            // handshake is forced to None.
            var com = new ClientCom
            {
                Port = settings.ComPortName,
                BaudRate = settings.SerialPortBaudRate > 0 ? settings.SerialPortBaudRate : DefaultBaudRate,
                Cts = settings.Cts,
                HandShake = Handshake.None
            };

            EventsLogger.Info(this, "Генератор водорода Ультра: подключение к {0}, {1} бод, CTS {2}",
                                    com.Port, com.BaudRate, com.Cts);

            return com;
        }

        private void CloseClient()
        {
            lock (_clientSync)
            {
                var client = _client;
                // Returns without raising ConnectedStateChanged when no client exists, so repeated
                // Disconnect calls notify listeners only once.
                if (client == null)
                    return;

                // Handlers are removed before Close, so a Disconnected event that the client
                // raises while closing no longer reaches the device.
                _client = null;
                client.DataReceived1 -= ClientDataReceived;
                client.Connected -= ClientConnected;
                client.Disconnected -= ClientDisconnected;
                client.ConnectionFailed -= ClientConnectionFailed;
                client.Close();
            }

            // Raised after this lock is released, but when Connect calls this method, the outer
            // lock is still held.
            ConnectedStateChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ClientConnectionFailed(object sender, EventArgs e)
        {
            OnConnectionFailed?.Invoke(this);
        }

        private void ClientDisconnected(object sender, EventArgs e)
        {
            _device.OnDisconnected();
            ConnectedStateChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ClientConnected(object sender, EventArgs e)
        {
            _device.OnConnected();
            ConnectedStateChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ClientDataReceived(ArraySegment<byte> data)
        {
            DiagDataRx?.Invoke(this, data);
            DiagDataTextRx?.Invoke(this, Encoding.ASCII.GetString(
                                              data.Array, data.Offset, data.Count));
            // The device sees each chunk only after the diagnostic listeners have seen it.
            _device.OnData(data);
        }

        public void Connect(Client connection)
        {
            // Only the overload that takes a connection string can connect.
            throw new NotSupportedException();
        }

        public void Disconnect()
        {
            CloseClient();
        }

        public bool IsConnected
        {
            get
            {
                var client = _client;
                return client != null && client.IsConnected;
            }
        }

        /// <summary>
        /// Always true, because parameters need no separate loading step here.
        /// </summary>
        public bool IsAllParamsLoaded => true;
        public event EventHandler ConnectedStateChanged;
        public event Action<IInstrument> AllParametersLoaded;

        public string GetModeXml(ModeType modeType) { return ""; }
        public void SetModeXml(ModeType modeType, string xml) { }
        public IInstrumentUnits Units { get; set; }
        public Params LoadModeParams(string xml) { return null; }

        public T AddParam<T>(string deviceId, int number, string paramId,
                             Func<string, int, string, ParamInfo, T> factory) where T : Param
        {
            // Locking _params makes the lookup and the insert one step, so two callers asking for
            // the same device, number and id get the same instance.
            lock (_params)
            {
                var param = _params[deviceId, number, paramId];
                if (param == null)
                {
                    // The factory gets a placeholder ParamInfo in the Controller category with
                    // empty text, and the next line replaces it with the info that the engine
                    // resolves.
                    param = factory(deviceId, number, paramId,
                                       new ParamInfo(deviceId, paramId,
                                                     new DeviceInfo(deviceId, DeviceCategory.Controller, string.Empty)));
                    param.Info = _paramInfoEngine.GetInfo(param, Params, _paramInfos, _refParamInfos, factory);
                    _params[deviceId, number, paramId] = param;
                }
                return (T)param;
            }
        }

        public void RemoveParam(Param param)
        {
            lock (_params)
            {
                _params.Remove(param);
            }
        }

        public object Tag { get; set; }
        public string Version { get; set; }
        public void ResendData() { }
        public InstrumentSettings Settings { get; set; }
        public bool IsOnAnalysis(int channel) { return false; }
        public string Model { get; set; }
        public string SerialNumber => "NS";
        public IEnumerable<UnitVersion> GetVersions() { return new List<UnitVersion>(); }
        public event Action<IInstrument> OnShutDown;
        public event Action<IInstrument> OnConnectionFailed;
        public event Action<IInstrument> OnDataCorrupted;
        public string CheckMode(ModeType modeType, string xml, int startChannel) { return null; }
    }
}
