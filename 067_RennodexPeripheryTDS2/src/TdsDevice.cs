/*
 * Adapts a TDS instrument, reached through InstrumentWrapper, to the panel's peripheral-device
 * interfaces. Instrument state events arrive at private handlers that keep bindable properties
 * current: busy flag, version, progress, a formatted status text and its template-plus-arguments
 * form. Stage queries and run control go through TdsEngine objects, one per settings object,
 * created lazily and cached in a concurrent dictionary. Settings, modes and UI commands travel as
 * JSON through the proxy classes at the end. The constructor subscribes to the instrument's events
 * and starts a config timer; Dispose removes those subscriptions and releases the timer and
 * instrument.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.Periphery.TDS2.Properties;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Peripheral.Common;
using Rennodex.Panel.Peripheral.Common.Helpers;
using Rennodex.Panel.ProxyModel;

namespace Rennodex.Periphery.TDS2
{
    public class TdsDevice : NotifyPropertyChanged, IPeripheralBusyDevice, IPreStagesDevice,
        IPeripheralFirmwareRequestingDevice, IPeripheralAutoIncrementingDevice, IParallelAnalysesDevice,
        IFirmwareSupportPeripheralDevice, ISettingsExportSupportDevice, IModeConfigParamsPeripheralDevice, IPeripheralBusyDeviceWithStateParams
    {
        private readonly InstrumentWrapper _instrument;

        /// <summary>
        /// Last measured stage and arm-operation text, cached so BuildState can rebuild the status
        /// whichever event fired.
        /// </summary>
        private string _stage;
        private string _armOper;

        /// <summary>
        /// Created without a due time, so it stays idle until ConfigChanged arms it.
        /// </summary>
        private Timer _configUpdateTimer;

        public InstrumentWrapper Instrument => _instrument;

        public const string ModelPropertyName = "Model";
        private int _model;

        public int Model
        {
            get => _model;
            set => SetProperty(ref _model, value, ModelPropertyName);
        }


        public string Id { get; private set; }
        public string Name { get; private set; }

        public IPeripheralCommunication Communication { get; private set; }

        /// <summary>
        /// One engine per settings object, keyed by that object; GetStages and GetPreStages create
        /// entries on first use.
        /// </summary>
        private readonly ConcurrentDictionary<IPeripheralSettings, TdsEngine> _engines =
            new ConcurrentDictionary<IPeripheralSettings, TdsEngine>();

        /// <summary>
        /// Reuses or creates the engine for these settings, then refuses to return stages when the
        /// engine resolves no TDS mode, throwing with the resource message instead.
        /// </summary>
        public IEnumerable<IPanelStage> GetStages(IPeripheralSettings settings)
        {
            TdsEngine engine;
            if (!_engines.TryGetValue(settings, out engine))
                _engines[settings] = engine = new TdsEngine(this, (TdsSettings)settings, Communication);
            if (engine.GetTdsMode() == null)
                throw new Exception(Resources.TdsModeMissing);
            return engine.Stages;
        }

        public PeripheralStageExecutionResult Execute(IPanelStage stage)
        {
            return ((TdsStage)stage).Engine.Execute(stage);
        }

        public void InformEvent(GCEvents ev, int startChannel)
        {
        }

        /// <summary>
        /// Start and Stop both halt the instrument and clear DeviceIsWorking before handing each
        /// engine entry to ProcessAll.
        /// </summary>
        public void Start()
        {
            _instrument.Stop();
            DeviceIsWorking = false;
            _engines.ProcessAll(e => e.Value.Start());
        }

        public void Stop()
        {
            _instrument.Stop();
            DeviceIsWorking = false;
            _engines.ProcessAll(e => e.Value.Stop());
        }

        /// <summary>
        /// Pause and Resume only reach the engines; the instrument itself is not told.
        /// </summary>
        public void Pause()
        {
            _engines.ProcessAll(e => e.Value.Pause());
        }

        public void Resume()
        {
            _engines.ProcessAll(e => e.Value.Resume());
        }

        public event Action<IPeripheralDevice, bool, string> OnMessage;

        /// <summary>
        /// Selects live parameters whose category carries the Panel or AllModes flag, materialised
        /// to an array.
        /// </summary>
        public IEnumerable<Param> GetModeConfig()
        {
            return _instrument.AllParams
                .Where(p => p.Info.Category.HasFlag(ParamCategory.Panel) || p.Info.Category.HasFlag(ParamCategory.AllModes)).ToArray();
        }

        /// <summary>
        /// Same lazy engine creation as GetStages, but without the mode check, so pre-stages are
        /// returned even when no mode is set.
        /// </summary>
        public IEnumerable<IPanelStage> GetPreStages(IPeripheralSettings settings)
        {
            TdsEngine engine;
            if (!_engines.TryGetValue(settings, out engine))
                _engines[settings] = engine = new TdsEngine(this, (TdsSettings)settings, Communication);
            return engine.PreSages;
        }

        public string DeviceIsWorkingPropertyName = "DeviceIsWorking";
        private bool _deviceIsWorking;

        public string IsBusyPropertyName = "IsBusy";
        private bool _isBusy;

        public bool DeviceIsWorking
        {
            get => _deviceIsWorking;
            set => SetProperty(ref _deviceIsWorking, value, DeviceIsWorkingPropertyName);
        }

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value, IsBusyPropertyName);
        }

        /// <summary>
        /// Starts in the signaled state.
        /// </summary>
        public readonly ManualResetEvent Occupied = new ManualResetEvent(true);

        public string DeviceStatePropertyName = "DeviceState";
        private string _deviceState;

        public string DeviceState
        {
            get => _deviceState;
            set => SetProperty(ref _deviceState, value, DeviceStatePropertyName);
        }

        /// <summary>
        /// Stores the parameter's measured value as text and rebuilds the status; the enum
        /// arguments are not used.
        /// </summary>
        private void TdsStageChanged(TdsState arg1, TdsInstrumentStage arg2, string arg3, Param param)
        {
            _stage = ParamValueHelper.GetStringValue(param, p => p.Measured);
            BuildState();
        }

        /// <summary>
        /// The instrument reports idleness, so busy is its inverse: idle true gives IsBusy false.
        /// </summary>
        private void IdleChanged(TdsState arg1, bool arg2)
        {
            IsBusy = !arg2;
        }

        private void ArmOperChanged(TdsState arg1, ArmOper arg2, string arg3, Param param)
        {
            _armOper = ParamValueHelper.GetStringValue(param, p => p.Measured);
            BuildState();
        }

        /// <summary>
        /// Values of 99 or more are shown as 0, e.g. 45 stays 45 while 99 and 100 become 0.
        /// </summary>
        private void ProgressChanged(TdsState state, int percents)
        {
            ProgressHelper.Percents = percents >= 99 ? 0 : percents;
        }

        /// <summary>
        /// Only rebuilds the status; the stage time itself is read from the instrument state inside
        /// BuildState.
        /// </summary>
        private void StageTimeChanged(TdsState arg1, double arg2)
        {
            BuildState();
        }

        /// <summary>
        /// Builds two parallel outputs. DeviceState is the finished text, e.g. stage "Desorb" with
        /// CST 12.345 gives "Desorb - 12.35", plus a second line with the arm operation when the
        /// arm is not Unarmed. DeviceStateWithParams holds the same layout as a format template
        /// over DeviceStateParams.
        /// </summary>
        private void BuildState()
        {
            var sb = new StringBuilder();
            sb.Append($@"{_stage} - {_instrument.State.CST:F2}");
            if (_instrument.State.ArmState != ArmState.Unarmed)
            {
                sb.AppendLine();
                sb.Append($@"{_armOper}");
            }

            DeviceState = sb.ToString();

           sb = new StringBuilder();
            // The argument array always has three entries, even when the template omits the {2}
            // line for an unarmed state.
            DeviceStateParams = new[]
            {
                _stage, _instrument.State.CST.ToString("F2"), _armOper
            };
            sb.Append("{0} - {1}");
            if (_instrument.State.ArmState != ArmState.Unarmed)
            {
                sb.AppendLine();
                sb.Append("{2}");
            }
            DeviceStateWithParams = sb.ToString();
        }

        public const string DeviceStateWithParamsPropertyName = "DeviceStateWithParams";
        private string _deviceStateWithParams;

        public string DeviceStateWithParams
        {
            get => _deviceStateWithParams;
            set => SetProperty(ref _deviceStateWithParams, value, DeviceStateWithParamsPropertyName);
        }

        public const string DeviceStateParamsPropertyName = "DeviceStateParams";
        private string[] _deviceStateParams;

        public string[] DeviceStateParams
        {
            get => _deviceStateParams;
            set => SetProperty(ref _deviceStateParams, value, DeviceStateParamsPropertyName);
        }

        public string VersionPropertyName = "Version";
        private string _version;

        public string Version
        {
            get => _version;
            set => SetProperty(ref _version, value, VersionPropertyName);
        }

        private void VersionChanged(TdsState arg1, string arg2)
        {
            Version = arg2;
        }

        public string NeedFirmwareUpgradePropertyName = "NeedFirmwareUpgrade";
        private bool _needFirmwareUpgrade;

        public bool NeedFirmwareUpgrade
        {
            get => _needFirmwareUpgrade;
            set => SetProperty(ref _needFirmwareUpgrade, value, NeedFirmwareUpgradePropertyName);
        }

        public byte[] GetFirmwareBytes()
        {
            return new byte[0];
        }

        /// <summary>
        /// Only acts when both settings are TdsSettings; the new tube number is the old one plus
        /// one, e.g. 4 becomes 5, and nothing else is copied.
        /// </summary>
        public void Increment(IPeripheralSettings old, IPeripheralSettings @new)
        {
            if (!(old is TdsSettings oldSettings) || !(@new is TdsSettings newSettings))
                return;
            newSettings.Internal.Tube1 = oldSettings.Internal.Tube1 + 1;
        }

        public int MaxParallelsCount => 2;

        /// <summary>
        /// Parameters other than TdsFirmwareParam are ignored.
        /// </summary>
        public void Upload(Param param)
        {
            if (!(param is TdsFirmwareParam firmwareParam))
                return;
            firmwareParam.Firmware.Upload();
        }

        /// <summary>
        /// Nested types below are the JSON shapes exchanged with the UI; TdsSettingsBundleEx is
        /// what GetSettings writes and SetSettings reads.
        /// </summary>
        public class TdsSettingsBundle
        {
            public TdsModes Modes { get; set; }
            public TdsConfig Config { get; set; }
        }

        public class TdsModeEx
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public ParamProxy[] Params { get; set; }
        }

        public class TdsConfigEx
        {
            public ParamProxy[] Params { get; set; }
        }

        public class TdsFirmwareProxy
        {
            public string DeviceId { get; set; }

            public ParamProxy SerialParam { get; set; }
            public ParamProxy VersionParam { get; set; }
        }

        public class TdsSettingsBundleEx
        {
            public TdsModeEx[] Modes { get; set; }
            public TdsConfigEx Config { get; set; }
        }

        /// <summary>
        /// Hands the loaded instrument's serial number to the channel only when it implements
        /// IDirectPeripheralChannel.
        /// </summary>
        private void AllParametersLoaded(IInstrument instrument)
        {
            (Communication.Channel as IDirectPeripheralChannel)?.SetSerialNumber(instrument.SerialNumber);
        }

        /// <summary>
        /// Restarts a one-shot one-second countdown on every change, so a burst of changes 200 ms
        /// apart yields one UpdateConfig call a second after the last one.
        /// </summary>
        private void ConfigChanged(Param obj)
        {
            _configUpdateTimer?.Change(1000, 0);
        }

        /// <summary>
        /// Runs on a timer thread and pushes the current config, serialised twice: the config JSON
        /// becomes the Parameter of a command that is itself serialised.
        /// </summary>
        private void UpdateConfig(object state)
        {
            EventsLogger.Error(this, new Exception("UpdateConfig"));
            RaiseOnDataToUi(new TdsCommandToUIProxy()
            {
                Command = TdsCommandToUi.UpdateConfig,
                Parameter = GetTdsConfig().JsonSerializeToString()
            }.JsonSerializeToString());
        }

        /// <summary>
        /// Wires every instrument event to its handler; Dispose detaches the same set, so a handler
        /// added here must also be removed there.
        /// </summary>
        public TdsDevice(IPeripheralCommunication communication, string deviceId, string name)
        {
            Communication = communication;
            Id = deviceId;
            Name = name;
            _instrument = new InstrumentWrapper(communication, this);
            _instrument.State.StageChanged += TdsStageChanged;
            _instrument.State.IdleChanged += IdleChanged;
            _instrument.State.ArmOperChnaged += ArmOperChanged;
            _instrument.State.ProgressChanged += ProgressChanged;
            _instrument.State.StageTimeChanged += StageTimeChanged;
            _instrument.State.VersionChanged += VersionChanged;
            _instrument.ConfigChanged += ConfigChanged;
            _instrument._instrument.AllParametersLoaded += AllParametersLoaded;
            _configUpdateTimer = new Timer(UpdateConfig);
        }

        /// <summary>
        /// Unsubscribes first so no handler runs during teardown, then stops the timer before
        /// disposing the instrument it reads from.
        /// </summary>
        public void Dispose()
        {
            _instrument.State.StageChanged -= TdsStageChanged;
            _instrument.State.IdleChanged -= IdleChanged;
            _instrument.State.ArmOperChnaged -= ArmOperChanged;
            _instrument.State.ProgressChanged -= ProgressChanged;
            _instrument.State.StageTimeChanged -= StageTimeChanged;
            _instrument.State.VersionChanged -= VersionChanged;
            _instrument.ConfigChanged -= ConfigChanged;
            _instrument._instrument.AllParametersLoaded -= AllParametersLoaded;
            _configUpdateTimer.Dispose();
            _instrument.Dispose();
        }

        /// <summary>
        /// Converts a value, or each element of a non-string sequence, to targetType; e.g. "5" to
        /// int gives 5, and ["1","2"] gives object[] {1, 2}. Null inputs and any conversion failure
        /// return the source unchanged, so "abc" to int stays "abc".
        /// </summary>
        internal static object ChangeType(object source, Type targetType)
        {
            try
            {
                if (targetType == null || source == null) return source;
                // Strings are enumerable as characters, so they are excluded to be converted as a
                // whole.
                if (source is IEnumerable enumerableSource && !(source is string))
                {
                    return enumerableSource.OfType<object>().Select(e => Convert.ChangeType(e, targetType)).ToArray();
                }

                return Convert.ChangeType(source, targetType);
            }
            catch
            {
                return source;
            }
        }

        /// <summary>
        /// Combines every instrument mode and the current config into one TdsSettingsBundleEx JSON
        /// string.
        /// </summary>
        public string GetSettings()
        {
            return new TdsDevice.TdsSettingsBundleEx()
            {
                Modes = _instrument.Modes.Select(m => ModeConverter.ToModeEx(m)).ToArray(),
                Config = GetTdsConfig()
            }.JsonSerializeToString();
        }

        /// <summary>
        /// Unlike GetModeConfig, this reads OriginalParams and matches Panel and Info by exact
        /// category, with Config by flag, so a category combining Panel with another flag is left
        /// out.
        /// </summary>
        private TdsConfigEx GetTdsConfig()
        {
            var instrumentParams = _instrument.OriginalParams.ToArray().Where(p => p.Info.Category == ParamCategory.Panel ||
                                                                                   p.Info.Category == ParamCategory.Info || p.Info.Category.HasFlag(ParamCategory.Config)).ToArray();
            var config = new TdsConfigEx()
            {
                Params = ParamsToProxyConverter.ToProxy(instrumentParams).OfType<ParamProxy>().ToArray()
            };
            return config;
        }

        /// <summary>
        /// Applies a bundle from GetSettings in three passes: config values onto Panel-category
        /// params through the converter, then modes matched by Id, then each config param looked up
        /// again and assigned directly. Modes in the bundle with no matching Id are skipped, not
        /// added.
        /// </summary>
        public void SetSettings(string settings)
        {
            var bundle = JsonSerializer.Deserialize<TdsSettingsBundleEx>(settings);
            ParamsToProxyConverter.ToParams(bundle.Config.Params.ToArray(),
                _instrument.OriginalParams.ToArray().Where(p => p.Info.Category == ParamCategory.Panel).ToArray());
            foreach (var md in bundle.Modes)
            {
                var m = _instrument.Modes.FirstOrDefault(rm => rm.Id == md.Id);
                if (m != null)
                {
                    ModeConverter.ToMode(md, m);
                }
            }
            // Matching uses device id, device number and param id together.
            foreach (var param in bundle.Config.Params)
            {
                var p = _instrument.OriginalParams.FirstOrDefault(p =>
                    p.Id.DeviceId == param.DeviceId && p.Id.DeviceNumber == param.DeviceNumber &&
                    p.Id.ParamId == param.Id);
                if (p != null)
                {
                    // Deserialised values arrive as JsonElement, so they are unwrapped first and
                    // then converted to the parameter's declared type; equal values are not
                    // reassigned.
                    var value = param.Assigned is JsonElement element ? ChangeType(element.GetValue(), p.Info.Type) : ChangeType(param.Assigned, p.Info.Type);
                    if (!Equals(p.Assigned, value))
                        p.Assigned =  value;
                }
            }
        }

        public event Action<ISettingsExportSupportDevice, string> OnDataToUI;

        /// <summary>
        /// Dispatches one JSON command from the UI. Unknown commands throw into the catch, so any
        /// failure here is logged and never reaches the caller.
        /// </summary>
        public void DataFromUI(string data)
        {
            try
            {
                var command = data.JsonDeserializeFromString<TdsCommandProxy>();
                if (command == null)
                    return;
                switch (command.Command)
                {
                    // The new mode takes its parameters from the live set and is echoed back to
                    // the UI so it can add it.
                    case TdsCommand.AddMode:
                        var state = _instrument.Modes.LastOrDefault()?.State;
                        var mode = new TdsMode();
                        mode.UpdateParams(_instrument.AllParams.ToArray());
                        _instrument.Modes.Add(mode);
                        RaiseOnDataToUi(new TdsCommandToUIProxy()
                        {
                            Command = TdsCommandToUi.AddMode,
                            Parameter = ModeConverter.ToModeEx(mode).JsonSerializeToString()
                        }.JsonSerializeToString());
                        break;
                    // Looks up the mode by the id in Parameter; when none matches, nothing is
                    // removed and no reply is sent.
                    case TdsCommand.DeleteMode:
                        var toDelete = _instrument.Modes.FirstOrDefault(m =>
                            m.Id == command.Parameter);
                        if (toDelete != null)
                        {
                            _instrument.Modes.Remove(toDelete);
                            RaiseOnDataToUi(new TdsCommandToUIProxy()
                            {
                                Command = TdsCommandToUi.DeleteMode,
                                Parameter = toDelete.Id
                            }.JsonSerializeToString());
                        }
                        break;
                    // Reloads the mode's parameters from the live set, then overwrites each one's
                    // assigned value with the original parameter of the same Id; parameters
                    // without an original keep what UpdateParams gave them. The refreshed mode is
                    // sent back as UpdateMode.
                    case TdsCommand.RefreshMode:
                    {
                        var refreshMode = _instrument.Modes.FirstOrDefault(m => m.Id == command.Parameter);
                        if (refreshMode != null)
                        {
                            refreshMode.UpdateParams(_instrument.AllParams);
                            var origins = _instrument.OriginalParams.ToArray();
                            var pams = refreshMode.Params.ToArray();
                            for (int i = 0; i < pams.Length; i++)
                            {
                                var p = pams[i];
                                var origin = origins.FirstOrDefault(o => o.Id.Equals(p.Id));
                                if (origin != null)
                                {
                                    p.Assigned = origin.Assigned;
                                }
                            }
                            RaiseOnDataToUi(new TdsCommandToUIProxy()
                            {
                                Command = TdsCommandToUi.UpdateMode,
                                Parameter = ModeConverter.ToModeEx(refreshMode).JsonSerializeToString()
                            }.JsonSerializeToString());
                        }
                    }
                        break;
                    // The result of the id lookup goes straight to RunMode.
                    case TdsCommand.RunMode:
                        var runMode = _instrument.Modes.FirstOrDefault(m => m.Id == command.Parameter);
                        _instrument.RunMode(runMode);
                        break;
                    case TdsCommand.SaveConfig:
                        _instrument.SaveConfigToInstrument();
                        break;
                    case TdsCommand.UploadFirmware:
                        _instrument.UploadFirmware(command.Parameter);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, "{ef8a6b1f-453d-4bc2-93eb-46d1911fc174}");
            }
        }

        /// <summary>
        /// Upserts one mode from TdsModeEx JSON, matching an existing mode by Id or by Name.
        /// Returns true when a mode was created or updated, false on null input or any logged
        /// exception.
        /// </summary>
        public bool SetExtraneousMethod(string data)
        {
            try
            {
                var command = data.JsonDeserializeFromString<TdsModeEx>();
                if (command == null)
                    return false;
                var mode = _instrument.Modes.FirstOrDefault(m =>
                    m.Id == command.Id || m.Name == command.Name);
                if (mode == null)
                {
                    var newMode = new TdsMode();
                    _instrument.Modes.Add(ModeConverter.ToMode(command, newMode));
                    return true;
                }
                ModeConverter.ToMode(command, mode);
                return true;
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, "{7BF327B9-797A-41A5-8292-285776B87531}");
            }
            return false;
        }

        /// <summary>
        /// Returns the first mode with this exact name as TdsModeEx JSON, or null when none matches
        /// or an error is logged.
        /// </summary>
        public string GetMethodByName(string name)
        {
            try
            {
                var mode = _instrument.Modes.FirstOrDefault(m => m.Name == name);
                return mode == null ? null : ModeConverter.ToModeEx(mode).JsonSerializeToString();
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, "{0E75A224-4E64-442D-8857-364B142E7041}");
            }
            return null;
        }

        /// <summary>
        /// The only path to OnDataToUI; without subscribers the message is dropped.
        /// </summary>
        protected virtual void RaiseOnDataToUi(string data)
        {
            OnDataToUI?.Invoke(this, data);
        }
    }

    /// <summary>
    /// Command envelope received from the UI; Parameter carries a mode id or firmware argument
    /// depending on Command.
    /// </summary>
    public class TdsCommandProxy
    {
        public TdsCommand Command { get; set; }
        public string Parameter { get; set; }
    }

    /// <summary>
    /// Reply envelope sent to the UI; Parameter usually holds nested JSON, such as a serialised
    /// mode or config.
    /// </summary>
    public class TdsCommandToUIProxy
    {
        public TdsCommandToUi Command { get; set; }
        public string Parameter { get; set; }
    }
}
