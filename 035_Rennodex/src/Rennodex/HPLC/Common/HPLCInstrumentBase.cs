/*
 * Abstract base for HPLC instruments that holds the instrument's parameters and their
 * descriptions, talks to the device through a TCP client, and turns client events into instrument
 * events. Derived classes supply the device id, the parameter sources, the parameter descriptions
 * and the handling of received data. The constructor builds the lookup state that AddParam and
 * RefreshParamInfos later use. Connect replaces the client and rewires its events before opening
 * it. Mode XML is read and written through ModeHelper over the shared Params collection.
 * InstrumentStage raises both property-change and StageChanged notifications.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.HPLC.Common.Helpers;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Modes;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Common.Primitives;

namespace Rennodex.HPLC.Common
{
    public abstract class HPLCInstrumentBase : NotifyPropertyChanged, IInstrument, IDiagnosticLogSupport, ISingleStartInstrument, ILicenseDependentInstrument
    {
        /// <summary>
        /// Replaced by each Connect(string) call. It stays null until the first call, which is why
        /// Disconnect and UnSubscribeClient check it.
        /// </summary>
        protected ClientTcp Client;
        private readonly RefParamInfos _refParamInfos;
        private readonly ParamInfoEngine _paramInfoEngine;
        private readonly FlatParams<byte> _flatParams;
        private InstrumentStage _instrumentStage;

        /// <summary>
        /// LoadParamInfos, GetDeviceId and GetParamSources are called from this base constructor.
        /// Their overrides therefore run before the derived constructor body and cannot rely on
        /// anything that body sets.
        /// </summary>
        protected HPLCInstrumentBase()
        {
            Params = new Params();
            ParamInfos = new ParamInfos();
            LoadParamInfos(ParamInfos);
            EventsLogger.Debug(this, $"ParamInfo.Count == {ParamInfos.Count}");
            // Built after LoadParamInfos, so it wraps a ParamInfos collection that is already
            // filled.
            _refParamInfos = new RefParamInfos(ParamInfos);
            _paramInfoEngine = new ParamInfoEngine(this);
            // Wraps the derived class's parameter sources in a generated container type named
            // after the device id.
            var common = new CommonModelFactory(GetDeviceId())
                .CreateCommonObject(GetParamSources());
            _flatParams = new FlatParams<byte>(common, this);
        }

        public abstract string PluginId { get; }
        protected abstract IEnumerable<INotifyPropertyChanged> GetParamSources();
        protected abstract string GetDeviceId();
        protected abstract void LoadParamInfos(ParamInfos paramInfos);

        public abstract void RunConfig();

        protected abstract void ClientDataReceived(ArraySegment<byte> arraySegment);

        public abstract void ResendData();
        public abstract bool IsOnAnalysis(int channel);

        public virtual void Dispose()
        {
        }

        public event Action<IDiagnosticLogSupport, ArraySegment<byte>> DiagDataRx;
        public event Action<IDiagnosticLogSupport, ArraySegment<byte>> DiagDataTx;
        public event Action<IDiagnosticLogSupport, string> DiagDataTextRx;
        public event Action<IDiagnosticLogSupport, string> DiagDataTextTx;

        public void Initialize(InstrumentSettings settings)
        {
            Settings = settings;
        }

        public InstrumentNamespace NameSpace => InstrumentNamespace.HPLC;

        public Params Params { get; private set; }
        public ParamInfos ParamInfos { get; private set; }

        /// <summary>
        /// Reloads the descriptions into the same ParamInfos collection, then recomputes Info for
        /// each existing parameter against the reloaded set.
        /// </summary>
        public void RefreshParamInfos()
        {
            LoadParamInfos(ParamInfos);
            // ToArray takes a snapshot, so the loop works on the parameters present when it
            // starts.
            foreach (var p in Params.ToArray())
            {
                p.Info = _paramInfoEngine.GetInfo(p, Params, ParamInfos, _refParamInfos, null);
            }
        }

        public abstract string Model { get; set; }

        /// <summary>
        /// The connection string is deserialized into an address and a port for a new TCP client.
        /// </summary>
        public void Connect(string connection)
        {
            // Handlers are detached from the previous client first, so its events no longer reach
            // this instance once it is replaced.
            UnSubscribeClient(Client);
            Client = new ClientTcp(c => { });
            var parameters = ConnectionParameters.Deserialize(connection);
            Client.Ip = new IPAddress(parameters.Address);
            Client.Port = parameters.Port;
            // Handlers are attached before Open, so events raised while opening are already
            // handled.
            SubscribeClient(Client);
            Client.Open();
        }
        
        private void SubscribeClient(ClientTcp client)
        {
            Client.DataReceived1 += ClientDataReceived;
            Client.Connected += ClientConnected;
            Client.Disconnected += ClientDisconnected;
            Client.ConnectionFailed += ClientConnectionFailed;
        }

        /// <summary>
        /// When the stage is Corrupted at disconnect time, OnDataCorrupted is raised before
        /// ConnectedStateChanged. ConnectedStateChanged is raised in either case.
        /// </summary>
        protected virtual void ClientDisconnected(object sender, EventArgs e)
        {
            if (InstrumentStage == InstrumentStage.Corrupted)
            {
                OnDataCorrupted?.Invoke(this);
            }
            ConnectedStateChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void ClientConnected(object sender, EventArgs e)
        {
            ConnectedStateChanged?.Invoke(this, EventArgs.Empty);
        }

        private void UnSubscribeClient(ClientTcp client)
        {
            if (Client == null)
            {
                return;
            }
            Client.DataReceived1 -= ClientDataReceived;
            Client.Connected -= ClientConnected;
            Client.Disconnected -= ClientDisconnected;
            Client.ConnectionFailed -= ClientConnectionFailed;
        }

        private void ClientConnectionFailed(object sender, EventArgs e)
        {
            OnConnectionFailed?.Invoke(this);
        }

        public void Connect(Client connection)
        {
            throw new NotSupportedException();
        }
        
        public void Disconnect()
        {
            if (Client == null)
            {
                return;
            }
            Client.Close();
        }

        /// <summary>
        /// False while no client has been created.
        /// </summary>
        public bool IsConnected => Client?.IsConnected == true;
        public bool IsAllParamsLoaded => true;
        public string GetModeText { get; set; }
        public event EventHandler ConnectedStateChanged;
        public event Action<IInstrument> AllParametersLoaded;

        protected void RaiseAllParamsLoaded()
        {
            AllParametersLoaded?.Invoke(this);
        }

        public string GetModeXml(ModeType modeType)
        {
            // The selector returns the same Params collection whatever type it is given.
            return ModeHelper.GetModeXml(modeType, type => Params, PluginId, "_versions.Center");
        }

        public void SetModeXml(ModeType modeType, string xml)
        {
            // LoadParamInfos is passed along so ModeHelper can reload the descriptions.
            ModeHelper.SetModeXml(this, modeType, xml, LoadParamInfos);
        }

        public IInstrumentUnits Units { get; set; }

        public Params LoadModeParams(string xml)
        {
            return null;
        }

        /// <summary>
        /// Looks the parameter up by the triple (deviceId, number, paramId). The factory runs only
        /// when that key is absent, so a second call with the same triple returns the stored
        /// instance. A stored parameter of another type makes the cast throw InvalidCastException.
        /// </summary>
        public T AddParam<T>(string deviceId, int number, string paramId, Func<string, int, string, ParamInfo, T> factory)
            where T : Param
        {
            var parameter = Params[deviceId, number, paramId];
            if (parameter == null)
            {
                // The factory gets a placeholder description with an Undefined device category.
                // The next line replaces it with the engine's result, which also receives the
                // factory.
                parameter = factory(deviceId, number, paramId, new ParamInfo(deviceId, paramId, new DeviceInfo(deviceId, DeviceCategory.Undefined, string.Empty)));
                parameter.Info = _paramInfoEngine.GetInfo(parameter, Params, ParamInfos, _refParamInfos, factory);
                parameter.Owner = this;
                Params[deviceId, number, paramId] = parameter;
            }
            return (T) parameter;
        }

        /// <summary>
        /// Owner is cleared after removal, so the parameter no longer points back at this
        /// instrument.
        /// </summary>
        public void RemoveParam(Param param)
        {
            Params.Remove(param);
            param.Owner = null;
        }

        public object Tag { get; set; }
        public string Version { get; set; }
        public InstrumentSettings Settings { get; private set; }

        /// <summary>
        /// By default this yields an empty sequence.
        /// </summary>
        public virtual IEnumerable<UnitVersion> GetVersions()
        {
            yield break;
        }

        public event Action<IInstrument> OnShutDown;
        public event Action<IInstrument> OnConnectionFailed;
        public event Action<IInstrument> OnDataCorrupted;

        protected void RaiseConnectionFailed()
        {
            OnConnectionFailed?.Invoke(this);
        }

        public string CheckMode(ModeType modeType, string xml, int startChannel)
        {
            return ModeHelper.CheckMode(this, modeType, xml, startChannel, (param, param1) => null);
        }

        /// <summary>
        /// These raisers are virtual, so derived classes can intercept diagnostic traffic before it
        /// reaches subscribers.
        /// </summary>
        protected virtual void RaiseDiagDataRx(ArraySegment<byte> data)
        {
            DiagDataRx?.Invoke(this, data);
        }

        protected virtual void RaiseDiagDataTextRx(string obj)
        {
            DiagDataTextRx?.Invoke(this, obj);
        }

        protected virtual void RaiseDiagDataTx(ArraySegment<byte> obj)
        {
            DiagDataTx?.Invoke(this, obj);
        }


        protected virtual void RaiseDiagDataTextTx(string obj)
        {
            DiagDataTextTx?.Invoke(this, obj);
        }

        /// <summary>
        /// The name used when raising PropertyChanged for InstrumentStage.
        /// </summary>
        public static string InstrumentStagePropertyName = "InstrumentStage";

        [MeasuredParameter]
        public InstrumentStage InstrumentStage
        {
            get => _instrumentStage;
            set
            {
                // The old value is captured before SetProperty overwrites the field, so
                // StageChanged can report both values.
                var oldValue = _instrumentStage;
                SetProperty(ref _instrumentStage, value, InstrumentStagePropertyName);
                // Raised on every assignment, whether or not the value changed.
                StageChanged?.Invoke(this, new StageChangedEventArgs(1, oldValue, value));
            }
        }
        
        public event StageChangedEventHandler StageChanged;
        
        public abstract void Start();

        public abstract void Stop();

        public abstract ManualResetEvent RunMethod();

        public bool IsLocked { get; set; }
        public abstract string SerialNumber { get; }
    }
}
