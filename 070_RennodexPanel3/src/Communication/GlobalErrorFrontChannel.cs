/*
 * Serves as a SignalR hub through which a front end reads and edits the global error settings: the
 * output channel, an ordered list of diagnostic params and an ordered list of analytic params.
 * Each editing method checks its input against the current lists, changes them, then calls Store
 * to persist and SendSettings to push a fresh snapshot to every connected client, and finally
 * returns that snapshot to the caller. Snapshots are built by GetSettingsProxy and the two ToProxy
 * overloads, whose Index values are list positions that clients send back to address a param.
 * Static state and event handlers, attached once, let model events trigger broadcasts outside any
 * hub call.
 */
using Rennodex.Converter.Logger;
using Rennodex.GlobalError.Storage;
using Rennodex.ModBusServer.Model.Proxy;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Diagnostics;
using Rennodex.Panel.Diagnostics.Helpers;
using Rennodex.Panel.Diagnostics.Proxy;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel3.Helpers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using System.Linq;

namespace Rennodex.Panel3.Communication
{
    /// <summary>
    /// Hub instances are short-lived, so anything that must outlive a call or be reachable from
    /// model events is held in static members.
    /// </summary>
    public class GlobalErrorFrontChannel : Hub
    {
        /// <summary>
        /// Guards the read, compare and write of _lastSent so concurrent event handlers cannot
        /// interleave the duplicate check.
        /// </summary>
        private static readonly object SendLock = new object();

        /// <summary>
        /// One instance of each offered analytic param type; GetAnalyticPlugins lists them and
        /// AddAnalyticParam matches on Id, then adds a new instance of the matched type, never the
        /// sample itself.
        /// </summary>
        private static readonly AnalyticDiagnosticParam[] AnalyticParamSamples =
        {
            new AnalyticComponentParam(),
            new AnalyticNoiseControlParam(),
            new AnalyticSignalParam(),
            new AnalyticPropertyParam(),
            new AnalyticReportParam()
        };

        /// <summary>
        /// Set on the first Subscribe so later hub constructions do not attach the event handlers
        /// again.
        /// </summary>
        private static bool _subscribed;
        /// <summary>
        /// JSON of the most recent snapshot broadcast, used by Send to drop updates that change
        /// nothing.
        /// </summary>
        private static string _lastSent;

        /// <summary>
        /// Stores the hub context where the static Send reads it back, since event-driven sends run
        /// without a hub instance.
        /// </summary>
        public GlobalErrorFrontChannel(IHubContext<GlobalErrorFrontChannel> hubContext, IHttpContextAccessor httpContextAccessor)
        {
            HC<GlobalErrorFrontChannel>.Context = hubContext;
            Subscribe();
        }

        /// <summary>
        /// Attaches handlers to the bus collection, the global error and the analytic global error;
        /// whichever of the last two is null at this moment gets no handler.
        /// </summary>
        private static void Subscribe()
        {
            if (_subscribed)
            {
                return;
            }

            // The flag is set before attaching, so a repeat call returns even if a manager was
            // still null.
            _subscribed = true;
            GlobalErrorsBuses.Instance.ItemChanged += BusChanged;

            Panel.Diagnostics.GlobalError globalError = GlobalErrorManager.Instance?.GlobalError;
            if (globalError != null)
            {
                // Settings changes always broadcast, while the frequent Updated events go through
                // the duplicate check.
                globalError.SettingsChanged += SendSettings;
                globalError.Updated += SendSettingsIfChanged;
            }

            AnalyticGlobalError analytic = GlobalErrorManager.Instance?.AnalyticGlobalError;
            if (analytic != null)
            {
                analytic.Updated += SendSettingsIfChanged;
            }
        }

        /// <summary>
        /// Reacts only to the bus of the channel currently selected for the global error; changes
        /// on other channels, or a null bus, are ignored.
        /// </summary>
        private static void BusChanged(GlobalErrorsBus bus)
        {
            Panel.Diagnostics.GlobalError globalError = GlobalErrorManager.Instance?.GlobalError;
            if (globalError == null || bus == null || bus.Channel != globalError.Channel)
            {
                return;
            }

            SendSettings();
        }

        private static void SendSettings()
        {
            Send(false);
        }

        private static void SendSettingsIfChanged()
        {
            Send(true);
        }

        /// <summary>
        /// Serializes the snapshot and, when onlyIfChanged is true, returns early if the JSON
        /// equals the last one sent. A forced send still records its JSON, so an Updated event that
        /// follows with the same state is dropped.
        /// </summary>
        private static void Send(bool onlyIfChanged)
        {
            GlobalErrorSettingsProxy proxy = GetSettingsProxy();

            lock (SendLock)
            {
                string json = System.Text.Json.JsonSerializer.Serialize(proxy);
                if (onlyIfChanged && json == _lastSent)
                {
                    return;
                }

                _lastSent = json;
            }

            // Before the first hub construction no context is stored, and the snapshot is then
            // recorded but not delivered.
            IHubContext<GlobalErrorFrontChannel> context = HC<GlobalErrorFrontChannel>.Context;
            if (context == null)
            {
                return;
            }

            // Clients receive the same GlobalErrorSettingsProxy shape that the editing methods
            // return.
            context.Clients.All.SendAsync("ChangeSettings", proxy);
        }

        public GlobalErrorSettingsProxy GetSettings()
        {
            return GetSettingsProxy();
        }

        /// <summary>
        /// Index here is the position in DiagnosticParamManager.Params, not in the configured list.
        /// </summary>
        public DiagnosticParamProxy[] GetPlugins()
        {
            return DiagnosticParamManager.Params.Select((p, i) => ToProxy(p, i)).ToArray();
        }

        /// <summary>
        /// Channels 0 to 3 are accepted; anything else, or a missing global error, leaves state as
        /// is and returns the current snapshot. On a real change, the analytic side clears its bits
        /// on the old channel before Update recomputes on the new one.
        /// </summary>
        public GlobalErrorSettingsProxy SetChannel(int channel)
        {
            Panel.Diagnostics.GlobalError globalError = GlobalErrorManager.Instance?.GlobalError;
            if (globalError == null || channel < 0 || channel > 3)
            {
                return GetSettingsProxy();
            }

            int oldChannel = globalError.Channel;
            globalError.Channel = channel;
            if (oldChannel != channel)
            {
                GlobalErrorManager.Instance?.AnalyticGlobalError?.ClearOwnBits(oldChannel);
            }
            // Update runs even when the channel stays the same, so the analytic state is
            // recomputed on every accepted call.
            GlobalErrorManager.Instance?.AnalyticGlobalError?.Update();
            Store();
            SendSettings();
            return GetSettingsProxy();
        }

        /// <summary>
        /// An unknown paramId or a missing global error leaves the list unchanged.
        /// </summary>
        public GlobalErrorSettingsProxy AddParam(string paramId)
        {
            Panel.Diagnostics.GlobalError globalError = GlobalErrorManager.Instance?.GlobalError;
            if (globalError == null)
            {
                return GetSettingsProxy();
            }

            DiagnosticParam source = DiagnosticParamManager.Params.FirstOrDefault(p => p.Id == paramId);
            if (source == null)
            {
                return GetSettingsProxy();
            }

            // Activator.CreateInstance needs a public parameterless constructor on the param type,
            // so every new entry starts with that type's default settings.
            globalError.DiagnosticParams.Add((DiagnosticParam)System.Activator.CreateInstance(source.GetType()));

            Store();
            SendSettings();

            return GetSettingsProxy();
        }

        /// <summary>
        /// The removed param is disposed after it leaves the list, so it is no longer reachable
        /// from the settings when that runs.
        /// </summary>
        public GlobalErrorSettingsProxy RemoveParam(int index)
        {
            Panel.Diagnostics.GlobalError globalError = GlobalErrorManager.Instance?.GlobalError;
            if (globalError == null || index < 0 || index >= globalError.DiagnosticParams.Count)
            {
                return GetSettingsProxy();
            }

            DiagnosticParam param = globalError.DiagnosticParams[index];
            globalError.DiagnosticParams.RemoveAt(index);
            param.Dispose();

            Store();
            SendSettings();

            return GetSettingsProxy();
        }

        /// <summary>
        /// Out-of-range indices and from == to are ignored without storing or broadcasting.
        /// </summary>
        public GlobalErrorSettingsProxy MoveParam(int from, int to)
        {
            Panel.Diagnostics.GlobalError globalError = GlobalErrorManager.Instance?.GlobalError;
            if (globalError == null)
            {
                return GetSettingsProxy();
            }

            int count = globalError.DiagnosticParams.Count;
            if (from < 0 || from >= count || to < 0 || to >= count || from == to)
            {
                return GetSettingsProxy();
            }

            globalError.DiagnosticParams.Move(from, to);

            Store();
            SendSettings();

            return GetSettingsProxy();
        }

        /// <summary>
        /// Editable fields comes from the client. Other fields come from the server values, but are verified for consistency.
        /// </summary>
        public GlobalErrorSettingsProxy SetParam(DiagnosticParamProxy proxy)
        {
            // The param is addressed by its Index in the list. Checking that its Id matches the
            // proxy rejects edits aimed at a position that another client has since changed by
            // adding, removing or moving params.
            Panel.Diagnostics.GlobalError globalError = GlobalErrorManager.Instance?.GlobalError;
            if (globalError == null || proxy == null)
            {
                return GetSettingsProxy();
            }

            if (proxy.Index < 0 || proxy.Index >= globalError.DiagnosticParams.Count)
            {
                return GetSettingsProxy();
            }

            DiagnosticParam param = globalError.DiagnosticParams[proxy.Index];
            if (param.Id != proxy.Id)
            {
                return GetSettingsProxy();
            }

            // IsActive and Bit are copied for every type; the branches below copy only the fields
            // that the matched type carries, and other proxy fields are ignored.
            param.IsActive = proxy.IsActive;
            param.Bit = proxy.Bit;
            if (param is ChromatographParam chromatographParam)
            {
                chromatographParam.InstrumentId = proxy.InstrumentId;
                chromatographParam.DeviceId = proxy.DeviceId;
                chromatographParam.DeviceNumber = proxy.DeviceNumber;
                chromatographParam.ParameterId = proxy.ParameterId;
                chromatographParam.ValueType = proxy.ValueType;
                chromatographParam.Min = proxy.Min;
                chromatographParam.Max = proxy.Max;
                chromatographParam.Range = proxy.Range;
            }
            else if (param is InstrumentNotReadyParam instrumentNotReadyParam)
            {
                instrumentNotReadyParam.Time = proxy.Time;
                instrumentNotReadyParam.StartChannel = proxy.StartChannel;
            }
            else if (param is InstrumentConnectionParam instrumentConnectionParam)
            {
                instrumentConnectionParam.Time = proxy.Time;
                instrumentConnectionParam.InstrumentId = proxy.InstrumentId;
            }

            Store();
            SendSettings();

            return GetSettingsProxy();
        }

        /// <summary>
        /// Index here is the position in AnalyticParamSamples.
        /// </summary>
        public AnalyticDiagnosticParamProxy[] GetAnalyticPlugins()
        {
            return AnalyticParamSamples.Select((p, i) => ToProxy(p, i)).ToArray();
        }

        public GlobalErrorSettingsProxy AddAnalyticParam(string paramId)
        {
            AnalyticGlobalError analytic = GlobalErrorManager.Instance?.AnalyticGlobalError;
            if (analytic == null)
            {
                return GetSettingsProxy();
            }

            AnalyticDiagnosticParam source = AnalyticParamSamples.FirstOrDefault(p => p.Id == paramId);
            if (source == null)
            {
                return GetSettingsProxy();
            }

            // As with diagnostic params, a fresh default instance of the sample's type is added.
            analytic.Params.Add((AnalyticDiagnosticParam)System.Activator.CreateInstance(source.GetType()));

            // AnalyticChanged recomputes, stores and broadcasts in one step.
            AnalyticChanged(analytic);

            return GetSettingsProxy();
        }

        public GlobalErrorSettingsProxy RemoveAnalyticParam(int index)
        {
            AnalyticGlobalError analytic = GlobalErrorManager.Instance?.AnalyticGlobalError;
            if (analytic == null || index < 0 || index >= analytic.Params.Count)
            {
                return GetSettingsProxy();
            }

            analytic.Params.RemoveAt(index);

            AnalyticChanged(analytic);

            return GetSettingsProxy();
        }

        public GlobalErrorSettingsProxy MoveAnalyticParam(int from, int to)
        {
            AnalyticGlobalError analytic = GlobalErrorManager.Instance?.AnalyticGlobalError;
            if (analytic == null)
            {
                return GetSettingsProxy();
            }

            int count = analytic.Params.Count;
            if (from < 0 || from >= count || to < 0 || to >= count || from == to)
            {
                return GetSettingsProxy();
            }

            // Remove then insert places the item at final position to: for [A, B, C] with from 0
            // and to 2, removal gives [B, C] and inserting A at 2 gives [B, C, A]; with from 2 and
            // to 0 the result is [C, A, B].
            AnalyticDiagnosticParam param = analytic.Params[from];
            analytic.Params.RemoveAt(from);
            analytic.Params.Insert(to, param);

            AnalyticChanged(analytic);

            return GetSettingsProxy();
        }

        /// <summary>
        /// Editable fields comes from the client. Other fields come from the server values, but are verified for consistency.
        /// </summary>
        public GlobalErrorSettingsProxy SetAnalyticParam(AnalyticDiagnosticParamProxy proxy)
        {
            // Uses the same Index and Id check as SetParam to reject edits aimed at a position
            // whose param has changed.
            AnalyticGlobalError analytic = GlobalErrorManager.Instance?.AnalyticGlobalError;
            if (analytic == null || proxy == null)
            {
                return GetSettingsProxy();
            }

            if (proxy.Index < 0 || proxy.Index >= analytic.Params.Count)
            {
                return GetSettingsProxy();
            }

            AnalyticDiagnosticParam param = analytic.Params[proxy.Index];
            if (param.Id != proxy.Id)
            {
                return GetSettingsProxy();
            }

            // Min and Max belong to every analytic param, unlike diagnostic params, where only the
            // chromatograph type has them.
            param.IsActive = proxy.IsActive;
            param.Bit = proxy.Bit;
            param.Min = proxy.Min;
            param.Max = proxy.Max;
            // This check stands apart from the chain below, so it runs in addition to whichever
            // branch matches; if a type matched both it and the report branch, the report branch's
            // Project value would be the one kept.
            if (param is AnalyticChromatogramParam chromatogramParam)
            {
                chromatogramParam.Project = proxy.Project;
            }
            if (param is AnalyticPropertyParam propertyParam)
            {
                propertyParam.ValuePath = proxy.ValuePath;
                propertyParam.SamplingPlaceFilter = proxy.SamplingPlaceFilter;
            }
            else if (param is AnalyticReportParam reportParam)
            {
                // Project and FilterValue go through Serializer.CleanXmlText before they are
                // stored.
                reportParam.Project = Rennodex.Panel.Common.Primitives.Helpers.Serializer.CleanXmlText(proxy.Project);
                reportParam.ValuePath = proxy.ValuePath;
                // Occurrence is held to at least 1: a value of 0 or -3 becomes 1, while 4 stays 4.
                reportParam.Occurrence = System.Math.Max(1, proxy.Occurrence);
                reportParam.ValueName = proxy.ValueName;
                reportParam.FilterPath = proxy.FilterPath;
                reportParam.FilterName = proxy.FilterName;
                reportParam.FilterValue = Rennodex.Panel.Common.Primitives.Helpers.Serializer.CleanXmlText(proxy.FilterValue);
            }
            else if (param is AnalyticChannelParam channelParam)
            {
                channelParam.ChannelId = proxy.ChannelId;
                channelParam.TimeMin = proxy.TimeMin;
                channelParam.TimeMax = proxy.TimeMax;
            }
            else if (param is AnalyticComponentParam componentParam)
            {
                componentParam.ComponentName = proxy.ComponentName;
                componentParam.ValueCategory = proxy.ValueCategory;
            }

            AnalyticChanged(analytic);

            return GetSettingsProxy();
        }

        /// <summary>
        /// The lookup methods from here on pass straight through to helpers and supply the choices
        /// the client offers when it edits a param.
        /// </summary>
        public InstrumentInfo[] GetInstruments()
        {
            return InstrumentParamsHelper.GetInstruments();
        }

        public string[] GetInstrumentDevices(string instrumentId)
        {
            return InstrumentParamsHelper.GetInstrumentDevices(instrumentId);
        }

        public string[] GetInstrumentDeviceParams(string instrumentId, string deviceId, int deviceNumber)
        {
            return InstrumentParamsHelper.GetInstrumentDeviceParams(instrumentId, deviceId, deviceNumber);
        }

        public System.Threading.Tasks.Task<Analytic4.Model.A4Project[]> GetProjects()
        {
            return ChromatogramSampleHelper.GetProjects();
        }

        public ChromatogramPropertyProxy[] GetChromatogramProperties(string project)
        {
            return ChromatogramSampleHelper.GetChromatogramProperties(project);
        }

        public System.Threading.Tasks.Task<ReportPropertyProxy[]> GetReportProperties(string project)
        {
            return ReportSampleHelper.GetReportProperties(project);
        }

        public ChromatogramChannelProxy[] GetChannels(string project)
        {
            return ChromatogramSampleHelper.GetChannels(project);
        }

        public string[] GetComponents(string project)
        {
            return ChromatogramSampleHelper.GetComponentNames(project);
        }

        /// <summary>
        /// Builds the file from the global error and adds the analytic params, or an empty array if
        /// the analytic global error is missing. Any exception is logged and turned into null,
        /// which is also returned when there is no global error.
        /// </summary>
        public string ExportSettings()
        {
            Panel.Diagnostics.GlobalError globalError = GlobalErrorManager.Instance?.GlobalError;
            if (globalError == null)
            {
                return null;
            }

            try
            {
                GlobalErrorSettingsFile file = globalError.ToSettingsFile();
                file.AnalyticParams = GlobalErrorManager.Instance?.AnalyticGlobalError?.Params.ToArray()
                    ?? new AnalyticDiagnosticParam[0];
                return file.Serialize();
            }
            catch (System.Exception e)
            {
                EventsLogger.Error(nameof(GlobalErrorFrontChannel), e, "{9A3C5E71-2B4D-4F86-A1C0-7E5D3B9F2C48}");
                return null;
            }
        }

        /// <summary>
        /// Returns false without any change when a manager is missing, the text is blank, parsing
        /// fails, or ApplySettingsFile rejects the file.
        /// </summary>
        public bool ImportSettings(string xml)
        {
            Panel.Diagnostics.GlobalError globalError = GlobalErrorManager.Instance?.GlobalError;
            AnalyticGlobalError analytic = GlobalErrorManager.Instance?.AnalyticGlobalError;
            if (globalError == null || analytic == null || string.IsNullOrWhiteSpace(xml))
            {
                return false;
            }

            GlobalErrorSettingsFile file;
            try
            {
                file = GlobalErrorSettingsFile.Deserialize(xml);
            }
            catch (System.Exception e)
            {
                EventsLogger.Error(nameof(GlobalErrorFrontChannel), e, "{4E8B2D60-7C31-4A9F-B5E2-1D6A0C3F8E97}");
                return false;
            }

            // The channel is captured before applying so that a channel carried by the file can be
            // detected and the old channel's analytic bits cleared.
            int oldChannel = globalError.Channel;
            if (!globalError.ApplySettingsFile(file))
            {
                return false;
            }

            if (oldChannel != globalError.Channel)
            {
                analytic.ClearOwnBits(oldChannel);
            }

            // A file with no analytic params leaves the current analytic list in place; a present
            // list replaces it completely, with null entries dropped.
            if (file.AnalyticParams != null)
            {
                analytic.Params.Clear();
                analytic.Params.AddRange(file.AnalyticParams.Where(p => p != null));
            }

            // Both sides are persisted here, since Store saves through the manager and then stores
            // the settings for the active profile.
            AnalyticChanged(analytic);

            return true;
        }

        /// <summary>
        /// Order matters: analytic state is recomputed first, so the stored and broadcast snapshot
        /// reflects the new params.
        /// </summary>
        private static void AnalyticChanged(AnalyticGlobalError analytic)
        {
            analytic.Update();
            Store();
            SendSettings();
        }

        private static void Store()
        {
            // Saves through the manager, then stores under this class's name with the active
            // aggregator's profile, which is null when no aggregator is active.
            GlobalErrorManager.Instance?.Save();
            StoreManager.StoreSettings(nameof(GlobalErrorFrontChannel), AggregatorManager.Instance.ActiveAggregator?.Profile);
        }

        /// <summary>
        /// With no global error the snapshot has empty param arrays and default numeric fields, so
        /// clients never get null lists.
        /// </summary>
        private static GlobalErrorSettingsProxy GetSettingsProxy()
        {
            Panel.Diagnostics.GlobalError globalError = GlobalErrorManager.Instance?.GlobalError;
            if (globalError == null)
            {
                return new GlobalErrorSettingsProxy
                {
                    Params = new DiagnosticParamProxy[0],
                    AnalyticParams = new AnalyticDiagnosticParamProxy[0]
                };
            }

            // The bus for the selected channel supplies the Panel and Analytic values, and both
            // are 0 when there is no bus.
            GlobalErrorsBus bus = GlobalErrorsBuses.Instance.Get(globalError.Channel);

            GlobalErrorSettingsProxy proxy = new GlobalErrorSettingsProxy
            {
                Channel = globalError.Channel,
                Params = globalError.DiagnosticParams.Select((p, i) => ToProxy(p, i)).ToArray()
            };
            // The analytic array is empty rather than null when the analytic global error is
            // missing.
            proxy.AnalyticParams = GlobalErrorManager.Instance?.AnalyticGlobalError?.Params
                .Select((p, i) => ToProxy(p, i)).ToArray()
                ?? new AnalyticDiagnosticParamProxy[0];
            proxy.Panel = bus?.Panel ?? 0;
            proxy.Analytic = bus?.Analytic ?? 0;

            return proxy;
        }

        /// <summary>
        /// Common fields, including live values such as IsError and CurrentValue, are always
        /// copied; the Has flags tell the client which type-specific groups are filled.
        /// </summary>
        private static AnalyticDiagnosticParamProxy ToProxy(AnalyticDiagnosticParam param, int index)
        {
            AnalyticDiagnosticParamProxy proxy = new AnalyticDiagnosticParamProxy
            {
                Index = index,
                Id = param.Id,
                Name = param.Name,
                Bit = param.Bit,
                IsActive = param.IsActive,
                Min = param.Min,
                Max = param.Max,
                IsError = param.IsError,
                CurrentValue = param.CurrentValue,
                CurrentValueTo = param.CurrentValueTo,
                CurrentText = param.CurrentText
            };

            // Standalone check, as in SetAnalyticParam, so HasProject can be set together with one
            // of the flags below.
            if (param is AnalyticChromatogramParam chromatogramParam)
            {
                proxy.Project = chromatogramParam.Project;
                proxy.HasProject = true;
            }

            if (param is AnalyticPropertyParam proxyParam)
            {
                proxy.ValuePath = proxyParam.ValuePath;
                proxy.SamplingPlaceFilter = proxyParam.SamplingPlaceFilter;
                proxy.HasProperty = true;
            }
            else if (param is AnalyticReportParam reportParam)
            {
                proxy.Project = reportParam.Project;
                proxy.ValuePath = reportParam.ValuePath;
                proxy.Occurrence = reportParam.Occurrence;
                proxy.ValueName = reportParam.ValueName;
                proxy.FilterPath = reportParam.FilterPath;
                proxy.FilterName = reportParam.FilterName;
                proxy.FilterValue = reportParam.FilterValue;
                proxy.HasReport = true;
            }
            else if (param is AnalyticChannelParam channelParam)
            {
                proxy.ChannelId = channelParam.ChannelId;
                proxy.TimeMin = channelParam.TimeMin;
                proxy.TimeMax = channelParam.TimeMax;
                proxy.HasChannel = true;
            }
            else if (param is AnalyticComponentParam componentParam)
            {
                proxy.ComponentName = componentParam.ComponentName;
                proxy.ValueCategory = componentParam.ValueCategory;
                proxy.HasComponent = true;
            }

            return proxy;
        }

        /// <summary>
        /// Chromatograph params set HasChromatographParam only, not-ready params set HasTime and
        /// HasStartChannel, and connection params set HasTime and HasInstrument, matching the
        /// fields SetParam copies back for each type.
        /// </summary>
        private static DiagnosticParamProxy ToProxy(DiagnosticParam param, int index)
        {
            DiagnosticParamProxy proxy = new DiagnosticParamProxy
            {
                Index = index,
                Id = param.Id,
                Name = param.Name,
                Bit = param.Bit,
                IsActive = param.IsActive,
                IsError = param.IsError,
                CurrentValue = param.CurrentValue,
                CurrentState = param.CurrentState,
                CurrentText = param.CurrentText
            };

            if (param is ChromatographParam chromatographParam)
            {
                proxy.InstrumentId = chromatographParam.InstrumentId;
                proxy.DeviceId = chromatographParam.DeviceId;
                proxy.DeviceNumber = chromatographParam.DeviceNumber;
                proxy.ParameterId = chromatographParam.ParameterId;
                proxy.ValueType = chromatographParam.ValueType;
                proxy.Min = chromatographParam.Min;
                proxy.Max = chromatographParam.Max;
                proxy.Range = chromatographParam.Range;
                proxy.HasChromatographParam = true;
            }
            else if (param is InstrumentNotReadyParam instrumentNotReadyParam)
            {
                proxy.Time = instrumentNotReadyParam.Time;
                proxy.HasTime = true;
                proxy.StartChannel = instrumentNotReadyParam.StartChannel;
                proxy.HasStartChannel = true;
            }
            else if (param is InstrumentConnectionParam instrumentConnectionParam)
            {
                proxy.Time = instrumentConnectionParam.Time;
                proxy.HasTime = true;
                proxy.InstrumentId = instrumentConnectionParam.InstrumentId;
                proxy.HasInstrument = true;
            }

            return proxy;
        }
    }
}
