/*
 * Drives a pyrolytic evaporator peripheral for the panel. It keeps a list of methods saved in
 * master storage and passes channel bytes through a wrapper into a PEConnection, whose parsed
 * results fill a PEState that is mirrored into panel parameters. Incoming data flows
 * ChannelDataReceived → Wrapper.Recive → PEConnection.ParseInputData, and the OnState and
 * OnDeviceUpdate events then refresh state and crash parameters. Parameters are built from the
 * instrument's descriptions when the channel connects and rebuilt when State.DeviceType changes.
 * Execute sends a chosen method, then either starts analysis or waits for a probe; Stop sets a
 * flag that ends that wait.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Rennodex.Analytic31.CommonClasses;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Peripheral.Common;
using Rennodex.Periphery.ASCommon.Helpers;
using Rennodex.Periphery.Connection;
using Rennodex.PeripheryPlugin.Common;
using Rennodex.Periphery.PyrolyticEvaporator.Properties;
using Newtonsoft.Json;

namespace Rennodex.Periphery.PyrolyticEvaporator
{
    #region UI
    /// <summary>
    /// Shape sent to and from the UI by GetSettings and SetSettings; only Methods is read back on
    /// the way in.
    /// </summary>
    public class PEUISettings
    {
        public PEMethod[] Methods { get; set; }

        public Param[] ModeParams { get; set; }
    }
    #endregion

    public partial class PEDevice : BasePeripheralDevice, IPeripheralBusyDevice, IModeConfigParamsPeripheralDevice
    {
        public const int DeviceNumber = 19;
        /// <summary>
        /// Used both as PluginId and as the name handed to the instrument wrapper that supplies
        /// parameter descriptions.
        /// </summary>
        public const string PEDeviceId = "PyrolyticEvaporator";

        private readonly PeripheryInstrumentWrapper _instrument;
        /// <summary>
        /// Set by Stop and cleared by Start; polled by the liquid-sample wait in Execute so it can
        /// end early.
        /// </summary>
        private bool _stoped;
        /// <summary>
        /// Exists only while State reports a crash; created lazily in UpdateDeviceStateParams and
        /// removed once the crash clears.
        /// </summary>
        private Param _crashParam;
        /// <summary>
        /// The method most recently sent by Execute; GetModeConfig reads its values and returns
        /// nothing while it is null.
        /// </summary>
        private PEMethod _method;
        private PEMethods _methods;
        private PEState _state;
        private PanelConnectionWrapper _wrapper;
        private PEConnection _peConnection;

        private bool _isBusy;
        private string _deviceState;

        /// <summary>
        /// Filled by CreateParams; _stateParams also serves as the lock and as the marker that
        /// parameters are already built.
        /// </summary>
        private readonly List<Param> _stateParams = new List<Param>();
        private readonly List<Param> _infoParams = new List<Param>();
        private readonly List<Param> _modeParams = new List<Param>();
        /// <summary>
        /// Ids whose Controlled value comes from the State property named by the id plus
        /// "Controlled", matched exactly.
        /// </summary>
        private readonly List<string> ControlledParamIds = new List<string> { "CoolingDeviceTemperature", "TransferLineTemperature" };
        /// <summary>
        /// Matched by substring, so device-type variants of these ids share one Controlled
        /// property.
        /// </summary>
        private readonly List<string> DeviceTypeControlledParamIds = new List<string> { "TDTemperature" };

        private const string ConnectionStateParamId = "IsConnected";
        private const string CrashStateParamId = "Crash.CrashExists1";

        private const string TDModeParamId = "TDMode";

        public PEDevice(IPeripheralCommunication communication, string deviceId, string name)
        {
            Communication = communication;
            Id = deviceId;
            PluginId = PEDeviceId;
            Name = name;
            // Subscribing also reads State, so the state object exists and its DeviceType changes
            // are watched from the start.
            Subscribe(Communication, true);

            _instrument = new PeripheryInstrumentWrapper(PEDeviceId);
            // Methods are written under the same "PEMethods" key that LoadSettings reads.
            Communication.Master.Storage.Saving += StorageOnSaving;
            LoadSettings();

            StaticLog.LogInfo("\t=>\tCREATE Pyrolytic evaporator");

            // Reading the property builds the connection now, so its handlers are attached to the
            // wrapper before any channel data is passed on.
            var connection = PEConnection;
        }

        private void StorageOnSaving(IPeripheralStorage peripheralStorage)
        {
            peripheralStorage["PEMethods"] = Serializer.SerializeToStrig(Methods);
        }

        private void LoadSettings()
        {
            // Stored methods replace the defaults in place only when the result is non-empty; a
            // null or empty result leaves the three defaults from CreateDefaultModes.
            var scd = Serializer.DeserializeFromString<PEMethods>(Communication.Master.Storage["PEMethods"]);
            if (scd?.Count > 0)
            {
                Methods.Clear();

                foreach (var sc in scd)
                {
                    Methods.Add(sc);
                }
            }
        }

        protected override void OnStartAnalysis(int startChannel)
        {
            PEConnection.SendStart();
            Logger.Info("Send start");
        }

        protected override void OnStopAnalysis(int startChannel)
        {
            PEConnection.SendStop();
            Logger.Info("Send stop");
        }

        /// <summary>
        /// Created lazily with three defaults whose TDMode is 0, 1 and 2; LoadSettings may then
        /// refill the same collection.
        /// </summary>
        public PEMethods Methods => _methods ?? (_methods = CreateDefaultModes());
        public PEState State => _state ?? (_state = CreateState());

        private PEMethods CreateDefaultModes()
        {
            return new PEMethods
            {
                new PEMethod { Name = Resources.Method_Pyrolysis, TDMode = 0 },
                new PEMethod { Name = Resources.Method_ProgEvaporator, TDMode = 1 },
                new PEMethod { Name = Resources.Method_Thermodesorption, TDMode = 2}
            };
        }

        private PEState CreateState()
        {
            return new PEState();
        }

        private PanelConnectionWrapper Wrapper => _wrapper ?? (_wrapper = CreateWrapper());

        public PEConnection PEConnection => _peConnection ?? (_peConnection = CreateConnection());

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        public string DeviceState
        {
            get { return _deviceState; }
            set
            {
                _deviceState = value;
                OnPropertyChanged("DeviceState");
            }
        }

        private PEConnection CreateConnection()
        {
            // The connection sends through the wrapper and gets parsed input back from it, so both
            // directions use one wrapper instance.
            var connection = new PEConnection(this, Wrapper.Send);

            Wrapper.OnData += connection.ParseInputData;

            connection.OnState += UpdateStateParams;
            connection.OnDeviceUpdate += UpdateDeviceStateParams;

            connection.InputData += bytes =>
            {
                if (bytes == null)
                    return;

                // Input starting with byte 0x03 is logged through WriteCollapsed under the "input"
                // key; all other input is logged as a normal info line.
                if (bytes[0] == 0x03)
                {
                    Logger.WriteCollapsed("input", "Info*", "in<={0}", bytes.ToHexShort());
                    return;
                }

                Logger.Info("in<={0}", bytes.ToHexShort());
            };
            connection.OutputData += bytes =>
            {
                Logger.Info("out=>{0}", bytes.ToHexShort());
            };


            return connection;
        }


        /// <summary>
        /// Finds the stage's method by MethodId, sends it, waits three seconds, then branches on
        /// the sample type. Any exception, including the one for an unknown sample type, becomes an
        /// Error result, and the finally block clears DeviceState and IsBusy on every path.
        /// </summary>
        public override PeripheralStageExecutionResult Execute(IPanelStage stage)
        {
            try
            {
                var stg = stage as PEStage;
                if (stg == null)
                    return new PeripheralStageExecutionResult{Result = PeripheralExecutionResult.Warning};

                var method = Methods.FirstOrDefault(m => m.Id == stg.Settings.MethodId);
                if (method == null)
                    return new PeripheralStageExecutionResult { Result = PeripheralExecutionResult.Error };

                _method = method;
                PEConnection.RunMethod(method);

                // This fixed pause blocks the calling thread before analysis starts or the wait
                // begins.
                System.Threading.Thread.Sleep(3000);

                switch (stg.Settings.SampleType)
                {
                    case PESampleType.Solid:
                        // Solid samples start analysis at once; a false return from the master
                        // maps to Cancel.
                        return new PeripheralStageExecutionResult
                        {
                            Result = Communication.Master.StartAnalysis(stg.Settings.StartChannel, this)
                                       ? PeripheralExecutionResult.Normal
                                       : PeripheralExecutionResult.Cancel
                        };
                    case PESampleType.Liquid:

                        DeviceState = Resources.StartWaiting;

                        IsBusy = true;

                        // Each check shows the probe prompt and succeeds once the master reports
                        // stage 9 for the start channel; the last argument ends the wait once Stop
                        // has set _stoped, and that outcome maps to Stopped.
                        var res = WaitHelper.Wait(() =>
                        {
                            MessageHelper.PopupMessage(Resources.Enter_Probe, Ph.P(), 0xFFFF0000);
                            return Communication.Master.GetStage(stg.Settings.StartChannel) == 9;
                        }, 1000, () => _stoped);
                        if (!res)
                            return new PeripheralStageExecutionResult
                            {
                                Result = PeripheralExecutionResult.Stopped
                            };

                        return new PeripheralStageExecutionResult
                        {
                            Result = PeripheralExecutionResult.Normal
                        };
                    default:
                        throw new ArgumentOutOfRangeException("SampleType", string.Format("value is {0}", stg.Settings.SampleType));
                }
            }
            catch (Exception)
            {
                return new PeripheralStageExecutionResult { Result = PeripheralExecutionResult.Error };
            }
            finally
            {
                DeviceState = string.Empty;
                IsBusy = false;
            }
        }


        public override IEnumerable<IPanelStage> GetStages(IPeripheralSettings settings)
        {
            // Yields exactly one stage; settings of another type give a stage whose Settings is
            // null.
            yield return new PEStage(settings as PESettings);
        }

        public override void Pause()
        {
            
        }

        public override void Resume()
        {
            
        }

        public override void DataFromUI(string data)
        {

        }

        public override string GetSettings()
        {
            // Mode parameters go out for display, but SetSettings does not read them back.
            var uiSettings = new PEUISettings {Methods = Methods.ToArray(), ModeParams = _modeParams.ToArray()};
            return UiSerializer.ToJSONString(uiSettings);
        }

        public override void SetSettings(string settings)
        {
            var uiSettings = UiSerializer.FromJSONString<PEUISettings>(settings);
            if (uiSettings?.Methods != null)
                SetModesFromUI(uiSettings.Methods);
        }

        private void SetModesFromUI(PEMethod[] methods)
        {
            foreach (var mode in methods?.Where(mode => mode != null))
            {
                SetModeFromUI(mode);
            }
        }

        /// <summary>
        /// Updates the stored method with the same Id by copying each writable property by name; a
        /// method with an unknown Id is ignored, so the UI cannot add methods this way.
        /// </summary>
        private void SetModeFromUI(PEMethod method)
        {
            if (method == null)
                return;

            var m = Methods.FirstOrDefault(mt => mt.Id == method.Id);
            if (m == null)
                return;

            var properties = method.GetType().GetProperties();
            foreach (var propertyInfo in properties)
            {
                if(propertyInfo == null) continue;

                var val = method.GetValue(propertyInfo.Name);
                if(!propertyInfo.CanWrite) continue;

                var mValue = method.GetValue(propertyInfo.Name);

                m.SetValue(propertyInfo.Name, mValue);
            }
        }


        public override void Start()
        {
            _stoped = false;
        }

        public override void Stop()
        {
            _stoped = true;
        }

        /// <summary>
        /// Each handler is removed before it is added, so repeated calls never attach it twice;
        /// with flg false the handlers are only removed, which Dispose relies on.
        /// </summary>
        protected void Subscribe(IPeripheralCommunication communication, bool flg)
        {
            if (communication == null)
                return;

            var channel = communication.Channel;
            if (channel == null)
                return;

            channel.DataReceived -= ChannelDataReceived;
            if (flg)
                channel.DataReceived += ChannelDataReceived;

            channel.ConnectedStateChanged -= ChannelConnected;
            if (flg)
                channel.ConnectedStateChanged += ChannelConnected;

            State.PropertyChanged -= OnStatePropertyChanged;
            if (flg)
                State.PropertyChanged += OnStatePropertyChanged;
        }

        private void OnStatePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The filter in CreateParams depends on DeviceType, so the set is torn down and
            // rebuilt; RemoveParams empties _stateParams, which lets CreateParams run again.
            if (e.PropertyName == "DeviceType")
            {
                RemoveParams();
                CreateParams();
            }
        }

        private void ChannelConnected(IPeripheralChannel channel, bool isConnected)
        {
            if (isConnected)
            {
                // Called on every connect, but CreateParams returns early once state parameters
                // exist, so reconnecting does not duplicate them.
                CreateParams();
            }

            UpdateConnectionStateParam(isConnected);
        }

        private void RemoveParams()
        {
            foreach (var stateParam in _stateParams)
            {
                RemoveParam(stateParam);
            }

            _stateParams.Clear();

            foreach (var infoParam in _infoParams)
            {
                RemoveParam(infoParam);
            }

            _infoParams.Clear();
        }

        protected void CreateParams()
        {
            lock (_stateParams)
            {
                if (_stateParams.Count > 0)
                    return;

                // Cycle-time parameters are dropped, and an id containing ".DeviceType" is kept
                // only for the current type; with DeviceType 2, "X.DeviceType2" stays and
                // "X.DeviceType1" is dropped.
                var paramsInfo = _instrument.GetAllDeviceParams().Where(p => !p.Category.HasFlag(ParamCategory.CycleTime)).Where(p => !p.Id.ParamId.Contains(".DeviceType") || p.Id.ParamId.Contains(".DeviceType"+State.DeviceType)) ;

                var modeParamsInfo = paramsInfo.Where(p => p.Category.HasFlag(ParamCategory.Method)).ToArray();

                _modeParams.Clear();

                foreach (var pi in modeParamsInfo)
                {
                    _modeParams.Add(new Param(pi.Id.DeviceId, Communication.Master.GetDeviceNumber(this), pi.Id.ParamId, pi));
                }

                // The crash parameter is left out because UpdateDeviceStateParams creates it only
                // while a crash exists.
                var infoParamsPi = paramsInfo.Where(p => p.Category.HasFlag(ParamCategory.State) || p.Category.HasFlag(ParamCategory.Temperature) || p.Category.HasFlag(ParamCategory.Measured)).Where(p => p.Id.ParamId != CrashStateParamId).ToArray();

                _infoParams.Clear();

                foreach (var p in infoParamsPi)
                {
                    var param = CreateParam(Resources.Plugin_Name, p.Id.ParamId, p.Name, p.Category, p.OrderNumber);
                    // The starting value comes from the State property named by the id's first
                    // segment.
                    var value = State.GetType().GetProperty(GetParamId(param))?.GetValue(State);
                    if (p is EnumInfo e)
                    {
                        var ei = new EnumInfo(e) { Names = e.Names, OriginalNames = e.OriginalNames };
                        param.Info = ei;
                        // The connection parameter starts at 1; other enum parameters take the
                        // State value cast to int.
                        if (param.Id.ParamId == ConnectionStateParamId)
                        {
                            param.Measured = 1;
                        }
                        else
                        {
                            param.Measured = (int)value;
                        }
                    }
                    else
                    {
                        param.Measured = value;
                    }

                    // State-category parameters are refreshed by UpdateStateParams; the rest keep
                    // their starting value here.
                    if (p.Category.HasFlag(ParamCategory.State))
                    {
                        _stateParams.Add(param);
                    }
                    else
                    {
                        _infoParams.Add(param);
                    }
                }
            }
        }

        /// <summary>
        /// Takes the part before the first dot, e.g. "Crash.CrashExists1" gives "Crash"; an id
        /// without a dot comes back whole. This segment must match a State or PEMethod property
        /// name.
        /// </summary>
        private string GetParamId(Param param)
        {
            return param.Id.ParamId.Split('.')[0];
        }

        /// <summary>
        /// Runs on each OnState event; parameters whose first id segment has no matching State
        /// property are skipped.
        /// </summary>
        private void UpdateStateParams()
        {
            if (_stateParams.Count == 0)
                return;

            foreach (var param in _stateParams)
            {
                var id = GetParamId(param);
                var propertyInfo = State.GetType().GetProperty(id);
                if (propertyInfo == null)
                    continue;

                if (param.Info is EnumInfo && param.Id.ParamId == ConnectionStateParamId)
                {
                    param.Measured = 1;
                }

                param.Measured = propertyInfo.GetValue(State);

                if (ControlledParamIds.Contains(param.Id.ParamId))
                {
                    param.Controlled = State.GetType().GetProperty(param.Id.ParamId + "Controlled")?.GetValue(State);
                }
                else
                {
                    // For example, "TDTemperature.DeviceType1" contains "TDTemperature", so its
                    // Controlled value comes from TDTemperatureControlled.
                    var id1 = DeviceTypeControlledParamIds.Find(id => param.Id.ParamId.Contains(id));
                    if (id1 != null)
                    {
                        param.Controlled = State.GetType().GetProperty(id1 + "Controlled")?.GetValue(State);
                    }
                }
            }
        }

        /// <summary>
        /// Assigns each mode parameter the value of the _method property named by its id's first
        /// segment; parameters with no such property keep their previous Assigned value.
        /// </summary>
        public IEnumerable<Param> GetModeConfig()
        {
            if (_method == null)
                return Enumerable.Empty<Param>();

            return _modeParams.ProcessAll(p =>
                                          {
                                              string id = GetParamId(p);
                                              var propertyInfo = _method.GetType().GetProperty(id);
                                              if (propertyInfo != null)
                                              {
                                                  var propertyMeasured = propertyInfo.GetValue(_method);
                                                  if (propertyInfo.Name == "TDIsotherm")
                                                  {
                                                      // TDIsotherm goes out through Transform2Sec; a value
                                                      // that is not a List<double> is assigned unchanged.
                                                      p.Assigned = this.Transform2Sec(propertyMeasured as List<double>) ?? propertyMeasured;
                                                  }
                                                  else
                                                  {
                                                      p.Assigned = propertyMeasured;
                                                  }
                                              }
                                          });
        }

        /// <summary>
        /// Returns a copy in which the elements at indexes 1, 4, 7 and so on are multiplied by 60;
        /// e.g. [150, 2, 5, 200, 3, 0] becomes [150, 120, 5, 200, 180, 0]. The input list is left
        /// as it was, and null gives null.
        /// </summary>
        private List<double> Transform2Sec(List<double> program)
        {
            if (program == null)
                return null;

            var coefs = new List<double>(program);
            for (int i = 0; i < coefs.Count; i++)
            {
                if (i % 3 == 1)
                    coefs[i] = coefs[i] * 60;
            }

            return coefs;
        }


        /// <summary>
        /// Runs on each OnDeviceUpdate. While State.CrashExists is true, the crash parameter is
        /// created once, refreshed from State.Crash and marked wrong; once it is false, the
        /// parameter is removed and forgotten, so a later crash creates it again.
        /// </summary>
        private void UpdateDeviceStateParams()
        {
            if (State.CrashExists)
            {
                if (_crashParam == null)
                {
                    var pi = _instrument.GetParamInfoById(CrashStateParamId);
                    _crashParam = CreateParam(Resources.Plugin_Name, pi.Id.ParamId, pi.Name, pi.Category, pi.OrderNumber);
                }

                _crashParam.Measured = State.Crash;
                _crashParam.Wrong = true;

                return;
            }

            if (_crashParam != null)
            {
                RemoveParam(_crashParam);
                _crashParam = null;
            }
        }

        /// <summary>
        /// Does nothing until CreateParams has built the connection parameter; a disconnect sets it
        /// to 0 and marks it wrong.
        /// </summary>
        private void UpdateConnectionStateParam(bool isConnected)
        {
            var param = _stateParams.FirstOrDefault(p => p.Id.ParamId == ConnectionStateParamId);
            if (param != null)
            {
                if (isConnected)
                {
                    param.Measured = 1;
                    param.Wrong = false;
                }
                else
                {
                    param.Measured = 0;
                    param.Wrong = true;
                }
            }
        }

        private void ChannelDataReceived(byte[] data)
        {
            Wrapper.Recive(data);
        }

        /// <summary>
        /// Detaches the connection from the wrapper and removes the channel and state handlers;
        /// reading PEConnection here creates a connection if none existed yet.
        /// </summary>
        public override void Dispose()
        {
            Wrapper.OnData -= PEConnection.ParseInputData;
            Subscribe(Communication, false);
        }

        public override bool SetExtraneousMethod(string data)
        {
            return false;
        }

        public override string GetMethodByName(string name)
        {
            return string.Empty;
        }
    }
}
