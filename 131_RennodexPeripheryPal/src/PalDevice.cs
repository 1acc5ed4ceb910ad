/*
 * Adapts a PAL autosampler to the panel's peripheral framework. The constructor subscribes to
 * channel events. The first connected-state event builds the PalCommunication and PalFileHelper
 * instances that almost every other member relies on. PalCommunication reports back through the
 * callbacks handed to it: found modules, log messages, validation verdicts and job completions.
 * Module reports fill AvailableModules, which in turn enables the liquid, headspace and SPME
 * injection modes. Methods are edited per mode, loaded or saved through files or UI XML, and kept
 * in PalMethodsStorage by name. For scheduling, each vial becomes a PalJob built from the stored
 * method. Execute validates jobs through a blocking handshake with the sampler, then sends either
 * that one job or, when every queued job is headspace, the whole batch once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Collections.ObjectModel;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Aggregator.Scheduler.Communication;
using Rennodex.Panel.Aggregator.Scheduler.Scheduling;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Peripheral.Common;
using Rennodex.Panel.TaskManager.Helpers;
using Rennodex.Periphery.ASCommon.Helpers;
using Rennodex.Periphery.ASCommon;
using Rennodex.PeripheryPlugin.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Rennodex.Periphery.Pal.PalInjectionMethods;
using SPMEInjectionMode = Rennodex.Periphery.Pal.PalInjectionMethods.PalSPMEInjectionMode;

namespace Rennodex.Periphery.Pal
{
    /// <summary>
    /// Beyond the base peripheral contract, the device reports busy state, accepts a whole vial
    /// list up front through ProcessVials, and is initialized by sending a connect request.
    /// </summary>
    public class PalDevice : PeripheryDeviceBase<PalConfig>, IPeripheralBusyDevice, IParallelPeripheralDevice, IInitializablePeripheralDevice
    {
        private string _deviceState;
        private ObservableCollection<PalModule> _availableModules;
        private ObservableCollection<string> _availableInjectionModes;
        private string _selectedInjectionMode;
        private IPalMethod _selectedPalMethod;
        private PalMethodCommand _addNewMethod;
        private PalMethodCommand _copyMethod;
        private PalMethodCommand _saveMethodParamsToCurMethodFile;
        private PalMethodCommand _saveMethodParamsCommand;
        private PalMethodCommand _loadMethodParamsCommand;
        private PalMethodCommand _devicesSearchCommand;
        /// <summary>
        /// Assigned from outside through PalMethodsStorage. AddMethodToStorage and CreatePalJob
        /// read it without a null check, so it must be set before methods are saved, loaded or
        /// scheduled.
        /// </summary>
        private ASMethodStorage<PalMethod> _palMethodsStorage;

        /// <summary>
        /// Rebuilt by ProcessVials under a lock, read by CheckOverlappingMode and GroupJobRunning,
        /// and emptied by Stop.
        /// </summary>
        private List<IPalJob> _palJobs = new List<IPalJob>();
        private LiquidMode _liquidModeParams = new LiquidMode();
        private HeadspaceMode _headspaceModeParams = new HeadspaceMode();
        private SPMEMode _spmeModeParams = new SPMEMode();

        /// <summary>
        /// Disconnecting is only hooked when the channel is a DirectPeripheralChannel, whereas
        /// ConnectedStateChanged is hooked for any channel. The two delegates are kept for use in
        /// OnDisconnecting and OnConnectedStateChanged.
        /// </summary>
        public PalDevice(IPeripheralCommunication communication, string id, string name, IPeripheralStorage peripheralStorage, Func<bool> isOpenResourceSent, Action clearConnection) : base(communication, id, name, peripheralStorage)
        {
            Communication = communication;
            Id = id;
            Name = name;
            Config = new PalConfig();
            if (communication.Channel is DirectPeripheralChannel directChannel)
            {
                directChannel.Disconnecting += OnDisconnecting;
            }
            IsOpenResourceSent = isOpenResourceSent;
            ClearConnection = clearConnection;
            communication.Channel.ConnectedStateChanged += OnConnectedStateChanged;
            SerializerSettings = CreateSerializerSettings();
        }

        /// <summary>
        /// Stays null until OnConnectedStateChanged runs. Initialize, Execute, Stop,
        /// OnDisconnecting and the device search command all call into it.
        /// </summary>
        private PalCommunication SamplerCommunication;
        private PalAnalysesCheckHelper AnalysesCheckHelper = new PalAnalysesCheckHelper();
        private PalPspCommands pspCommands = new PalPspCommands();
        private PalFileHelper FileHelper;
        /// <summary>
        /// Keeps GroupJobRunning from sending a batch a second time. It is cleared by Start, Stop,
        /// a mode change, a method load, and the last IsOverlappingRunning countdown.
        /// </summary>
        private bool isRunning = false;
        private bool isValidationSuccessful;
        /// <summary>
        /// Set by ProcessVials; while true, Execute takes the batch path and IsOverlappingRunning
        /// counts jobs down.
        /// </summary>
        private bool isOverlappingMode = false;
        private int overlappingJobsCount = 0;
        private Queue<Action> QueryModulesQueue = new Queue<Action>();
        /// <summary>
        /// Set per stage in Execute and emptied by Stop. While it is non-empty,
        /// PrintEventLogMessage also copies each message into DeviceState.
        /// </summary>
        private string curVialAdress = "";
        /// <summary>
        /// Reset before each validation and set by either validation callback, so
        /// CheckMethodBeforeStart can block until the sampler answers.
        /// </summary>
        private AutoResetEvent validateMethodRE = new AutoResetEvent(false);
        private Func<bool> IsOpenResourceSent;
        private Action ClearConnection;


        public bool IsBusy { get; set; }

        public string DeviceState
        {
            get => _deviceState;
            set { _deviceState = value; OnPropertyChanged("DeviceState"); }
        }

        public IPEndPoint Address { get; set; }
        public string ClientId { get; set; }

        public ObservableCollection<PalModule> AvailableModules
        {
            // Until a collection is assigned, callers get an unstored empty collection rather than
            // null.
            get => _availableModules != null ? _availableModules : new ObservableCollection<PalModule>();
            // Every assignment re-runs the injection-mode check against the whole module list, so
            // enabling a mode depends on going through this setter.
            private set
            {
                _availableModules = value;
                OnPropertyChanged("AvailableModules");
                CheckInjectionModesAvailability(value);
            }
        }

        public ObservableCollection<string> AvailableInjectionModes
        {
            get => _availableInjectionModes != null ? _availableInjectionModes : new ObservableCollection<string>();
            set
            {
                _availableInjectionModes = value;
                OnPropertyChanged("AvailableInjectionModes");
            }
        }
        public string SelectedInjectionMode
        {
            get => _selectedInjectionMode;
            set
            {
                _selectedInjectionMode = value;
                OnPropertyChanged("SelectedInjectionMode");
                // Switching mode invalidates any earlier validation verdict and running state.
                RaiseOnInjectionModeChanged(value);
            }
        }

        public IPalMethod SelectedPalMethod { get => _selectedPalMethod;
            set
            {
                _selectedPalMethod = value;
            }
        }

        /// <summary>
        /// Each command expects the InjectionMode it acts on as its command parameter.
        /// </summary>
        public PalMethodCommand AddNewMethod => _addNewMethod ?? new PalMethodCommand(obj => (obj as InjectionMode).CreateNewMethod(AvailableModules));
        public PalMethodCommand CopyMethod => _copyMethod ?? new PalMethodCommand(obj => (obj as InjectionMode).CopyMethod(AvailableModules));
        /// <summary>
        /// After the file helper writes the current method file, the callback reinitializes the
        /// mode's method with the written path. It then replaces the storage entry of the same
        /// name.
        /// </summary>
        public PalMethodCommand SaveMethodParamsToCurMethodFile => _saveMethodParamsToCurMethodFile ??
                                                                   new PalMethodCommand(obj =>
        {
            var mode = obj as InjectionMode;
            FileHelper.SavePalMethodParamsToCurMethodFile(mode, (injMode, path) =>
            {
                mode.InitMethod(mode.SelectedMethod , path);
                AddMethodToStorage(mode.SelectedMethod.MethodName , mode.SelectedMethod);
            });
        });

        public PalMethodCommand SaveMethodParamsCommand =>
            _saveMethodParamsCommand ?? new PalMethodCommand(obj =>
            {
               var mode = obj as InjectionMode;
               // Unlike the command above, the file helper picks the target here; the callback
               // then applies the chosen path and stores the method the same way.
               FileHelper.SavePalMethodParams(mode, (injMode, path) =>
                {
                    mode.InitMethod(injMode.SelectedMethod , path);
                    AddMethodToStorage(mode.SelectedMethod.MethodName , mode.SelectedMethod);
                });
            });

        public PalMethodCommand LoadMethodParamsCommand => _loadMethodParamsCommand ?? new PalMethodCommand(obj =>
        {
            // Clearing the running flag lets the next overlapping Execute send a fresh batch with
            // the loaded method.
            isRunning = false;
            var mode = obj as InjectionMode;
            LoadMethod(mode);
        });

        /// <summary>
        /// Both lists are emptied before the query, and the sampler's replies are added back
        /// through AddPalModules.
        /// </summary>
        public PalMethodCommand DevicesSearchCommand =>
            _devicesSearchCommand ?? new PalMethodCommand(obj =>
            {
                AvailableInjectionModes.Clear();
                AvailableModules.Clear();
                SamplerCommunication.QueryModulesSend();
            });


        public List<IPalJob> PalJobs { get => _palJobs; set => _palJobs = value; }
        public ASMethodStorage<PalMethod> PalMethodsStorage { get => _palMethodsStorage; set => _palMethodsStorage = value; }
        public bool IsConnected { get; set; }
        public LiquidMode LiquidModeParams
        {
            get => _liquidModeParams;
            set
            {
                _liquidModeParams = value;
                OnPropertyChanged("LiquidModeParams");
            }
        }
        public HeadspaceMode HeadspaceModeParams
        {
            get => _headspaceModeParams;
            set
            {
                _headspaceModeParams = value;
                OnPropertyChanged("HeadspaceModeParams");
            }
        }
        public SPMEMode SPMEModeParams
        {
            get => _spmeModeParams;
            set
            {
                _spmeModeParams = value;
                OnPropertyChanged("SPMEModeParams");
            }
        }

        /// <summary>
        /// Builds a new collection on every access, but its items are the three mode objects held
        /// in the fields, so edits made through it change the device's own modes. The fixed order
        /// Liquid, Headspace, SPME decides the check order in CheckInjectionModesAvailability.
        /// </summary>
        public ObservableCollection<InjectionMode> AvailableModes => new ObservableCollection<InjectionMode>
        {
            LiquidModeParams,
            HeadspaceModeParams,
            SPMEModeParams
        };

        /// <summary>
        /// Releases the connection through the supplied callback first, then tells the sampler
        /// about the disconnect.
        /// </summary>
        public void OnDisconnecting(IPeripheralChannel channel)
        {
            ClearConnection();
            SamplerCommunication.DisconnectSend();
            EventsLogger.Info(this , "Disconnecting...");
        }
        /// <summary>
        /// The handler removes itself on its first call, so this setup runs once per device. It
        /// does not look at the reported state flag.
        /// </summary>
        private void OnConnectedStateChanged(IPeripheralChannel channel, bool arg)
        {
            Communication.Channel.ConnectedStateChanged -= OnConnectedStateChanged;

            var remoteName = channel.Name;
            // The sampler's endpoint is derived from the channel name. IsConnected then gates
            // GetStages and ProcessVials.
            Address = pspCommands.GetAddressInfo(remoteName);
            IsConnected = true;
            EventsLogger.Info(this , $"Device {Address?.ToString()} was connected");

            // The callbacks let the communication layer read the method under validation, add
            // found modules, resolve module references, log, deliver validation verdicts and ask
            // whether an overlapping batch is still running.
            SamplerCommunication = new PalCommunication(Communication,
                Address,
                GetSelectedPalMethod,
                AddPalModules,
                GetModuleReferenceByName,
                PrintEventLogMessage,
                ValidationSuccessfulRelease,
                ValidationErrorRelease,
                IsOverlappingRunning);

            FileHelper = new PalFileHelper();
            // Modules are only queried here when the open-resource message has already gone out.
            if (IsOpenResourceSent())
            {
                SamplerCommunication.QueryModulesSend();
            }
        }

        /// <summary>
        /// Needs SamplerCommunication, so it only works after the first connected-state event.
        /// </summary>
        public void Initialize()
        {
            SamplerCommunication.ConnectSend();
        }

        private void RaiseOnInjectionModeChanged(string mode)
        {
            isValidationSuccessful = false;
            isRunning = false;
        }

        private string GetModuleReferenceByName(string name)
        {
            // Matches names exactly and returns the first match's Reference. It returns an empty
            // string when no module has that name.
            var query = AvailableModules.Where(x => Equals(x.Name, name));
            if (query.Any())
            {
                return query.FirstOrDefault().Reference;
            }

            return "";
        }

        private void AddPalModules(IEnumerable<PalModule> modules)
        {
            // Runs on the panel thread. Assigning the merged collection through the private setter
            // raises change notification and re-checks which injection modes the modules now
            // support.
            PanelThreadHelper.Invoke(() =>
            {
                AvailableModules = AvailableModules.AddRange(modules);
                modules.ToList().ForEach(a => EventsLogger.Info(this , a.Name + " was founded"));
            });

        }
        private void ValidationErrorRelease()
        {
            // The flag is written before the event is set, so the waiting thread in
            // CheckMethodBeforeStart reads this verdict once WaitOne returns.
            isValidationSuccessful = false;
            validateMethodRE.Set();
        }
        private void ValidationSuccessfulRelease()
        {
            isValidationSuccessful = true;
            validateMethodRE.Set();
        }

        /// <summary>
        /// Outside overlapping mode it returns false at once. Otherwise each call decrements the
        /// count that GroupJobRunning set. For example, with 3 jobs the calls return true, true,
        /// then false, and the last one clears isRunning.
        /// </summary>
        private bool IsOverlappingRunning()
        {
            if (!isOverlappingMode)
            {
                return false;
            }

            overlappingJobsCount--;
            if (overlappingJobsCount == 0)
            {
                isRunning = false;
                return false;
            }
            return true;
        }

        private IPalMethod GetSelectedPalMethod()
        {
            return SelectedPalMethod;
        }
        /// <summary>
        /// The runtime type of the mode's current method decides which type the file helper reads.
        /// The storage receives the result of Clone() rather than the instance the mode now holds.
        /// A method of any other type makes this do nothing.
        /// </summary>
        private void LoadMethod(InjectionMode mode)
        {
            var query = mode.SelectedMethod;
            if (query is PalLiquidInjectionMode)
            {
                FileHelper.LoadPalMethodParams<PalLiquidInjectionMode>((methodParams, path) =>
                {
                    mode.InitMethod(methodParams, path);
                    mode.ProvideModules(AvailableModules);
                    AddMethodToStorage(methodParams.MethodName, methodParams.Clone());
                });
                
            }
            else if(query is PalHeadspaceInjectionMode)
            {
                FileHelper.LoadPalMethodParams<PalHeadspaceInjectionMode>((methodParams, path) =>
                {
                    mode.InitMethod(methodParams, path);
                    mode.ProvideModules(AvailableModules);
                    AddMethodToStorage(methodParams.MethodName, methodParams.Clone());
                });
            }
            else if (query is SPMEInjectionMode)
            {
                FileHelper.LoadPalMethodParams<SPMEInjectionMode>((methodParams, path) =>
                {
                    mode.InitMethod(methodParams, path);
                    mode.ProvideModules(AvailableModules);
                    AddMethodToStorage(methodParams.MethodName, methodParams.Clone());
                });
            }
        }

        /// <summary>
        /// Overwrites the method's own name with the given name before wrapping it. Names are
        /// compared with ==, so case matters.
        /// </summary>
        private void AddMethodToStorage(string name, IPalMethod palMethod)
        {
            palMethod.MethodName = name;
            var newMethod = new PalMethod { Name = name, Params = palMethod };
            var query = PalMethodsStorage.Methods.Where(x => x.Name == newMethod.Name).FirstOrDefault();
            if (query != null)
            {
                // Inserting before the old entry and then removing it keeps the position. For
                // example, replacing B in [A,B,C] gives [A,B',B,C] and then [A,B',C].
                PalMethodsStorage.Methods.Insert(PalMethodsStorage.Methods.IndexOf(query), newMethod);
                PalMethodsStorage.Methods.Remove(query);
            }
            else
            {
                PalMethodsStorage.Add(newMethod);
            }
        }

        /// <summary>
        /// Modes are only ever added here, never removed. Each available mode also becomes the
        /// selected one and receives the module list, so the last available mode in Liquid,
        /// Headspace, SPME order is assigned last.
        /// </summary>
        private void CheckInjectionModesAvailability(ObservableCollection<PalModule> modules)
        {
            foreach (var mode in AvailableModes)
            {
                EventsLogger.Info(this , $"Checking {mode.Name} injection mode");
                if (mode.CheckInjectionModeAvailability(modules) && !AvailableInjectionModes.Contains(mode.Name))
                {
                    PanelThreadHelper.Invoke(() =>
                    {
                        AvailableInjectionModes = AvailableInjectionModes.AddRange(mode.Name);
                        SelectedInjectionMode = mode.Name;
                        mode.ProvideModules(modules);
                    });       
                }
            }
        }

        /// <summary>
        /// Mode checks run first and sampler validation always runs after them, even if they
        /// already failed. An empty result means the job may start.
        /// </summary>
        private List<string> CheckBeforeStart(PalJob job)
        {
            var groupCheckingRes = new List<string>().Concat(CheckInjectionMode(job)).ToList();
            var methodRes = CheckMethodBeforeStart(job);
            var res = groupCheckingRes.Concat(methodRes).ToList();

            return res;
        }

        private List<string> CheckInjectionMode(PalJob job)
        {
            var res = new List<string>();
            // The checker is chosen by the runtime type of the job's method; a method of any other
            // type yields no errors here.
            if(job.Method is PalLiquidInjectionMode)
            {
                res = res.Concat(LiquidModeParams.CheckInjectionModeBeforeStart(job, AvailableModules)).ToList();
            }
            else if(job.Method is PalHeadspaceInjectionMode)
            {
                res = res.Concat(HeadspaceModeParams.CheckInjectionModeBeforeStart(job, AvailableModules)).ToList();
            }            
            else if(job.Method is SPMEInjectionMode)
            {
                res = res.Concat(SPMEModeParams.CheckInjectionModeBeforeStart(job, AvailableModules)).ToList();
            }
            return res;
        }

        private List<string> CheckMethodBeforeStart(PalJob job)
        {
            // PalCommunication reads the method under check through GetSelectedPalMethod, so it
            // must be set before the check chain starts. Reset discards any signal left over from
            // an earlier run.
            SelectedPalMethod = job.Method;
            isValidationSuccessful = false;
            validateMethodRE.Reset();
            SamplerCommunication.StartPalCheckCommandsChain();
            // Blocks the calling thread for up to 40 seconds until one of the validation callbacks
            // signals. The verdict needs both a signal within that time and the isValidationSuccessful
            // flag those callbacks set.
            var signalled = validateMethodRE.WaitOne(TimeSpan.FromSeconds(40), true);
            if (!signalled || !isValidationSuccessful)
            {
                // A timeout and a failed verdict produce the same message, which is logged and
                // returned as the single error.
                string error = $"Vial {job.VialAdress.FullAdress} : something went wrong on sampler method checking";
                PrintEventLogMessage(error);
                return new List<string> { error };
            }
            return new List<string> { };
        }

        /// <summary>
        /// Returns false for an empty list or for any PalJob whose method is not headspace. Items
        /// that are not PalJob are ignored. For example, two headspace jobs give true, while one
        /// headspace job plus one liquid job give false.
        /// </summary>
        private bool CheckOverlappingMode()
        {
            if (!PalJobs.Any())
            {
                return false;
            }
            foreach (var item in PalJobs)
            {
                var job = item as PalJob;
                if (job != null)
                {
                    if (!(job.Method is PalHeadspaceInjectionMode))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private void GroupJobRunning()
        {
            // Only the first Execute after a reset does the work. Later stages in the same
            // overlapping run skip straight to the success result.
            if (!isRunning)
            {
                var errors = new List<string>();
                foreach (var item in PalJobs)
                {
                    var job = item as PalJob;
                    if (job != null)
                    {
                        var checkResults = CheckBeforeStart(job);
                        if (checkResults.Any())
                        {
                            checkResults.ForEach(error => PrintEventLogMessage(error));
                            errors = errors.Concat(checkResults).ToList();
                        }
                    }
                }

                // Every job is checked and every error is logged before anything is sent, and any
                // error stops the whole batch with an exception, so no partial batch is sent.
                if (errors.Any())
                {
                    throw new Exception();
                }

                isRunning = true;
                // Seeds the countdown that IsOverlappingRunning decrements.
                overlappingJobsCount = PalJobs.Count();
                SamplerCommunication.RunBatch(PalJobs);
            }
        }

        private void SingleJobRunning(IPalJob job)
        {
            SamplerCommunication.RunBatch(job);
        }

        /// <summary>
        /// Looks up the stored method by exact name and takes its Params as the job's method, while
        /// the job's MethodName comes from the settings. It returns null when no stored method
        /// matches, and also on any exception, so callers cannot tell the two apart.
        /// </summary>
        private IPalJob CreatePalJob(IPeripheralSettings settings)
        {

            try
            {
                var formPalSettings = settings as PalSettings;
                var getMethodFromStorage = PalMethodsStorage.Methods.Where(x => String.Equals(x.Name, formPalSettings.Method.Name));
                if (getMethodFromStorage.Count() == 0)
                {
                    return null;
                }

                IPalMethod paramsToWrite = getMethodFromStorage.FirstOrDefault().Params;
                var adress = new PalVialAdress(settings.VialNumber);

                List<PalMethodParameter> newParameters = new List<PalMethodParameter>();
                // Two scheduler parameters locate the vial: the rack's module reference, resolved
                // from the vial number against AvailableModules, and the vial number as the sample
                // index.
                newParameters.Add(new PalMethodParameter() { Type = "Uri", xKey = "sampleRack", Value = adress.GetRack(AvailableModules).Reference });
                newParameters.Add(new PalMethodParameter() { Type = "Int", xKey = "sampleIndex", Value = adress.VialNumber.ToString() });

                PalJob newJob = new PalJob()
                {
                    MethodName = formPalSettings.Method.Params.MethodName,
                    Parameters = newParameters,
                    xNS = "Scheduler",
                    VialAdress = adress,
                    Method = paramsToWrite,
                };              
                return newJob;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Every message goes to the scheduler log under this device's Id. DeviceState follows only
        /// while a vial is in progress.
        /// </summary>
        private void PrintEventLogMessage(string message)
        {
            Communication.Master.Scheduler.LogMessage(message, false, Id);

            if (!string.IsNullOrEmpty(curVialAdress))
            {
                DeviceState = message;
            }
        }

        public override PeripheralStageExecutionResult Execute(IPanelStage stage)
        {
            var palStage = stage as PalPanelStage;
            // Recording the vial here makes subsequent log messages show up in DeviceState.
            curVialAdress = palStage.VialNumber.ToString();
            // In overlapping mode the stage's own job is not used; the batch built by ProcessVials
            // runs instead.
            if (isOverlappingMode)
            {
                GroupJobRunning();
            }
            else
            {
                var palJob = palStage.Job as PalJob;
                if (palJob != null)
                {
                    var checkResults = CheckBeforeStart(palJob);
                    if (!checkResults.Any())
                    {
                        SingleJobRunning(palJob);
                    }
                    else
                    {
                        checkResults.ForEach(error => PrintEventLogMessage(error));
                        // Fail is only returned on the single-job path. On the overlapping path,
                        // check errors surface as the exception from GroupJobRunning.
                        return new PeripheralStageExecutionResult()
                        {
                            Result = PeripheralExecutionResult.Fail
                        };
                    }
                }
                else
                {
                    throw new Exception($"Stage '{stage.Name}' cannot be started");
                }
            }

            var result = new PeripheralStageExecutionResult()
            {
                Result = PeripheralExecutionResult.Success,
                Message = stage.Status
            };
            return result;
        }


        public override IEnumerable<IPanelStage> GetStages(IPeripheralSettings settings)
        {
            var formPalSettings = settings as PalSettings;
            // When the sampler is not connected, no stages are produced for the vial.
            if (IsConnected)
            {
                try
                {
                    // Copies the method's sample volume into the vial settings before the job is
                    // built. A missing method throws here and is reported as an unselected
                    // injection method.
                    formPalSettings.Volume = formPalSettings.Method.Params.SampleVolume;

                    var newPalJob = CreatePalJob(settings);
                    // A vial whose method is not in storage yields no stage, not an error.
                    if (newPalJob == null)
                    {
                        return new List<PalPanelStage> { };
                    }

                    var panelStage = new PalPanelStage
                    {
                        Name = "Running method '" + formPalSettings.Method.Params.MethodName + "'",
                        VialNumber = settings.VialNumber,
                        Status = "Running method '" + formPalSettings.Method.Params.MethodName + "' was started",
                        Job = newPalJob,
                        StartChannel = settings.StartChannel,
                        NeedCheckReady = false
                    };
                    List<PalPanelStage> result = new List<PalPanelStage>
                    {
                        panelStage
                    };
                    return result;
                }
                catch (Exception)
                {
                    throw new Exception("Injection method is not selected for vial " + settings.VialNumber);
                }
            }
            else
            {
                return new List<Panel24Stage>();
            }
        }

        public override void Pause()
        {

        }
        public override void Resume()
        {

        }

        /// <summary>
        /// TypeNameHandling.Objects writes a type name for each object, so the InjectionMode
        /// entries in AvailableModes can be rebuilt as their concrete classes. The binder is given
        /// the six mode and method types involved.
        /// </summary>
        private JsonSerializerSettings CreateSerializerSettings()
        {
            return new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Objects,
                SerializationBinder = new KnownTypesBinder
                {
                    KnownTypes = new List<Type>
                    {
                        typeof(LiquidMode),
                        typeof(HeadspaceMode),
                        typeof(SPMEMode),
                        typeof(PalHeadspaceInjectionMode),
                        typeof(PalLiquidInjectionMode),
                        typeof(SPMEInjectionMode)
                    }
                }
            };
        }

        /// <summary>
        /// Serializes the modules, the enabled mode names and the three mode objects with the
        /// type-aware settings above.
        /// </summary>
        public override string GetSettings()
        {
            var settings = new PalUISettings
            {
                AvailableModules = AvailableModules,
                AvailableInjectionModes = AvailableInjectionModes,
                AvailableModes = AvailableModes
            };
            return UiSerializer.ToJSONString(settings, SerializerSettings);
        }

        /// <summary>
        /// Returns silently for null input or a missing mode list. Otherwise each mode property
        /// takes the first entry of its type, and becomes null when the JSON has no entry of that
        /// type.
        /// </summary>
        public override void SetSettings(string settings)
        {
            var uiSettings = UiSerializer.FromJSONString<PalUISettings>(settings, SerializerSettings);
            if (uiSettings == null) return;
            if (uiSettings.AvailableModes == null) return;
            var liquidMode = uiSettings.AvailableModes.FirstOrDefault(m => m is LiquidMode);
            LiquidModeParams = (LiquidMode)liquidMode;
            var headspaceMode = uiSettings.AvailableModes.FirstOrDefault(m => m is HeadspaceMode);
            HeadspaceModeParams = (HeadspaceMode)headspaceMode;
            var spmeMode = uiSettings.AvailableModes.FirstOrDefault(m => m is SPMEMode);
            SPMEModeParams = (SPMEMode)spmeMode;
        }

        /// <summary>
        /// NewMode, SaveMode and CopyMode carry only a mode name as Data, whereas LoadMode carries
        /// a ModeName plus the method as XML text. An unknown mode name ends the call without a
        /// reply.
        /// </summary>
        public override void DataFromUI(string data)
        {
            var methodData = UiSerializer.FromJSONString<PalUIData>(data);
            switch (methodData.Id)
            {
                case PalUICommand.NewMode:
                    var modeToCreate = GetCurrentMode((string)methodData.Data);
                    if (modeToCreate == null) return;
                    modeToCreate.CreateNewMethod(AvailableModules);
                    break;
                case PalUICommand.LoadMode:
                    var modeToLoad = GetCurrentMode((string)methodData.Data.ModeName);
                    string methodToLoad = (string)methodData.Data.Method;
                    if (modeToLoad == null || methodToLoad == null) return;
                    // The mode's current method type decides which type the XML text is
                    // deserialized as.
                    if (modeToLoad.SelectedMethod is PalLiquidInjectionMode)
                    {
                        LoadModeFromUi<PalLiquidInjectionMode>(modeToLoad, methodToLoad);
                    }
                    else if (modeToLoad.SelectedMethod is SPMEInjectionMode)
                    {
                        LoadModeFromUi<SPMEInjectionMode>(modeToLoad, methodToLoad);
                    }
                    else if (modeToLoad.SelectedMethod is PalHeadspaceInjectionMode)
                    {
                        LoadModeFromUi<PalHeadspaceInjectionMode>(modeToLoad, methodToLoad);
                    }
                    break;
                case PalUICommand.SaveMode:
                    var modeToSave = GetCurrentMode((string)methodData.Data);
                    if (modeToSave == null) return;
                    // As with loading, the current method's type selects the XML serializer type.
                    if (modeToSave.SelectedMethod is PalLiquidInjectionMode)
                    {
                        SaveModeToUi<PalLiquidInjectionMode>(modeToSave);
                    }
                    else if (modeToSave.SelectedMethod is SPMEInjectionMode)
                    {
                        SaveModeToUi<SPMEInjectionMode>(modeToSave);
                    }
                    else if (modeToSave.SelectedMethod is PalHeadspaceInjectionMode)
                    {
                        SaveModeToUi<PalHeadspaceInjectionMode>(modeToSave);
                    }
                    break;
                case PalUICommand.CopyMode:
                    var modeToCopy = GetCurrentMode((string)methodData.Data);
                    if (modeToCopy == null) return;
                    modeToCopy.CopyMethod(AvailableModules);
                    break;
                default:
                    break;
            }
        }

        public override bool SetExtraneousMethod(string data)
        {
            return false;
        }

        public override string GetMethodByName(string name)
        {
            return String.Empty;
        }

        /// <summary>
        /// The deserialized method is appended to the mode's list, selected, given the modules and
        /// stored as a clone. The UI gets a LoadMode reply with no Data on success, or with the
        /// exception message on failure.
        /// </summary>
        private void LoadModeFromUi<T>(InjectionMode mode, string method) where T : IPalMethod
        {
            try
            {
                var deserializedMode = DeserializeModeFromUi<T>(method);
                mode.Methods = mode.Methods.Concat(new IPalMethod[] { deserializedMode });
                mode.SelectedMethod = deserializedMode;
                mode.ProvideModules(AvailableModules);
                AddMethodToStorage(deserializedMode.MethodName, deserializedMode.Clone());
                DataToUI(UiSerializer.ToJSONString(new PalUIData() { Id = PalUICommand.LoadMode }));
            }
            catch (Exception e)
            {
                DataToUI(UiSerializer.ToJSONString(new PalUIData() { Id = PalUICommand.LoadMode, Data = e.Message }));
            }

        }

        /// <summary>
        /// Stores the current method under its name, then sends its XML to the UI with the method
        /// name as Path. Any exception is swallowed, so the UI gets no SaveMode reply in that case.
        /// </summary>
        private void SaveModeToUi<T>(InjectionMode mode) where T : IPalMethod
        {
            try
            {
                if (mode == null) return;
                AddMethodToStorage(mode.SelectedMethod.MethodName, mode.SelectedMethod);
                string serializedMethod = SerializeModeToUi((T)mode.SelectedMethod);
                DataToUI(UiSerializer.ToJSONString(new PalUIData() { Id = PalUICommand.SaveMode, Data = new { Method = serializedMethod, Path = mode.SelectedMethod.MethodName } }));
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Reads the XML text as UTF-8 bytes through an XmlSerializer built for T.
        /// </summary>
        private T DeserializeModeFromUi<T>(string method)
        {
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
            using (var memStream = new MemoryStream(Encoding.UTF8.GetBytes(method)))
            {
                return (T)serializer.Deserialize(memStream);
            }
        }

        /// <summary>
        /// Writes the method to memory with an XmlSerializer for T and decodes the bytes back as a
        /// UTF-8 string.
        /// </summary>
        private string SerializeModeToUi<T>(T method)
        {
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
            using (MemoryStream memStream = new MemoryStream())
            {
                serializer.Serialize(memStream, method);
                return Encoding.UTF8.GetString(memStream.ToArray());
            }
        }

        /// <summary>
        /// Matches the mode's Name exactly and returns null when no mode has that name.
        /// </summary>
        private InjectionMode GetCurrentMode(string name)
        {
            return AvailableModes.FirstOrDefault(m => m.Name == name);
        }

        /// <summary>
        /// Clearing the flag lets the first overlapping Execute of the new run send its batch.
        /// </summary>
        public override void Start()
        {
            isRunning = false;
        }
        /// <summary>
        /// Aborts the sampler run, then empties the job list and the current vial, which also stops
        /// DeviceState from following log messages.
        /// </summary>
        public override void Stop()
        {
            isRunning = false;
            SamplerCommunication.AbortRunSend();
            PalJobs.Clear();
            curVialAdress = "";
        }
        /// <summary>
        /// Acts only for event index 0. When the device is disconnected, the previous job list is
        /// kept as is.
        /// </summary>
        public void ProcessVials(IEnumerable<IPeripheralSettings> vials, int eventIndex)
        {
            if (eventIndex != 0)
                return;

            if (IsConnected)
            {
                // The lock keeps the job list and the overlapping flag consistent with each other
                // while they are rebuilt.
                lock (this)
                {
                    PalJobs.Clear();
                    foreach (var item in vials)
                    {
                        var itemPalSettings = item as PalSettings;
                        var job = CreatePalJob(itemPalSettings) as PalJob;
                        // Vials whose method is missing from storage are left out of the batch.
                        if (job != null)
                        {
                            PalJobs.Add(job);
                        }
                    }
                    // Decided after the list is complete, so one non-headspace job switches the
                    // whole run to per-stage execution.
                    isOverlappingMode = CheckOverlappingMode();
                }
            }
        }
    }
}
