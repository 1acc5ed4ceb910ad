using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Rennodex.ModBusServer.Helpers;
using Rennodex.PowerTools.Model;
using Rennodex.Panel.ProxyModel;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Common.Services;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Instrument.Aggregator.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Nc;
using Rennodex.Panel.Instrument.Aggregator.Nc.Channels;
using Rennodex.Panel.Instrument.Aggregator.Nc.Helpers;
using Rennodex.Panel3.Helpers;
using Rennodex.Panel3.Model;
using Rennodex.Panel3.Model.Commands;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.SignalR;
using Rennodex.Panel;
using Rennodex.Panel.Aggregator.Scheduler.Model;
#if SOLVENT_CALCULATOR // Rennodex.Panel.SimplePM3.SolventCalculator is in no part
using Rennodex.Panel.SimplePM3.SolventCalculator;
#endif
using Microsoft.AspNetCore.Authorization;
using Rennodex.Panel.Peripheral.Common;
using Rennodex.Converter.Logger;
using Logger = Rennodex.Converter.Logger;
#if COLUMN_UTILS // Rennodex.Panel.ColumnUtils is in no part
using ColumnUtils = Rennodex.Panel.ColumnUtils;
#endif
using OurPowerMonitorClient = Rennodex.Panel.Common.PowerTools.PowerMonitorClient;

namespace Rennodex.Panel3.Communication
{
    /// <summary>
    /// SignalR хаб для передачи клиентам (через WebSockets). 
    /// </summary>
    public class AggregatorChannel : Hub
    {
        class InteractionBundle
        {
            public ManualResetEvent Event { get; set; }
            public Interactivity Interactivity { get; set; }
        }

        private const int UpdateInterval = 1000;
        private static readonly ConcurrentQueue<KeyValuePair<Param, ParamAction>> ParamsQueue;
        private static readonly ConcurrentDictionary<string, ClientData> Clients;
        private static readonly ConcurrentDictionary<string, ContextCategory> Contexts;
        private static readonly ConcurrentDictionary<string, Param[]> DirectContexts;
        private static readonly ConcurrentDictionary<string, List<Param>> HistoryContexts;
        private static readonly HistoryProcessor HistoryProcessor = new HistoryProcessor();
        private static readonly AllInOneService AllInOneService;

        private static readonly ConcurrentDictionary<String, InteractionBundle> Interactions;
        private static readonly ManualResetEvent GetFileNameEvent;
        private static readonly String Version;
        private static readonly String Ip;

        private static Timer _updateTimer;
        private static int _statusSending;
        private static String _file;

        static AggregatorChannel()
        {
            ParamsQueue = new ConcurrentQueue<KeyValuePair<Param, ParamAction>>();
            Clients = new ConcurrentDictionary<string, ClientData>();
            Contexts = new ConcurrentDictionary<string, ContextCategory>();
            DirectContexts = new ConcurrentDictionary<string, Param[]>();
            HistoryContexts = new ConcurrentDictionary<string, List<Param>>();
            Interactions = new ConcurrentDictionary<string, InteractionBundle>();
            GetFileNameEvent = new ManualResetEvent(false);
            Version = Assembly.GetAssembly(typeof (AggregatorChannel)).GetName().Version?.ToString() ?? "";
            Ip = LocalIpHelper.GetLocalIpFor(CommandLine.anl_url);
            Converter.Logger.EventsLogger.Debug(nameof(AggregatorChannel) + " static Ctor", "+");
            OurPowerMonitorClient.Instance.SettingsChanged += PowerSettingsChanged;
            OurPowerMonitorClient.Instance.UPSChanged += UPSChanged;
            LinkFollowingHelper.FollowLinkImplementer = FollowLink;
            LastMethodHelper.Instance.PropertyChanged -= LastMethodChanged;
            LastMethodHelper.Instance.PropertyChanged += LastMethodChanged;
            AggregatorManager.Instance.Connected -= AggregatorConnected;
            AggregatorManager.Instance.Connected += AggregatorConnected;
            AggregatorManager.Instance.Disconnected -= AggregatorDisconnected;
            AggregatorManager.Instance.Disconnected += AggregatorDisconnected;
            if (AggregatorManager.Instance.ActiveAggregator != null && AggregatorManager.Instance.ActiveAggregator.Engine.IsConnected)
                SubscribeAggregator(AggregatorManager.Instance.ActiveAggregator.Engine);
            PanelLog.Details.LastMessageChanged -= LogMessage;
            PanelLog.Details.LastMessageChanged += LogMessage;
            HistoryProcessor.Updated -= HistoryUpdated;
            HistoryProcessor.Updated += HistoryUpdated;
            AllInOneService = new AllInOneService
            {
                OnPopupMessage = (s, ss, c) => HubContextProvider.Aggregator?.Clients?.All?.SendAsync("ShowPopupMessage", s, ss, c),
                OnMessage = (s, ss, action) =>
                {
                    HubContextProvider.Aggregator?.Clients?.All?.SendAsync("ShowMessage", s, ss, action).Wait();
                    action?.Invoke();
                },
                OnInteraction = interactivity =>
                {
                    InteractionBundle bundle;
                    if (Interactions.TryGetValue(interactivity.Id, out bundle))
                        bundle.Event?.Set();
                    if (Clients.Count < 1)
                        return null;
                    bundle = (Interactions[interactivity.Id] = new InteractionBundle { Event = new ManualResetEvent(false), Interactivity = interactivity });
                    bundle.Event.Reset();
                    var tracker = new ChangeTracker(bundle.Interactivity);
                    EventHandler changed = (sender, args) => HubContextProvider.Aggregator?.Clients?.All?.SendAsync("ChangeInteraction", interactivity);
                    tracker.Changed += changed;
                    HubContextProvider.Aggregator?.Clients?.All?.SendAsync("Interaction", interactivity);
                    if (!bundle.Event.WaitOne(3600000))
                        Converter.Logger.EventsLogger.Debug(nameof(AggregatorChannel),$"Не дождался отклика от интерактивного окна id:{interactivity.Id}; header:{interactivity.Header}");
                    tracker.Changed -= changed;
                    HubContextProvider.Aggregator?.Clients?.All?.SendAsync("CloseInteraction", interactivity);
                    return bundle.Interactivity;
                },

                OnCloseInterAction = interactivity =>
                {
                    if (interactivity != null)
                        HubContextProvider.Aggregator?.Clients?.All?.SendAsync("CloseInteraction", interactivity);
                    else
                        foreach (var i in Interactions)
                        {
                            HubContextProvider.Aggregator?.Clients?.All?.SendAsync("CloseInteraction", i.Value.Interactivity);
                        }
                },
                OnPercents = d => HubContextProvider.Aggregator?.Clients?.All?.SendAsync("ProgressPercents", d),
                OnPercentsEx = (percents, title) => HubContextProvider.Aggregator?.Clients?.All?.SendAsync("ProgressPercents", percents),
                OnGetFile = GetFile
            };
            Converter.Logger.EventsLogger.Debug(nameof(AggregatorChannel) + " static Ctor", "+");
        }

        private static void UPSChanged(UPS obj)
        {
            HubContextProvider.Aggregator?.Clients.All.SendAsync("UpdateUps", obj);
        }

        private static void FollowLink(String url)
        {
            HubContextProvider.Aggregator?.Clients.All.SendAsync("GoToUrl", url);
        }

        private static void LastMethodChanged(object sender, PropertyChangedEventArgs e)
        {
            HubContextProvider.Aggregator?.Clients.All.SendAsync("LastMethodChanged", LastMethodHelper.Instance.LastMethod);
        }

        private static String GetFile(String title)
        {
            GetFileNameEvent.Reset();
            _file = null;
            if (Clients.Count(c => !c.Value.IsPanelDataManager) == 0)
                return null;
            HubContextProvider.Aggregator?.Clients.Client(Clients.First(c => !c.Value.IsPanelDataManager).Key).SendAsync("GetFile", title);
            for (var i = 60; i > 0; i--)
            {
                if (GetFileNameEvent.WaitOne(1000))
                    break;
                MessageHelper.PopupMessage("File selection {0}.\r\n {1} seconds left", new[] {title, i.ToString()}, 0xFFFF0000);
            }
            return _file;
        }

        public void SetFile(String file)
        {
            _file = file;
            GetFileNameEvent.Set();
        }

        public void FinishInteraction(Interactivity interactivity)
        {
            InteractionBundle bundle;
            if (!Interactions.TryGetValue(interactivity.Id, out bundle)) return;
            bundle.Interactivity = interactivity;
            bundle.Event.Set();
        }

        public static void InitMessageService()
        {
            MessageHelper.Init(AllInOneService, AllInOneService);
#if FIRMWARE_SERVICE_PROVIDER // declared in no part, and nothing reads a registered firmware service
            FirmwareServiceProvider.Register(AllInOneService);
#endif
            ProgressHelper.RegisterProgressViewer(AllInOneService);
            ProgressHelperEx.RegisterProgressViewer(AllInOneService);
            FileNameHelper.GetOpenFileNameDelegate = (s, s1) => AllInOneService.FileService.GetFileName(s, s1);
        }

        private static void LogMessage(LogMessage lm)
        {
            HubContextProvider.Aggregator?.Clients.All.SendAsync("LogMessage", LogMessageHelper.ToMessageProxy(lm));
        }

        public LogMessageProxy[] GetLog()
        {
            return 
                (from lm in PanelLog.LogMessages.ToArray()
                select LogMessageHelper.ToMessageProxy(lm)).ToArray();
        }

        private static void Update(object state)
        {
            try
            {
                if (ParamsQueue.Count > 0)
                {
                    var items = new List<KeyValuePair<Param, ParamAction>>();
                    while (ParamsQueue.TryDequeue(out KeyValuePair<Param, ParamAction> item))
                        items.Add(item);
                    UpdateParameters(items.ToArray());
                }
                UpdateStartChannels();
            }
            catch (Exception ex)
            {
                Converter.Logger.EventsLogger.Error("AggregatorChannel", ex, "{3C5DA425-1143-4612-8D9E-4EEBF9ED7937}");
            }
        }

        private static void AggregatorDisconnected(AggregatorEngine engine)
        {
            UnsubscribeAggregator(engine);
            HubContextProvider.Aggregator?.Clients.All.SendAsync("ProfileDisconnected", engine.Profile.Id);
        }

        private static void AggregatorConnected(AggregatorEngine engine)
        {
            SubscribeAggregator(engine);
            HubContextProvider.Aggregator?.Clients.All.SendAsync("ProfileConnected", engine.Profile.Id);
        }

        private static void SubscribeAggregator(AggregatorEngine engine)
        {
            Converter.Logger.EventsLogger.Debug("AggregatorChannel","SubscribeAggregator+");
            using (var r = new SynchronizedObservableCollectionReader<Param>(engine.Params))
            {
                _updateTimer?.Dispose();
                _updateTimer = new Timer(Update);
                _updateTimer.Change(0, UpdateInterval);
                
                r.Read().ToArray()?.ProcessAll(param =>
                {
                    param.PropertyChanged -= ParamPropertyChanged;
                    param.PropertyChanged += ParamPropertyChanged;
                }, (_, e) => Converter.Logger.EventsLogger.Error(nameof(SubscribeAggregator), e, "{7E814B15-D9AB-4812-A000-7E6166EE4275}"));

                engine.Devices.ProcessAll(device =>
                {
                    device.PropertyChanged -= DevicePropertyChanged;
                    device.PropertyChanged += DevicePropertyChanged;
                }, (_, e) => Converter.Logger.EventsLogger.Error(nameof(SubscribeAggregator), e, "{9CEFE9D8-5243-468A-91BA-7DAB9F33E154}"));
                engine.Devices.CollectionChanged -= DevicesCollectionChanged;
                engine.Devices.CollectionChanged += DevicesCollectionChanged;
                engine.Params.CollectionChanged -= ParamsCollectionChanged;
                engine.Params.CollectionChanged += ParamsCollectionChanged;

                engine.Aggregator.Profile.ExtraSettings.ItemChanged -= DataItemChanged;
                engine.Aggregator.Profile.ExtraSettings.ItemChanged += DataItemChanged;
                engine.HplcStatus.PropertyChanged -= HplcStatusChanged;
                engine.HplcStatus.PropertyChanged += HplcStatusChanged;
            }
            GetMsds().ProcessAll(i =>
            {
                i.MethodReceived -= MsdMethodReceived;
                i.MethodReceived += MsdMethodReceived;
            }, (_, e) => Converter.Logger.EventsLogger.Error(nameof(SubscribeAggregator), e, "{EA6497BD-D0E9-4B0D-9E60-7BEF69A50AFD}"));
            engine.Instruments.ProcessAll(i =>
            {
                i.Value.ConnectedStateChanged -= InstrumentConnectedStateChanged;
                i.Value.ConnectedStateChanged += InstrumentConnectedStateChanged;
            }, (_, e) => Converter.Logger.EventsLogger.Error(nameof(SubscribeAggregator), e, "{CEEF4BCF-A1E8-46DD-9E3D-FC02860BABE6}"));
            SubscribePeripheralDevicesConnectionChanged(engine.Aggregator.Scheduler);
            engine.Aggregator.Scheduler.PropertyChanged -= SchedulerPropertyChanged;
            engine.Aggregator.Scheduler.PropertyChanged += SchedulerPropertyChanged;

            Converter.Logger.EventsLogger.Debug("AggregatorChannel","SubscribeAggregator-");
        }

        private static void SchedulerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!(sender is SchedulerManager manager))
                return;
            if (e.PropertyName == nameof(SchedulerManager.Devices) || e.PropertyName == nameof(SchedulerManager.ConnectedDevices))
            {
                manager.GetAllPeripheralDevices()
                    .Where(d => d.Communication.Channel is IDirectPeripheralChannel).ProcessAll(d => RaiseInstrumentConnectedStateChanged(OperativeInstrumentInfoHelper.ToOperativeInstrumentInfo(d)));
                SubscribePeripheralDevicesConnectionChanged(manager);
            }
        }

        private static void SubscribePeripheralDevicesConnectionChanged(IScheduler manager)
        {
            var ds = manager.GetAllPeripheralDevices()
                .Where(d => d.Communication.Channel is IDirectPeripheralChannel).ToArray();
            ds.ProcessAll(d =>
            {
                d.Communication.Channel.ConnectedStateChanged -= PeripheralDeviceConnectionStateChanged;
                d.Communication.Channel.ConnectedStateChanged += PeripheralDeviceConnectionStateChanged;
            });
        }

        private static void HplcStatusChanged(object sender, PropertyChangedEventArgs e)
        {
            HubContextProvider.Aggregator?.Clients?.All?.SendAsync("HplcStatusChanged", AggregatorManager.Instance.ActiveAggregator?.Engine?.HplcStatus);
        }

        public OperativeInstrumentInfo[] GetInstrumentInfos()
        {
            var instruments = AggregatorManager.Instance.ActiveAggregator.Engine.Instruments;
            var peripheralDevices =  AggregatorManager.Instance.ActiveAggregator.Scheduler.GetAllPeripheralDevices()
                .Where(d => d.Communication.Channel is IDirectPeripheralChannel).Select(d => OperativeInstrumentInfoHelper.ToOperativeInstrumentInfo(d));
            return instruments.Select(i => OperativeInstrumentInfoHelper.ToOperativeInstrumentInfo(i)).Concat(peripheralDevices).ToArray();
        }

        private static void InstrumentConnectedStateChanged(object sender, EventArgs e)
        {
            if (!(sender is IInstrument instrument))
                return;
            var found = AggregatorManager.Instance.ActiveAggregator.Engine.Instruments.FirstOrDefault(i => i.Value == instrument);
            RaiseInstrumentConnectedStateChanged(OperativeInstrumentInfoHelper.ToOperativeInstrumentInfo(found));
        }

        private static void PeripheralDeviceConnectionStateChanged(IPeripheralChannel arg1, bool arg2)
        {
            var ds = AggregatorManager.Instance.ActiveAggregator.Scheduler.GetAllPeripheralDevices();
            var found = ds.FirstOrDefault(d => d.Communication.Channel == arg1);
            if (found == null)
                return;
            RaiseInstrumentConnectedStateChanged(OperativeInstrumentInfoHelper.ToOperativeInstrumentInfo(found));
        }

        private static void RaiseInstrumentConnectedStateChanged(OperativeInstrumentInfo instrument)
        {
            HubContextProvider.Aggregator?.Clients?.All?.SendAsync("InstrumentConnectedStateChanged", instrument);
        }
        private static void MsdMethodReceived(IMSDInstrument msd, string uiMethod)
        {
            var devNo = GetMsds().ToList().IndexOf(msd);
            HubContextProvider.Aggregator?.Clients?.All?.SendAsync("MsdModeChanged", devNo, uiMethod);
        }

        private static void OnDiagnosticCompressed()
        {
        }

        private static void OnDiagnosticLogClosed(DiagnosticLog log, InstrumentInfo instrumentInfo)
        {
            if (!DiagnosticLog.WriteBinaryLog)
                return;
            try
            {
                var client = ServiceClient.Instance;
                if (client == null || !client.IsConnected)
                    return;
                byte[] rx, tx;
                using (var rxFile = new FileStream(log.RxFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    rx = new byte[rxFile.Length];
                    rxFile.Read(rx, 0, rx.Length);
                    using (var txFile = new FileStream(log.TxFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        tx = new byte[txFile.Length];
                        txFile.Read(tx, 0, tx.Length);
                        client.WriteDiagnocticLog(AggregatorManager.Instance.ActiveAggregator.Profile.Name,
                            AggregatorManager.Instance.ActiveAggregator.Profile.Id, instrumentInfo.Id + instrumentInfo.ConnectionParameters, rx, tx, new FileInfo(log.RxFileName).CreationTime, new FileInfo(log.RxFileName).LastWriteTime);
                    }
                }
            }
            catch (Exception e)
            {
                Converter.Logger.EventsLogger.Error("AggregatrorChannel", e, "{c2d58f0d-5e2e-4fc8-872a-0793a380a042}");
            }
        }

        private static void DataItemChanged(string key, string value)
        {
            HubContextProvider.Aggregator.Clients.All.SendAsync("DataChanged", key, value);
        }

        private static void ParamsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
                foreach (var param in e.NewItems.OfType<Param>())
                {
                    param.PropertyChanged -= ParamPropertyChanged;
                    param.PropertyChanged += ParamPropertyChanged;
                    HistoryProcessor.AddParam(param);
                    ParamsQueue.Enqueue(new KeyValuePair<Param, ParamAction>(param, ParamAction.Add));
                }
            if (e.OldItems != null)
                foreach (var param in e.OldItems.OfType<Param>())
                {
                    param.PropertyChanged -= ParamPropertyChanged;
                    HistoryProcessor.RemoveParam(param);
                    ParamsQueue.Enqueue(new KeyValuePair<Param, ParamAction>(param, ParamAction.Remove));
                }
        }

        private static void ParamPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var param = (Param)sender;
            KeyValuePair<Param, ParamAction> kvp = new KeyValuePair<Param, ParamAction>(param, ParamAction.Update);
            if (ParamsQueue.Contains(kvp))
                return;

            ParamsQueue.Enqueue(kvp);
        }

        private static void UnsubscribeAggregator(AggregatorEngine engine)
        {
            GetMsds().ProcessAll(i => i.MethodReceived -= MsdMethodReceived);
        }

        private static void SubscribeParam(Param param)
        {
            param.PropertyChanged -= ParamPropertyChanged;
            param.PropertyChanged += ParamPropertyChanged;
        }

        private static void UnSubscribeParam(Param param)
        {
            param.PropertyChanged -= ParamPropertyChanged;
        }


        private static void SubscribeDevice(ChromatographDevice device)
        {
            device.PropertyChanged -= DevicePropertyChanged;
            device.PropertyChanged += DevicePropertyChanged;
        }

        private static void UnSubscribeDevice(ChromatographDevice device)
        {
            device.PropertyChanged -= DevicePropertyChanged;
        }

        private static void DevicesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var newItems = e.NewItems;
            newItems?.OfType<ChromatographDevice>().ProcessAll(SubscribeDevice);
            var oldItems = e.OldItems;
            oldItems?.OfType<ChromatographDevice>().ProcessAll(UnSubscribeDevice);
        }

        private static void DevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var d = sender as ChromatographDevice;
            if (d == null || e.PropertyName != nameof(ChromatographDevice.Name))
                return;
            d?.Params.ToArray().ProcessAll(p => ParamPropertyChanged(p, null));
        }

        public AggregatorChannel(IHubContext<AggregatorChannel> hubContext, IHttpContextAccessor httpContextAccessor)
        {
            HubContextProvider.Aggregator = hubContext;
        }

        private void DisconnectClient()
        {
            RemoveContext();
            ClientData client;
            HistoryContexts.TryRemove(Context.ConnectionId, out _);
            Clients.Remove(Context.ConnectionId, out client);
            Converter.Logger.EventsLogger.Info(this, "Клиент отключился. ConnectionId=" + Context.ConnectionId + "; Ip=" + client?.Ip);

            if (Clients.Count(c => !c.Value.IsPanelDataManager) < 1 && !CommandLine.UnCloseable)
            {
                CloseAppHelper.Close(() => Clients.Count(c => !c.Value.IsPanelDataManager) > 0);
            }
        }

        public override Task OnDisconnectedAsync(Exception exception)
        {
            DisconnectClient();
            return base.OnDisconnectedAsync(exception);
        }

        private static bool IsUseful()
        {
            var aggregator = AggregatorManager.Instance.ActiveAggregator;
            if (aggregator == null)
                return false;
            if (aggregator.Engine.StartChannels.Any(s => s.Stage == InstrumentStage.Purge))
                return true;
            if (aggregator.Scheduler?.IsBusy == true)
                return true;
            return Clients.Count > 0;
        }

        public bool GetIsConnected()
        {
            return AggregatorManager.Instance.ActiveAggregator?.Engine?.IsConnected == true;
        }

        public override Task OnConnectedAsync()
        {
            SignalRAuth.PrepareHeaders(Context);
            SignalRAuth.SetCulture(Context);
            string ip = Context.GetHttpContext()?.Request?.Headers["x-real-ip"].FirstOrDefault();
            string remote = Context.Features.Get<IHttpConnectionFeature>().RemoteIpAddress?.ToString();
            var headers = Context.GetHttpContext().Request.Headers;
            Clients.TryAdd(Context.ConnectionId, new ClientData { Ip = ip?? remote, IsPanelDataManager = Context.GetHttpContext()?.Request?.Query["Client"].FirstOrDefault() == "PanelDataManager"});
            SelfKiller.Cancel();
            Converter.Logger.EventsLogger.Info(this, "Клиент подключился. ConnectionId=" + Context.ConnectionId + "; Ip=" + (ip??remote));
            return base.OnConnectedAsync();
        }

        public void Connect(string profileId)
        {
            AggregatorProfileManager.Reset();
            AggregatorManager.Instance.Connect(AggregatorProfileManager.Profiles[profileId]);
        }

        public void Disconnect()
        {
            DisconnectClient();
        }

        public ParamProxy[] GetParams(Int32 paramContext, Int32 deviceContext)
        {
            return GetParamsEx(paramContext, deviceContext, true);
        }

        public ParamProxy[] GetParamsEx(Int32 paramContext, Int32 deviceContext, Boolean notification)
        {
            if (notification)
                SetContext(paramContext, deviceContext);
            else
                RemoveContext();
            var aggregator = AggregatorManager.Instance.ActiveAggregator;
            if (aggregator == null)
                return new ParamProxy[0];
            var params_ = aggregator.Engine.Params.ToArray();
            return (from p in params_
                where
                Filter(p, paramContext, deviceContext)
                select
                ParamHelper.ToParamProxy(p)
                ).ToArray();
        }

        public ParamProxy[] GetParamsDirectly(ParamProxy[] @params, bool notification)
        {
            var aggregator = AggregatorManager.Instance.ActiveAggregator;
            var res = new List<Param>();
            foreach (var proxy in @params)
            {
                var i = aggregator?.Engine.Instruments.FirstOrDefault(a => a.Key.Id == proxy.InstrumentId  && a.Key.Index == proxy.InstrumentIndex);
                var param = i?.Value?.Params[proxy.DeviceId, proxy.DeviceNumber, proxy.Id];
                if (!res.Any(p => p == param))
                {
                    res.Add(param);
                    if (notification)
                        DirectContexts[Context.ConnectionId] = res.ToArray();
                    else
                        DirectContexts.TryRemove(Context.ConnectionId, out _);
                }
            }

            return res.Select(p => ParamHelper.ToParamProxy(p)).ToArray();
        }

        public void SetContext(Int32 paramContext, Int32 deviceContext)
        {
            Contexts[Context.ConnectionId] = new ContextCategory { ParamCategory = (ParamCategory)paramContext, DeviceCategory = (DeviceCategory)deviceContext };
        }

        void RemoveContext()
        {
            Contexts.TryRemove(Context.ConnectionId, out _);
        }

        static void UpdateParameters(KeyValuePair<Param, ParamAction>[] @params)
        {
            ProcessParamBundles(@params, (clients, bundles) => clients.SendAsync("UpdateParameters", bundles));
        }

        private static void ProcessParams(Param[] @params,
            Func<IClientProxy, ParamProxy[], Task> process)
        {
            if (@params.Length == 0)
                return;
            var groups = Contexts.GroupBy(c => c.Value, new ContextComparer()).ToArray();
            if (groups.Length == 0)
                return;
            foreach (var group in groups)
            {
                var paramProxies = @params.Where(p => Filter(p, (Int32)@group.Key.ParamCategory, (Int32)@group.Key.DeviceCategory)).Select(p => ParamHelper.ToParamProxy(p)).ToArray();
                var client = HubContextProvider.Aggregator.Clients.Clients(@group.Select(c => c.Key).ToList());
                if (paramProxies.Length != 0)
                    process(client, paramProxies);
            }
        }

        private static void ProcessParamBundles(KeyValuePair<Param, ParamAction>[] @params, 
            Func<IClientProxy, UpdateParamBundle[], Task> process)
        {
            if (@params.Length == 0)
                return;
            var groups = Contexts.GroupBy(c => c.Value, new ContextComparer()).ToArray();
            if (groups.Length == 0)
                return;
            foreach (var group in groups)
            {
                var paramProxies = @params.Where(p => Filter(p, (Int32)@group.Key.ParamCategory, (Int32)@group.Key.DeviceCategory) || p.Value == ParamAction.Remove).Select(p => new UpdateParamBundle { Param = ParamHelper.ToParamProxy(p.Key), Action = p.Value }).ToArray();
                var client = HubContextProvider.Aggregator.Clients.Clients(@group.Select(c => c.Key).ToList());
                if (paramProxies.Length != 0)
                    process(client, paramProxies);
            }
        }


        private Param GetParam(ParamProxy paramProxy)
        {
            var i = AggregatorManager.Instance.ActiveAggregator?.Engine.Instruments.FirstOrDefault(a => a.Key.Id == paramProxy.InstrumentId && a.Key.Index == paramProxy.InstrumentIndex);
            return i?.Value?.Params[paramProxy.DeviceId, paramProxy.DeviceNumber, paramProxy.Id];
        }

        [Authorize("modify_method_instr")]
        public void SetParam(ParamProxy[] @params)
        {
            foreach (var paramProxy in @params)
            {
                SetParamEx(paramProxy);
            }
        }

        [Authorize("modify_method_instr")]
        public bool SetParamEx(ParamProxy paramProxy)
        {
            var p = GetParam(paramProxy);
            if (p == null)
                return false;
            ParamHelper.CopyToParam(paramProxy, p);
            return true;

        }
        public ParamProxy GetParameter(ParamProxy paramProxy)
        {
            var p = GetParam(paramProxy);
            if (p == null)
                return null;
            return ParamHelper.ToParamProxy(p);
        }

        public double[] GetChannelHistory(ParamProxy paramProxy)
        {
            var p = GetParam(paramProxy);
            if (p == null)
                return null;
            var ps = HistoryContexts.GetOrAdd(Context.ConnectionId, s => new List<Param>());
            if (!ps.Contains(p))
                ps.Add(p);
            var hc = HistoryProcessor.GetChannelHistory(p);
            return hc?.History.ToArray();
        }

        public bool RemoveChannelHistoryContext(ParamProxy paramProxy)
        {
            var p = GetParam(paramProxy);
            if (p == null)
                return false;
            if (!HistoryContexts.TryGetValue(Context.ConnectionId, out var ps))
                return false;
            if (!ps.Contains(p))
                return false;
            ps.Remove(p);
            if (ps.Count == 0)
                HistoryContexts.TryRemove(Context.ConnectionId, out _);
            return true;
        }

        private static void HistoryUpdated(HistoryProcessor proc)
        {
            foreach (var h in HistoryContexts)
                try
                {
                    if (h.Value.Count == 0)
                        continue;
                    HubContextProvider.Aggregator.Clients.Client(h.Key)
                        .SendAsync("UpdateHistory", h.Value.ToArray().Select(p => ParamHelper.ToParamProxy(p)).ToArray());
                }
                catch (Exception ex)
                {
                    Converter.Logger.EventsLogger.Error("AggregatorChannel", ex, "{61BD29F4-4B18-4BE0-A478-00AAB1274B4B}");
                }
        }

        public bool Start(int channel)
        {
            try
            {
                Converter.Logger.EventsLogger.Info(this, $"Выполняю команду Start({channel})");
                var waitingInstruments = AggregatorManager.Instance.ActiveAggregator.Engine.Instruments.Select(i =>i.Value).Where(i =>
                {
                    if (i is ISingleStartSource single)
                        return single.InstrumentStage == InstrumentStage.Wait;
                    if (i is IMultipleStartSource multiple)
                        return multiple.Stage[channel] == InstrumentStage.Wait;
                    return false;
                }).ToArray();
                if (waitingInstruments.Length != 0)
                    AggregatorManager.Instance.ActiveAggregator.Engine.StartChannels[channel].Start((ii, i) => waitingInstruments.Contains(i));
                else
                    AggregatorManager.Instance.ActiveAggregator.Engine.StartChannels[channel].Start();
                return true;
            }
            catch (Exception e)
            {
                Converter.Logger.EventsLogger.Error(this, e, "{908DA580-295F-4C03-8501-9AFD81738E6A}");
            }
            return false;
        }

        public bool Stop(int channel)
        {
            try
            {
                Converter.Logger.EventsLogger.Info(this, $"Выполняю команду Stop({channel})");
                AggregatorManager.Instance.ActiveAggregator.Engine.Stop(channel+1);
                return true;
            }
            catch (Exception e)
            {
                Converter.Logger.EventsLogger.Error(this, e, "{CBA00764-F8D9-478B-AED2-006C5B4201E5}");
            }
            return false;
        }

        [Authorize("modify_method_instr")]
        public bool RunMethod(int startChannel)
        {
            PanelThreadHelper.QueueUserWorkItem(()=> AggregatorManager.Instance.ActiveAggregator.Engine.RunMethod(startChannel));
            return true;
        }

        [Authorize("modify_method_instr")]
        public bool RunConfig()
        {
            AggregatorManager.Instance.ActiveAggregator.Engine.RunConfig();
            return true;
        }

        private static void UpdateStartChannels()
        {
            var aggregator = AggregatorManager.Instance.ActiveAggregator;
            if (aggregator == null)
                return;
            var scl = aggregator.Engine.StartChannels.Select(ch => StartChannelHelper.ToStartChannelProxy(ch)).ToArray();
            HubContextProvider.Aggregator?.Clients?.All?.SendAsync("UpdateStartChannels", scl);

            if (CommandLine.Raspberry)
                return;
            // чтобы сообщения не накладывались в отправщике в общем большом потоке
            if (Interlocked.Exchange(ref _statusSending, 1) != 0)
                return;
            try
            {
                CommonMsg.SendMessage(new
                {
                    profileId = aggregator.Profile.Id,
                    userId = CommandLine.UserId,
                    channels = scl,
                    isBusy = aggregator?.Scheduler?.IsBusy,
                    clientIp = Clients.Count == 0 ? null : String.Join("; ", Clients.Values.Select(c => c.Ip).ToArray()),
                    activeChromatogram = CurrentChromatogramHelper.GetAllChromatogramIds(scl.Length),
                    version = Version,
                    port = CommandLine.Port,
                    ip = Ip,
                    serverPort = GlobalFlagsManager.Instance.ServerTunnelPort
                });
            }
            finally
            {
                Volatile.Write(ref _statusSending, 0);
            }
        }

        private StartChannelProxy[] GetStartChannels()
        {
            return AggregatorManager.Instance.ActiveAggregator.Engine.StartChannels.Select(ch => StartChannelHelper.ToStartChannelProxy(ch)).ToArray();
        }

        public StartChannelProxy[] SetStartChannels(StartChannelProxy[] startChannels)
        {
            foreach (var proxy in startChannels)
            {
                var ch = Aggregator?.Engine.StartChannels.FirstOrDefault(ch => ch.Number == proxy.Number);
                if (ch != null)
                    StartChannelHelper.ToStartChannel(proxy, ch);
            }
            return GetStartChannels();
        }

        internal static bool Filter(Param param, int paramCategory, int deviceCategory)
        {
            return param != null && (paramCategory & (int)param.Info.Category) != 0 &&
                   (deviceCategory & (int)param.Info.Device.Category) != 0;
        }

        internal static bool Filter(KeyValuePair<Param, ParamAction> param, int paramCategory, int deviceCategory)
        {
            return param.Key != null && (paramCategory & (int)param.Key.Info.Category) != 0 &&
                   (deviceCategory & (int)param.Key.Info.Device.Category) != 0;
        }

        public ChannelSettingsProxy GetChannelSettings(ParamProxy param, int sessionIndex)
        {
            try
            {
                var session = AggregatorManager.Instance.ActiveAggregator.Engine.Profile.Sessions[sessionIndex];
                var channelId = SessionChannelId.GetChannelId(GetParam(param));
                if (String.IsNullOrEmpty(channelId))
                    return null;
                var ch = new ChannelSettings
                {
                    Id = channelId,
                    IsActive = session.ChannelsSettings?.Contains(channelId) == true
                };
                return ChannelSettingsProxyHelper.ToProxy(ch);
            }
            catch (Exception e)
            {
                Converter.Logger.EventsLogger.Error(this, e, "{5B27745A-2F3B-4359-9E52-79A3300CF3CE}");
                return null;
            }
        }

        public string[] GetConfigDevices(string instrumentId)
        {
            var aggr = AggregatorManager.Instance.ActiveAggregator;
            if (aggr == null)
                return null;
            var instrument = aggr.Engine.Instruments.FirstOrDefault(i => i.Key.Id == instrumentId);
            var addDevice = instrument.Value as IInstrumentAddDeviceSupport;
            if (addDevice == null)
                return null;
            return addDevice.AvailableDevices.Select(d => d.ToString()).ToArray();
        }
        [Authorize("modify_config")]
        public bool AddConfigDevice(string instrumentId, int deviceType)
        {
            var aggr = AggregatorManager.Instance.ActiveAggregator;
            if (aggr == null)
                return false;
            var instrument = aggr.Engine.Instruments.FirstOrDefault(i => i.Key.Id == instrumentId);
            var addDevice = instrument.Value as IInstrumentAddDeviceSupport;
            if (addDevice == null)
                return false;
            addDevice.AddDeviceByIndex(deviceType);
            return true;
        }
        public bool CanDeleteConfigDevice(string instrumentId, string deviceId, int deviceNumber)
        {
            var aggr = AggregatorManager.Instance.ActiveAggregator;
            if (aggr == null)
                return false;
            var instrument = aggr.Engine.Instruments.FirstOrDefault(i => i.Key.Id == instrumentId);
            var addDevice = instrument.Value as IInstrumentAddDeviceSupport;
            if (addDevice == null)
                return false;
            return addDevice.CanRemoveDevice(deviceId, deviceNumber);
        }

        [Authorize("modify_config")]
        public bool DeleteConfigDevice(string instrumentId, string deviceId, int deviceNumber)
        {
            var aggr = AggregatorManager.Instance.ActiveAggregator;
            if (aggr == null)
                return false;
            var instrument = aggr.Engine.Instruments.FirstOrDefault(i => i.Key.Id == instrumentId);
            var addDevice = instrument.Value as IInstrumentAddDeviceSupport;
            if (addDevice == null)
                return false;
            addDevice.RemoveDevice(deviceId, deviceNumber);
            return true;
        }

        [Authorize("modify_method_instr")]
        public void SetChannelSettings(ChannelSettingsProxy channelSettings, int sessionIndex)
        {
            var session = AggregatorManager.Instance.ActiveAggregator.Engine.Profile.Sessions[sessionIndex];
            var chs = SessionChannel.GetChannelsStr(session.ChannelsSettings).ToList();
            if (!channelSettings.IsActive)
                chs.Remove(channelSettings.Id);
            else if (!chs.Contains(channelSettings.Id))
                chs.Add(channelSettings.Id);
            session.ChannelsSettings = SessionChannel.ChannelsToChannelsSettings(chs);
        }

        public ChannelProxy[] GetChannels(ParamProxy[] @params, string channelsSettings)
        {
            if (@params == null)
                return new ChannelProxy[0];
            return SessionChannel.GetChannels(@params.Select(GetParam).Where(p => p != null && p.Info.Category.HasFlag(ParamCategory.Yaxis)).ToArray(),
                channelsSettings).Select(ch => ChannelHelper.ToChannelProxy(ch)).ToArray();
        }

        [Authorize("modify_method_instr")]
        public void SaveSettings()
        {
            var profile = AggregatorManager.Instance.ActiveAggregator.Profile;
            AggregatorProfileManager.Profiles.Save(profile);
        }

        public void SetData(string key, string data)
        {
            var profile = AggregatorManager.Instance.ActiveAggregator.Profile;
            profile.ExtraSettings[key] = data;
            AggregatorProfileManager.Profiles.Save(profile);
        }

        public string GetData(string key)
        {
            var profile = AggregatorManager.Instance?.ActiveAggregator?.Profile;
            return profile?.ExtraSettings[key];
        }

        private static T[] GetAllInstruments<T>() where T : IInstrument
        {
            return AggregatorManager.Instance.ActiveAggregator.Engine.Instruments.Select(i => i.Value).OfType<T>().ToArray();
        }

        public bool Cooling()
        {
            GetAllInstruments<IInstrument2>().Where(IsGC).ProcessAll(i => i.Cooling());
            return true;
        }
        public bool CoolingCLD()
        {
            GetAllInstruments<IInstrument2>().Where(IsCLD).ProcessAll(i => i.Cooling());
            return true;
        }

        public void Ignition()
        {
            GetAllInstruments<IInstrument2>().ProcessAll(i => i.Ignition());
        }

        public bool SwitchOff()
        {
            GetAllInstruments<IInstrument2>().OfType<IPowerSupport>().ProcessAll(i => i.SwitchOff(false));
            return true;
        }

        public bool Reboot()
        {
            GetAllInstruments<IRebootSupport>().ProcessAll(i => i.Reboot());
            return true;
        }

        public bool Sleep(String wakeupTime)
        {
            if (!TimeSpan.TryParse(wakeupTime, out var ts))
                return false;

            GetAllInstruments<IRebootSupport>().OfType<IPowerSupport>().ProcessAll(i => i.Sleep(ts)); ;
            return true;
        }
        public void SetCulture(String culture)
        {
        }

        public String GetCulture()
        {
            return CultureHelper.CurrentCulture.ToString() + "   " + CommandLine.Culture;
        }

        public String[] GetMethods()
        {
            return GetType().GetMethods().Select(m => m.ToString()).ToArray();
        }

        public string GetMsdMode(int index)
        {
            var msds = GetMsds();
            if (msds.Length <= index)
                return null;
            return msds[index].GetMethod();
        }

        public void SetMsdMode(int index, string uiMethod)
        {
            var aggr = AggregatorManager.Instance.ActiveAggregator;
            if (aggr?.Scheduler != null && aggr.Scheduler.IsBusy)
                return;
            var msds = GetMsds();
            if (msds.Length <= index)
                return;
            msds[index].SetMethod(uiMethod);
        }

        public String[] GetMsdCalibrations(int index)
        {
            var msds = GetMsds();
            if (msds.Length <= index)
                return null;
            return msds[index].GetCalibrations();
        }

        public MsdConfigInfo GetMsdConfig(int index)
        {
            var msds = GetMsds();
            if (msds == null)
                return null;
            if (msds.Length <= index)
                return null;
            return msds[index].GetConfig();
        }

        public bool StopMsd(int index)
        {
            var msds = GetMsds();
            if (index < 0)
                msds.ProcessAll(msd => msd.StopMsd());
            else
            {
                if (index >= msds.Length)
                    return false;
                msds[index].StopMsd();
            }
            return true;
        }

        public int GetMsdCount()
        {
            return GetMsds().Length;
        }

        private static IMSDInstrument[] GetMsds()
        {
            return GetAllInstruments<IMSDInstrument>();
        }

        public CommandProxy[] GetPowerCommands()
        {
            return CommandManager.GetPowerCommands(AggregatorManager.Instance.ActiveAggregator)
                .Concat(CommandManager.GetStateCommands(AggregatorManager.Instance.ActiveAggregator))
                .Concat(CommandManager.GetSchedulerCommands())
                .ToArray();
        }

        public void ExecuteCommand(CommandProxy command)
        {
            var aggregator = AggregatorManager.Instance.ActiveAggregator;
            if (aggregator == null)
                return;
            CommandExecutor.Execute(command, aggregator);
        }

        [Authorize("modify_connections")]
        public ProfileProxy SetProfile(ProfileProxy profile)
        {
            var aggregator = AggregatorManager.Instance.ActiveAggregator;
            if (aggregator == null)
                return null;
            ProfileHelper.CopyToProfile(profile, aggregator.Profile);
            return ProfileHelper.ToProfileProxy(aggregator.Profile);
        }

        public string GetModeXml()
        {
            var aggr = AggregatorManager.Instance.ActiveAggregator;
            return ModeHelper.GetModeXml(aggr);
        }

        public String[] GetInstrumentMethods()
        {
           return InstrumentMethodStorage.GetStoredMethods(AggregatorManager.Instance.ActiveAggregator);
        }

        [Authorize("modify_method_instr")]
        public bool SaveMethod(String methodName)
        {
            return InstrumentMethodStorage.SaveMethod(AggregatorManager.Instance.ActiveAggregator, methodName);
        }

        [Authorize("modify_method_instr")]
        public bool DeleteMethod(String methodName)
        {
            return InstrumentMethodStorage.DeleteMethod(AggregatorManager.Instance.ActiveAggregator, methodName);
        }

        public bool LoadMethod(String methodName)
        {
            var aggr = AggregatorManager.Instance.ActiveAggregator;
            if (aggr?.Scheduler != null && aggr.Scheduler.IsBusy)
                return false;
            return InstrumentMethodStorage.LoadMethod(AggregatorManager.Instance.ActiveAggregator, methodName, ModeType.Mode);
        }


        public string GetInstrumentMsdMode(string instrumentId, string methodName)
        {
            var msd = GetMsd(instrumentId);
            var xml = InstrumentMethodStorage.GetInstrumentMethodXml(AggregatorManager.Instance.ActiveAggregator, methodName, instrumentId + "1");
            if (msd == null)
                return null;
            return msd.GetUiMode(xml);
        }

        public bool ShutDown()
        {
            Converter.Logger.EventsLogger.Debug(this, "Пришёл запрос SHUTDOWN. Вырубаюсь!");
            AggregatorManager.Instance.Disconnect();
            Environment.Exit(1);
            return true;
        }

        public static string[] GetClients()
        {
            return Clients.Values.Select(c => c.Ip).ToArray();
        }

        public static void ChangeClientUrl(String url)
        {
            HubContextProvider.Aggregator?.Clients.All.SendAsync("ChangeAggregatorUrl", url);
        }

        public void StartMsdDiagnostics(string instrumentId, string lang)
        {
            GlobalFlagsManager.Instance["MSD_Report_Language"] = lang;
            var instrument = GetMsd(instrumentId);
            instrument?.RunDiagnostics();
        }

        public KeyValuePair<string, string>[] GetMsdAutoTunes(string instrumentId)
        {
            var instrument = GetMsd(instrumentId);
            return instrument?.GetQueues();
        }

        public KeyValuePair<string, string>[] GetMsdQueues(string instrumentId)
        {
            var instrument = GetMsd(instrumentId);
            return instrument?.GetQueues();
        }

        public MsdQueueEventItem[] GetMsdQueueItems(string instrumentId, string name)
        {
            var instrument = GetMsd(instrumentId);
            return instrument?.GetQueue(name);
        }

        public void StartMsdQueue(string instrumentId, string queue, int[] excludes)
        {
            var instrument = GetMsd(instrumentId);
            instrument.RunQueue(queue, excludes);
        }


        private static IMSDInstrument GetMsd(string instrumentId)
        {
            var aggr = AggregatorManager.Instance.ActiveAggregator;
            if (aggr == null)
                return null;
            var instrument = aggr.Engine.Instruments.FirstOrDefault(i => i.Key.Id == instrumentId);
            return instrument.Value as IMSDInstrument;
        }

        public void StartMsdAutoTune(string instrumentId, string autoTune, string lang)
        {
            GlobalFlagsManager.Instance["MSD_Report_Language"] = lang;
            var aggr = AggregatorManager.Instance.ActiveAggregator;
            if (aggr == null)
                return;
            var instrument = aggr.Engine.Instruments.FirstOrDefault(i => i.Key.Id == instrumentId);
            var msd = instrument.Value as IMSDInstrument;
            msd?.RunQueue(autoTune);
        }

        public TuneDummy GetMsdTune(string instrumentId, string tuneName)
        {
            var msd = GetMsd(instrumentId);
            return msd?.GetTune(tuneName);
        }

        public void StartMsdVacuumInterlock(int index)
        {
            var msds = GetMsds();
            if (msds.Length <= index)
                return;
            msds[index].StartVacuumInterlock();
        }

        public int GetMsdCathodeActivity(int index)
        {
            var msds = GetMsds();
            if (msds.Length <= index)
                return -1;
            return msds[index].GetCathodeActivity();
        }

        public int SetMsdCathodeActivity(int index, int cathode)
        {
            var msds = GetMsds();
            if (msds.Length <= index)
                return GetMsdCathodeActivity(index);
            msds[index].SetCathodeActivity(cathode);
            return GetMsdCathodeActivity(index);
        }

        [Authorize("update_firmware")]
        public void UploadFirmware(ParamProxy paramProxy, byte[] firmware)
        {
            var param = GetParam(paramProxy);
            if (param == null)
                return;
            if (!(param.Owner is IFirmwareUploadSupport instrument))
                return;
            PanelThreadHelper.QueueUserWorkItem(() => instrument.Upload(param.Id.DeviceId, param.Id.DeviceNumber, AllInOneService));
        }

        public void SaveConfig()
        {
            Aggregator?.SaveConfig();
        }

        public string GetLastMethod()
        {
            return LastMethodHelper.Instance.LastMethod;
        }

        Rennodex.Panel.Instrument.Aggregator.Aggregator Aggregator => AggregatorManager.Instance.ActiveAggregator;

        public void StopHPLC()
        {
            Aggregator?.Engine.StopHPLC();
        }

        public void PurgeHPLC()
        {
            Aggregator?.Engine.PurgeHPLC();
        }
        public void StopPurgeHPLC()
        {
            Aggregator?.Engine.StopPurgeHPLC();
        }
        public void PurgeDetectorHPLC()
        {
            Aggregator?.Engine.PurgeDetectorHPLC();
        }

        public void StopPurgeDetectorHPLC()
        {
            Aggregator?.Engine.StopPurgeDetectorHPLC();
        }

        public void SleepHPLC()
        {
            Aggregator?.Engine.SleepHPLC();
        }

        public void StartHPLCDiagnostics()
        {
            Aggregator?.Engine.StartHplcDiagnostics();
        }

        public HplcStatus GetHplcStatus()
        {
            return Aggregator?.Engine.HplcStatus;
        }

        public void CancelQueue()
        {
            GetMsds().ProcessAll(msd => msd.CancelQueue());
        }

        public ParamProxy[] GetValves()
        {
            return Aggregator?.Engine?.Instruments.Values.OfType<IValveRotateSupport>().SelectMany(i => i.GetValves()).Select(v => ParamHelper.ToParamProxy(v)).ToArray();
        }

        public void RotateValve(ParamProxy paramProxy)
        {
            var param = GetParam(paramProxy);
            if (param == null)
                return;
            var instrument = Aggregator?.Engine?.Instruments.Values.OfType<IValveRotateSupport>().FirstOrDefault(i => i == param.Owner);
            instrument?.Rotate(param);
        }

        private static bool IsGC(IInstrument instrument)
        {
            return instrument.PluginId == "PM3" || instrument.PluginId == "PM2" || instrument.PluginId == "MelsaNia";
        }
        private static bool IsCLD(IInstrument instrument)
        {
            return instrument.PluginId == "CLD";
        }

        public PowerSettings GetPowerSettings()
        {
            return OurPowerMonitorClient.Instance.Settings;
        }

        public void SetPowerSettings(PowerSettings settings)
        {
            OurPowerMonitorClient.Instance.Settings = settings;
        }

        private static void PowerSettingsChanged(PowerSettings obj)
        {
            HubContextProvider.Aggregator?.Clients.All.SendAsync("UpdatePowerSettings", obj);
        }

        public bool UpdateTouchScreen(string instrumentId)
        {
            var instrument = AggregatorManager.Instance.ActiveAggregator.Engine.Instruments.FirstOrDefault(i => i.Key.Id == instrumentId);
            if (!(instrument.Value is ITouchScreenUpdater updater))
                return false;
            updater.UpdateTouchScreen();
            return true;
        }

#if SOLVENT_CALCULATOR
        const string SolventCalculationSettingsKey = "SolventStrippingSettings";

        public SolventCalculatorSettings GetSolventCalculatorSettings(ParamProxy paramProxy)
        {
            var param = GetParam(paramProxy);
            if (param == null)
                return null;
            var instrument = param.Owner;
            if (instrument == null)
                return null;
            var res = instrument.Settings[SolventCalculationSettingsKey]
                .DeserializeFromString<SolventCalculatorSettings>() ?? new SolventCalculatorSettings();
            return res;
        }

        public SolventCalculatorSettings SetSolventCalculatorSettings(ParamProxy paramProxy, SolventCalculatorSettings settings, bool calcParams)
        {
            var param = GetParam(paramProxy);
            if (param == null)
                return settings;
            var instrument = param.Owner;
            if (instrument == null)
                return settings;

            Calculation.Calc(settings);
            instrument.Settings[SolventCalculationSettingsKey] = settings.SerializeToStrig();
            if (calcParams)
                Calculation.CalcParams(param, settings);
            return settings;
        }
#endif
#if COLUMN_UTILS

        public bool SaveColunmConfiguration(ParamProxy columnParam)
        {
            try
            {
                var param = GetParam(columnParam);
                if (param == null)
                    return false;
                ColumnUtils.ColumnConfigurator.Instance.SaveColumnConfig(param);
                return true;
            }
            catch (Exception e)
            {
                Converter.Logger.EventsLogger.Error(this, e, "{B820BE83-4A13-41D1-A18F-A922FD78C868}");
                return false;
            }
        }
        public bool LoadColumnConfiguration(string instrumentId)
        {
            try
            {
                var aggr = AggregatorManager.Instance.ActiveAggregator;
                if (aggr == null)
                    return false;
                var instrument = aggr.Engine.Instruments.FirstOrDefault(i => i.Key.Id == instrumentId);
                if (instrument.Value == null)
                    return false;
                ColumnUtils.ColumnConfigurator.Instance.LoadColumnConfigs(instrument.Value);
                return true;
            }
            catch (Exception e)
            {
                Converter.Logger.EventsLogger.Error(this, e, "{CBE88E04-D62D-4B00-A66A-0D25DE2EF41A}");
                return false;
            }
        }
#endif
    }
}
