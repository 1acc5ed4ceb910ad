/*
 * Adapts a TCP client to the IInstrument interface that the panel uses for the loader. Connect
 * deserializes the connection parameters, replaces the client, re-subscribes its events and opens
 * it; received segments and connection changes are re-raised as OnDataReceived and
 * ConnectedStateChanged, which ASLoaderDevice handles. SendData writes to the client only while it
 * is connected. Parameter descriptions load from a named XML file at construction, and AddParam
 * creates each parameter once per device id, number and parameter id. Many interface members
 * return fixed values or do nothing.
 */
using Rennodex.Analytic31.CommonClasses;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Helpers;
using Rennodex.PeripheryPlugin.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;


namespace Rennodex.Periphery.ASLoader
{
    public class Instrument : BasePropertyChanged, IInstrument, IDiagnosticLogSupport
    {
        private Client _client;
        private readonly ParamInfoEngine _paramInfoEngine;
        private readonly RefParamInfos _refParamInfos;
        internal ConnectionParameters _connectionParams;
        private Params _params = new Params();
        private ParamInfos _paramInfos;
        private string _version;
        private string _serialNumber;

        public string PluginId
        {
            get { return Plugin.ID; }
        }

        public InstrumentNamespace NameSpace
        {
            get { return InstrumentNamespace.ASLoader; }
        }


        /// <summary>
        /// _paramInfos is created and loaded before _refParamInfos wraps it, and AddParam needs
        /// both.
        /// </summary>
        internal Instrument()
        {
            _paramInfoEngine = new ParamInfoEngine(this);
            LoadParamInfos(_paramInfos = new ParamInfos());
            _refParamInfos = new RefParamInfos(_paramInfos);
        }

        #region IInstrument Members
        public Params Params
        {
            get => _params;
            private set => SetProperty(ref _params, value, "Params");
        }

        public ParamInfos ParamInfos
        {
            get { return _paramInfos; }
        }


        protected void LoadParamInfos(ParamInfos paramInfos)
        {
            ParamInfoEngine.LoadParamInfos(paramInfos, "ASLoader_ParamInfos_Rus.xml");
        }


        /// <summary>
        /// False when no client has been created yet.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return _client != null && _client.IsConnected;
            }
        }

        public bool IsAllParamsLoaded
        {
            get { return true; }
        }

        public string GetModeText
        {
            get { return ""; }
        }

        public IInstrumentUnits Units { get; set; }

        public object Tag { get; set; }

        public string Version
        {
            get => _version;
            private set => SetProperty(ref _version, value, "Version");
        }

        public InstrumentSettings Settings
        {
            get { return null; }
        }

        public event EventHandler ConnectedStateChanged;

        public event Action<IInstrument> AllParametersLoaded;

        public event Action<IInstrument> OnShutDown;

        public event Action<IInstrument> OnConnectionFailed;


        public event Action<IInstrument> OnDataCorrupted;

        public string Model
        {
            get { return ""; }
        }

        public string SerialNumber
        {
            get => _serialNumber;
            set => SetProperty(ref _serialNumber, value, "SerialNumber");
        }

        /// <summary>
        /// Returns the stored parameter for deviceId, number and paramId when present. Otherwise
        /// the factory builds one with a placeholder ParamInfo in the ASLoader category, the info
        /// from the param info engine replaces it, and the result is stored. The cast through
        /// object lets a stored Param be returned as T; if it was built as another type, the cast
        /// throws InvalidCastException.
        /// </summary>
        public T AddParam<T>(string deviceId, int number, string paramId, Func<string, int, string, ParamInfo, T> factory)
            where T : Panel.Common.Param
        {
            var param = _params[deviceId, number, paramId];
            if (param == null)
            {
               
                param = factory(deviceId, number, paramId, new ParamInfo(deviceId, paramId, new DeviceInfo(deviceId, DeviceCategory.ASLoader, string.Empty)));
                param.Info = _paramInfoEngine.GetInfo(param, Params, _paramInfos, _refParamInfos, factory);

                _params[deviceId, number, paramId] = param;
            }
            return (T)(object)param;
        }

        public string CheckMode(ModeType modeType, string xml, int startChannel)
        {
            return "";
        }

        /// <summary>
        /// The previous client is unsubscribed first so its events stop reaching this instance. Any
        /// exception, for example from deserializing the connection string or opening the socket,
        /// is logged and not rethrown.
        /// </summary>
        public void Connect(string connection)
        {
            try
            {
                UnSubscribeClient();
                _connectionParams = ConnectionParameters.Deserialize(connection);
                
                _client = new ClientTcp(null)
                {
                    Ip =  new IPAddress(_connectionParams.Address),
                    Port = _connectionParams.Port
                };
                SubscribeClient();
                _client.Open();
            }
            catch (Exception e)
            {
                Rennodex.Converter.Logger.EventsLogger.Error(this, e, "ASLoader connecting");
            }
        }

        public void Connect(Client connection)
        {

        }

        public void Disconnect()
        {
            // Close runs before unsubscribing, so a Disconnected event the client raises during
            // Close still reaches ConnectedStateChanged.
            _client?.Close();
            UnSubscribeClient();
        }

        /// <summary>
        /// Removes the same four handlers SubscribeClient adds; both methods do nothing when there
        /// is no client.
        /// </summary>
        private void UnSubscribeClient()
        {
            if (_client == null)
                return;
            _client.DataReceived1 -= ClientDataReceived;
            _client.Connected -= RaiseClientConnectionStateChanged;
            _client.Disconnected -= RaiseClientConnectionStateChanged;
            _client.ConnectionFailed -= ClientConnectionFailed;
        }

        private void SubscribeClient()
        {
            if (_client == null)
                return;
            _client.DataReceived1 += ClientDataReceived;
            _client.Connected += RaiseClientConnectionStateChanged;
            _client.Disconnected += RaiseClientConnectionStateChanged;
            _client.ConnectionFailed += ClientConnectionFailed;
        }

        public event Action<ArraySegment<byte>> OnDataReceived;

        private void ClientDataReceived(ArraySegment<byte> segment)
        {
            OnDataReceived?.Invoke(segment);
        }

        private void RaiseClientConnectionStateChanged(object sender, EventArgs e)
        {
            ConnectedStateChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ClientConnectionFailed(object sender, EventArgs e)
        {
            OnConnectionFailed?.Invoke(this);
        }

        /// <summary>
        /// Data is dropped without notice when there is no connected client.
        /// </summary>
        public void SendData(byte[] data)
        {
            if (_client == null || !_client.IsConnected)
                return;
            _client.Write(data);
        }

        public void Dispose()
        {
        }

        public string GetModeXml(ModeType modeType)
        {
            return "";
        }


        public IEnumerable<UnitVersion> GetVersions()
        {
            return Enumerable.Empty<UnitVersion>();
        }

        public void Initialize(InstrumentSettings settings)
        {
        }

        public bool IsOnAnalysis(int channel)
        {
            return false;
        }

        /// <summary>
        /// Ignores the xml and returns the current parameter collection.
        /// </summary>
        public Params LoadModeParams(string xml)
        {
            return _params;
        }

        public void RefreshParamInfos()
        {

        }

        public void RemoveParam(Panel.Common.Param param)
        {
            _params.Remove(param);
        }

        public void ResendData()
        {

        }

        public void RunConfig()
        {
        }

        public void SetModeXml(ModeType modeType, string xml)
        {
        }


        public event Action<IDiagnosticLogSupport, ArraySegment<byte>> DiagDataRx;

        public event Action<IDiagnosticLogSupport, ArraySegment<byte>> DiagDataTx;

        public event Action<IDiagnosticLogSupport, string> DiagDataTextRx;

        public event Action<IDiagnosticLogSupport, string> DiagDataTextTx;
        #endregion
    }
}
