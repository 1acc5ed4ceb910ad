/*
 * Exposes a Modbus slave's register maps to browser clients through a SignalR hub, and pushes
 * changes back to them. The slave, its change tracker and the pending-change set are static, so
 * every hub instance works on the same data. Client calls edit the holding and input register
 * collections and then save settings for the active aggregator's profile. A background thread
 * started by the static constructor batches parameter and slave changes once a second. Collection
 * adds and removes are broadcast as soon as the tracker reports them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Analytic4.Model;
using Rennodex.Converter.Logger;
using Rennodex.DataManager;
using Rennodex.ModBusServer.Helpers;
using Rennodex.ModBusServer.Model;
using Rennodex.ModBusServer.Model.Panel;
using Rennodex.ModBusServer.Model.Proxy;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Instrument.Aggregator.Nc;
using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;
using Rennodex.Panel3.Helpers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using ThreadState = System.Threading.ThreadState;

namespace Rennodex.Panel3.Communication
{
    public class ModBusFrontChannel : Hub
    {




        #region Static

        static ModBusFrontChannel()
        {
            // The push loop starts when the type is first used, but it sends nothing until a hub
            // instance has stored the hub context.
            _updateThread = PanelThreadHelper.StartThread(Update, "ModBusParamsUpdate", true);

            Client = new DBClientWrapper(ChromatogramUploader.DBUrl);
        }

        public static DBClientWrapper Client { get; }

        #endregion



        #region ModBus

        private static ModBusSlave _modBusSlave = null;
        private static ChangeTracker _changeTracker;
        /// <summary>
        /// Used as a concurrent set: only the keys matter, and the value is always true, so a
        /// parameter changed several times within one second is queued once.
        /// </summary>
        private static readonly ConcurrentDictionary<ModBusParam, bool> ChangedParams = new ConcurrentDictionary<ModBusParam, bool>();
        private static Thread _updateThread;

        /// <summary>
        /// Set by the tracker callback and cleared by the update loop after it sends a ChangeSlave
        /// message.
        /// </summary>
        private static bool _slaveChanged;
        /// <summary>
        /// Fixed CRLF line ends for the text export, whatever the host platform.
        /// </summary>
        private static readonly string TextNewLine = new string(new[] { '\r', '\n' });

        public static ModBusSlave ModBusSlave
        {
            get => _modBusSlave;
            set
            {
                _modBusSlave = value;
                // Every assignment builds a new tracker on the new slave, so the tracker always
                // follows the current instance.
                SubscribeSlave(value);
            }
        }

        private static void SubscribeSlave(ModBusSlave slave)
        {
            _changeTracker = new ChangeTracker(slave, null, new Type[] { typeof(Param) }, 50);
            _changeTracker.Changed += SlaveChanged;
        }

        /// <summary>
        /// Property changes are only recorded here and sent later by Update, in batches. Collection
        /// changes are broadcast at once.
        /// </summary>
        private static void SlaveChanged(object sender, EventArgs e)
        {
            if (e is PropertyChangedEventArgs)
            {
                if (sender is ModBusParam par)
                {
                    ChangedParams[par] = true;
                }
                if (sender is ModBusSlave)
                {
                    _slaveChanged = true;
                }
            }

            if (e is NotifyCollectionChangedEventArgs c)
            {
                var newItems = c.NewItems?.OfType<ModBusParam>().ToArray();
                var oldItems = c.OldItems?.OfType<ModBusParam>().ToArray();
                // The category is chosen by reference identity: only the slave's InputRegisters
                // collection counts as Input, and any other sender is reported as Holding.
                var category = sender == ModBusSlave.Cache.InputRegisters
                                                        ? ModBusParamCategory.Input
                                                        : ModBusParamCategory.Holding;
                if (newItems!= null && newItems.Length > 0)
                {
                    // SendAsync is not awaited. Proxies are built when the message is sent, and
                    // delivery runs without waiting for clients.
                    HC<ModBusFrontChannel>.Context.Clients.All.SendAsync("AddParam", newItems.Select(p => p.ToProxy()).ToArray(), category);
                }

                if (oldItems != null && oldItems.Length > 0)
                {
                    HC<ModBusFrontChannel>.Context.Clients.All.SendAsync("RemoveParam", oldItems.Select(p => p.ToProxy()).ToArray(), category);
                }   
            }
        }

        private static void UnSubscribeSlave(ModBusSlave slave)
        {
            _changeTracker.Dispose();
        }

        public ModBusSlaveProxy GetSlave()
        {
            EventsLogger.Debug(this, $"Get Slave {ModBusSlave}");
            return ModBusSlave?.ToProxy();
        }

        public ModBusSlaveProxy SetSlave(ModBusSlaveProxy slave)
        {
            try
            {
                // Even on this early return, the finally block still saves settings.
                if (ModBusSlave == null) return null;
                // Applies the client's proxy onto the existing slave object rather than replacing
                // it, then returns the updated state as a proxy.
                return ModBusSlaveProxyHelper.ToSlave(slave, ModBusSlave).ToProxy();
            }
            finally
            {
                // Placed in finally so that settings are saved whether conversion succeeds,
                // returns early or throws.
                StoreManager.StoreSettings(this, AggregatorManager.Instance.ActiveAggregator?.Profile);
            }

        }


        public ModBusParamProxy[] GetInputRegisters()
        {
            var slave = ModBusSlave;
            return slave?.Cache.InputRegisters.Select(r => r.ToProxy()).ToArray();
        }

        public ModBusParamProxy[] GetHoldingRegisters()
        {
            var slave = ModBusSlave;
            return slave?.Cache.HoldingRegisters.Select(r => r.ToProxy()).ToArray();
        }

        public ModBusParamProxy SetModBusParam(ModBusParamProxy modBusParam)
        {
            try
            {
                // An Id not found in either register set gives null, and settings are still saved.
                var param = ProcessParam(modBusParam);
                return param?.ToProxy();
            }
            finally
            {
                StoreManager.StoreSettings(this, AggregatorManager.Instance.ActiveAggregator?.Profile);
            }
        }

        public ModBusParamProxy AddParam(string paramId, ModBusParamCategory category)
        {
            if(ModBusSlave == null) return null;
            var par = ModBusParamPluginManager.Instance[paramId];
            if (par == null) return null;
            // The registered plugin serves only as a template: a new instance of the same runtime
            // type is created, so its type needs a parameterless constructor.
            var p = (ModBusParam) Activator.CreateInstance(par.GetType());
            switch (category)
            {
                case ModBusParamCategory.Input:
                    ModBusSlave.Cache.InputRegisters.AddNew(p);
                    break;
                case ModBusParamCategory.Holding:
                    ModBusSlave.Cache.HoldingRegisters.AddNew(p);
                    break;
                default:
                    // Any category other than Input or Holding throws before anything is saved.
                    throw new ArgumentOutOfRangeException(nameof(category), category, null);
            }

            StoreManager.StoreSettings(this, AggregatorManager.Instance.ActiveAggregator?.Profile);
            return p.ToProxy();
        }

        public bool RemoveParam(string[] paramIds)
        {
            if(ModBusSlave == null) return false;
            // Unknown ids are skipped. The call returns true even if nothing was removed.
            paramIds.ProcessAll(id =>
            {
                var param = ModBusSlave.Cache.AllRegisters.FirstOrDefault(p => p.Id == id);
                if (param == null) return;
                ModBusSlave.Cache.InputRegisters.Remove(param);
                // The register's category is unknown here, so removal is tried on both
                // collections. For the collection that does not hold it, removal has no effect.
                ModBusSlave.Cache.HoldingRegisters.Remove(param);
            });
            StoreManager.StoreSettings(this, AggregatorManager.Instance.ActiveAggregator?.Profile);
            return true;
        }

        public string ExportMap()
        {
            var slave = ModBusSlave;
            return slave?.JsonSerializeToString();
        }

        public bool MoveParam(string paramId, int index, ModBusParamCategory category)
        {
            if (ModBusSlave == null) return false;

            // Any category other than Input selects the holding registers.
            var registers = category == ModBusParamCategory.Input
                ? ModBusSlave.Cache.InputRegisters
                : ModBusSlave.Cache.HoldingRegisters;
            var param = registers.FirstOrDefault(p => p.Id == paramId);
            if (param == null) return false;

            registers.Move(param, index);
            StoreManager.StoreSettings(this, AggregatorManager.Instance.ActiveAggregator?.Profile);
            return true;
        }

        public bool SortRegisters(ModBusParamCategory category)
        {
            if (ModBusSlave == null) return false;

            var registers = category == ModBusParamCategory.Input
                ? ModBusSlave.Cache.InputRegisters
                : ModBusSlave.Cache.HoldingRegisters;
            // Checks for non-decreasing order first. For example, addresses 1, 5, 5, 9 return at
            // once without a sort or a settings write, while 5, 1 is sorted and saved.
            var addrs = registers.Select(p => p.Address).ToArray();
            var sorted = true;
            for (var i = 1; i < addrs.Length; i++)
            {
                if (addrs[i - 1] > addrs[i]) { sorted = false; break; }
            }
            if (sorted) return true;

            registers.Sort(p => p.Address);
            StoreManager.StoreSettings(this, AggregatorManager.Instance.ActiveAggregator?.Profile);
            return true;
        }

        /// <summary>
        /// Plain-text export of both register maps.
        /// </summary>
        public string ExportMapText(string lang)
        {
            var slave = ModBusSlave;
            if (slave == null) return null;

            // Only "en", in any case, selects English labels. Null or any other value gives
            // Russian labels.
            var en = string.Equals(lang, "en", StringComparison.OrdinalIgnoreCase);
            var text = new StringBuilder();
            text.Append(en ? "ModBus register map, slave " : "Карта регистров ModBus, slave ")
                .Append(slave.SlaveId).Append(TextNewLine);
            text.Append(en ? "Exported: " : "Выгружено: ")
                .Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")).Append(TextNewLine);

            // Holding registers are listed before input registers, and each section is preceded by
            // a blank line.
            AppendRegisters(text, "Holding", slave.Cache.HoldingRegisters, en);
            AppendRegisters(text, "Input", slave.Cache.InputRegisters, en);
            return text.ToString();
        }

        /// <summary>
        /// Comma-separated export of both register maps.
        /// </summary>
        public string ExportMapCsv(string lang)
        {
            var slave = ModBusSlave;
            if (slave == null) return null;
            var en = string.Equals(lang, "en", StringComparison.OrdinalIgnoreCase);
            return ModBusMapCsvExporter.Export(slave, en);
        }

        private static void AppendRegisters(StringBuilder text, string title, RegistersSet registers, bool en)
        {
            // OrderBy makes a sorted copy, so the export never reorders the live collections.
            var ordered = registers.OrderBy(p => p.Address).ToArray();
            text.Append(TextNewLine).Append(title).Append(" (").Append(ordered.Length).Append(')').Append(TextNewLine);
            text.Append(TextRow(en ? "Address" : "Адрес", en ? "Length" : "Длина",
                en ? "Type" : "Тип", en ? "Plugin" : "Плагин",
                en ? "Description" : "Описание", en ? "Comment" : "Комментарий"))
                .Append(TextNewLine);
            foreach (var param in ordered)
            {
                // Each getter that might throw is wrapped in SafeText, so one bad parameter leaves
                // empty cells instead of aborting the export. In non-English mode, the plugin
                // column shows the parameter's ToString.
                text.Append(TextRow(
                    param.Address.ToString(),
                    SafeText(() => param.Length.ToString()),
                    SafeText(() => param.ParamTypeStr),
                    en ? param.PluginId : SafeText(() => param.ToString()),
                    SafeText(() => param.Description),
                    param.Comment)).Append(TextNewLine);
            }
        }

        /// <summary>
        /// The columns are written in the order address, length, type, plugin, comment,
        /// description, which differs from the argument order. The header row goes through the same
        /// method, so labels and values line up.
        /// </summary>
        private static string TextRow(string address, string length, string type,
            string plugin, string description, string comment)
        {
            const string sep = "  ";
            // Padding never cuts text: a plugin id longer than 32 characters shifts every later
            // column right. TrimEnd removes the padding when the last columns are empty.
            return string.Join(sep,
                (address ?? string.Empty).PadLeft(7),
                (length ?? string.Empty).PadLeft(6),
                (type ?? string.Empty).PadRight(13),
                (plugin ?? string.Empty).PadRight(32),
                (comment ?? string.Empty).PadRight(24),
                description ?? string.Empty).TrimEnd();
        }

        /// <summary>
        /// Turns both a null result and any exception from the getter into an empty string.
        /// </summary>
        private static string SafeText(Func<string> getter)
        {
            try { return getter() ?? string.Empty; }
            catch { return string.Empty; }
        }

        /// <summary>
        /// Replaces both register maps with a previously exported one.
        /// </summary>
        public bool ImportMap(string json)
        {
            // Returns false without changes if the input is blank or there is no active slave.
            if (string.IsNullOrWhiteSpace(json) || ModBusSlave == null) return false;
            try
            {
                // A failed parse throws, and the exception is logged by the catch block below.
                var imported = json.JsonDeserializeFromString<ModBusSlave>();
                if (imported?.Cache == null) return false;

                // The existing collection objects are refilled rather than replaced, so the
                // tracker stays attached to them.
                ReplaceRegisters(ModBusSlave.Cache.HoldingRegisters, imported.Cache.HoldingRegisters);
                ReplaceRegisters(ModBusSlave.Cache.InputRegisters, imported.Cache.InputRegisters);
                // The imported SlaveId is applied after both maps.
                ModBusSlave.SlaveId = imported.SlaveId;
                StoreManager.StoreSettings(this, AggregatorManager.Instance.ActiveAggregator?.Profile);
                return true;
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, "{0C6E5B21-9F4E-4C0B-9C3D-6D3A1F2B77E4}");
                return false;
            }
        }

        private static void ReplaceRegisters(RegistersSet target, RegistersSet source)
        {
            // Iterates over a copy because removing while enumerating the live collection would be
            // invalid. Each item is removed one by one rather than cleared in a single call.
            foreach (var p in target.ToArray()) target.Remove(p);
            // A missing section in the imported map leaves that target collection empty.
            if (source == null) return;
            foreach (var p in source) target.Add(p);
        }

        public ModBusParamProxy[] GetPlugins()
        {
            return ModBusParamPluginManager.Instance.Plugins.Select(p => p.ToProxy()).ToArray();
        }

        public InstrumentInfo[] GetInstruments()
        {
            return InstrumentParamsHelper.GetInstruments();
        }

        public Task<A4Project[]> GetProjects()
        {
            return ChromatogramSampleHelper.GetProjects();
        }

        public string[] GetSchedulerPlans()
        {
            // Returns an empty array when there is no executor, or when it returns no plans.
            return ModBusCommandExecutorProvider.CommandExecutor?.GetStoredPlans() ?? Array.Empty<string>();
        }

        public string[] GetInstrumentDevices(string instrumentId)
        {
            return InstrumentParamsHelper.GetInstrumentDevices(instrumentId);
        }

        public string[] GetInstrumentDeviceParams(string instrumentId, string deviceId, int deviceNumber)
        {
            return InstrumentParamsHelper.GetInstrumentDeviceParams(instrumentId, deviceId, deviceNumber);
        }

        public Task<string> GetChromatogram(string project)
        {
            // The helper is synchronous, so its result is wrapped in a completed task.
            return Task.FromResult(ChromatogramSampleHelper.GetChromatogramJson(project));
        }

        public Task<ChromatogramPropertyProxy[]> GetChromatogramProperties(string project)
        {
            return Task.FromResult(ChromatogramSampleHelper.GetChromatogramProperties(project));
        }

        public Task<ReportPropertyProxy[]> GetReportProperties(string project)
        {
            return ReportSampleHelper.GetReportProperties(project);
        }

        #endregion


        private static ModBusParam ProcessParam(ModBusParamProxy param)
        {
            var p = GetParam(param);
            // FromProxy copies the client's values onto the live parameter found by Id.
            return p?.FromProxy(param);
        }

        private static ModBusParam GetParam(ModBusParamProxy paramProxy)
        {
            if (paramProxy == null) return null;
            // Holding registers are searched first, so if the same Id exists in both sets, the
            // holding entry is the one updated.
            return ModBusSlave.Cache.HoldingRegisters.FirstOrDefault(p => p.Id == paramProxy.Id)
                   ?? ModBusSlave.Cache.InputRegisters.FirstOrDefault(p => p.Id == paramProxy.Id);
        }

        private static void Update()
        {
            while (true)
            {
                Thread.Sleep(1000);
                // Waits until a hub instance has been constructed and has published its context.
                if (HC<ModBusFrontChannel>.Context == null) continue;
                if (_slaveChanged)
                {
                    HC<ModBusFrontChannel>.Context.Clients.All.SendAsync("ChangeSlave", ModBusSlave.ToProxy());
                    _slaveChanged = false;
                }

                // Queued parameter changes build up while the slave is inactive. They are sent
                // together on the first pass after it becomes active.
                if(ModBusSlave?.IsActive != true) continue;

                // Takes a snapshot of the keys. Only these keys are removed afterwards, so a
                // parameter queued for the first time after the snapshot waits for the next pass.
                var changed = ChangedParams.Keys.ToArray();
                if (changed.Length == 0) continue;

                HC<ModBusFrontChannel>.Context.Clients.All.SendAsync("ChangeParam", changed.Select(p => p.ToProxy()).ToArray());
                changed.ProcessAll(c =>
                {

                    ChangedParams.TryRemove(c, out _);
                });
            }
        }

        public ModBusFrontChannel(IHubContext<ModBusFrontChannel> hubContext,
                                  IHttpContextAccessor httpContextAccessor)
        {
            // Each hub instance overwrites the shared static context that the update loop and the
            // tracker callback use.
            HC<ModBusFrontChannel>.Context = hubContext;
        }
    }
}
