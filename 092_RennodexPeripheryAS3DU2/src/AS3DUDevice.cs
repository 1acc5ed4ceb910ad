/*
 * Drives a vial-and-syringe periphery device as a panel plugin. Method and sample-preparation
 * stages are compiled into ProgramElement sequences by one shared SequenceCompiler. A
 * SequencePlayer Player plays each sequence through the lazily created AS3DUConnection. GetStages
 * turns a method into a single AS3DU2Stage whose program sits in SendQueue[0]. Execute later waits
 * for the device to be free, plays that program and maps connection errors and the start flags,
 * which connection and player events set during playback, into a PeripheralStageExecutionResult. A
 * composed main/sub state text with a double-injection countdown is published for the panel, and
 * JSON settings update only methods and preparations that already exist, matched by Id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Rennodex.Analytic31.CommonClasses;
using Rennodex.Panel.Common;
using Rennodex.Panel.Peripheral.Common;
using Rennodex.Periphery.AS3D;
using Rennodex.Periphery.AS3DU;
using Rennodex.Periphery.AS3DU.Properties;
using Rennodex.Periphery.AS2M;
using Rennodex.Periphery.AS2M18;
using Rennodex.Periphery.AS2M24;
using Rennodex.Periphery.ASCommon;
using Rennodex.Periphery.ASCommon.Helpers;
using Rennodex.Periphery.ASHS;
using Rennodex.Periphery.ASService;
using Rennodex.Periphery.Connection;
using Rennodex.Periphery.SequencePlayer;
using Rennodex.PeripheryPlugin.Common;
using Newtonsoft.Json;
using Resources = Rennodex.Periphery.AS3DU.Properties.Resources;
using Ресурсы = Rennodex.Periphery.AS2M.Properties.Resources;

namespace Rennodex.Periphery.AS3DU2
{
    /// <summary>
    /// Класс для работы с устройством Даж-3Д/У
    /// </summary>
    public class AS3DUDevice : SettingsExportPeripheryDeviceBase<AS3DUMethod, AS3DUSamplePreparation, AS3DU.AS3DUConfig>, IPeripheralBusyDevice, IPeripheralBusyDeviceWithStateParams
    {
        /// <summary>
        /// One compiler instance shared by CompileMethod and CompileSamplePreparation; each of them
        /// calls Init with fresh converters before compiling, because the instance carries the last
        /// configuration.
        /// </summary>
        private readonly SequenceCompiler seqCompiler;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="communication">Соединение с прибором</param>
        /// <param name="deviceId">Id устройства</param>
        /// <param name="name">Краткое имя устройства</param>
        /// <param name="storage">Хранилище состояний устройства</param>
        public AS3DUDevice(IPeripheralCommunication communication, string deviceId, string name,
            IPeripheralStorage storage = null)
            : base(communication, deviceId, name, storage)
        {
            // Both parts start as empty strings, which UpdateDeviceState treats as "no main
            // state".
            _mainDeviceState = string.Empty;
            _subDeviceState = string.Empty;
            // Config must exist before the SequenceCompiler below, which is built from it.
            Config = new AS3DUConfig(AS24Config.DefaultSyringes());
            seqCompiler = new SequenceCompiler(Config);

            // кидаем, чтоб сразу инициализировать нужные поля
            var x = AS3DUConnection;

            // Only a creation marker in the log.
            StaticLog.LogInfo("\t=>\tCREATE AS3DU2Device");

            // Для десериализации используем сериализатор с расширенной реализацией KnownTypesBinder
            SerializerSettings = CreateSerializerSettings();

            // The service model receives this device and a fixed device type for service
            // operations.
            ServiceModel = new ASServiceModel(this, DagType.D008DU);
        }

        /// <summary>
        /// Created once in the constructor and never replaced.
        /// </summary>
        public ASServiceModel ServiceModel { get; }

        /// <summary>
        /// Turns CompilerStages values into localized text from the AS2M resources for the stage
        /// line of the device state.
        /// </summary>
        private readonly SimpleEnumConverter _stageConverter = new SimpleEnumConverter(Ресурсы.ResourceManager);

        /// <summary>
        /// Доступ к устройству занят
        /// </summary>
        public bool IsBusy
        {
            // Mirrors the player's IsPlaying through PlayerPropertyChanged; Execute polls it
            // before starting a new run.
            get => _isBusy;
            set
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        /// <summary>
        /// Состояние устройства (формируемое всеми плагинами для прибора в целом)
        /// </summary>
        public string DeviceState
        {
            // Also written directly by StopPlanner, which bypasses the main/sub composition.
            get => _deviceState;
            set
            {
                _deviceState = value;
                OnPropertyChanged(nameof(DeviceState));
            }
        }

        /// <summary>
        /// Name raised in PropertyChanged so listeners can match the property without a literal.
        /// </summary>
        public const string DeviceStateWithParamsPropertyName = nameof(DeviceStateWithParams);
        private string _deviceStateWithParams;

        /// <summary>
        /// Format string whose placeholders are filled from DeviceStateParams, so a listener can
        /// localize or format the parts itself, unlike DeviceState, which is already formatted.
        /// </summary>
        public string DeviceStateWithParams
        {
            get => _deviceStateWithParams;
            set
            {
                _deviceStateWithParams = value;
                OnPropertyChanged(DeviceStateWithParamsPropertyName);
            }
        }

        /// <summary>
        /// Same purpose as DeviceStateWithParamsPropertyName, for the parameter array.
        /// </summary>
        public const string DeviceStateParamsPropertyName = nameof(DeviceStateParams);
        private string[] _deviceStateParams;
        /// <summary>
        /// Параметры состояния устройства (формируемое всеми плагинами для прибора в целом)
        /// </summary>
        /// <example>
        /// DeviceState = "Введено {0} из {1} растворителя"
        /// DeviceStateParams = { "0.25", "5.5" }
        /// </example>
        public string[] DeviceStateParams
        {
            get => _deviceStateParams;
            set
            {
                _deviceStateParams = value;
                OnPropertyChanged(DeviceStateParamsPropertyName);
            }
        }

        /// <summary>
        /// Parameters for the main and sub state texts, set together with their text by
        /// SetMainDeviceState and SetSubDeviceState.
        /// </summary>
        private string[] _mainDeviceStateParams;
        private string[] _subDeviceStateParams;

        /// <summary>
        /// Builds the three published state properties from the main and sub parts. DeviceState
        /// gets both parts fully formatted. DeviceStateWithParams gets one combined format string,
        /// and DeviceStateParams gets one combined array whose indices match it.
        /// </summary>
        private void UpdateDeviceState()
        {
            // With no main part the sub text is published only through DeviceStateWithParams and
            // DeviceStateParams, while DeviceState becomes empty. This is the case after
            // ClearDeviceState, or when a countdown runs without a stage line.
            if (_mainDeviceState == string.Empty)
            {
                DeviceState = _mainDeviceState;
                DeviceStateWithParams = _subDeviceState;
                DeviceStateParams = _subDeviceStateParams;
                return;
            }

            // Each part is run through string.Format only when it has parameters, so texts without
            // parameters are appended literally.
            var str = _mainDeviceStateParams?.Length > 0
                ? string.Format(_mainDeviceState, _mainDeviceStateParams)
                : _mainDeviceState;
            if (_subDeviceStateParams?.Length > 0)
                str += string.Format(_subDeviceState, _subDeviceStateParams);
            else if (_subDeviceState != null)
                str += _subDeviceState;

            var paramWithState = string.Empty;
            var paramList = new List<string>();
            // The sub part's placeholders are renumbered to follow the main part's, so both can
            // share one parameter array.
            if (!string.IsNullOrEmpty(_subDeviceState))
            {
                string subDeviceState;

                if(_mainDeviceStateParams?.Length > 0)
                {
                    var j = 0;
                    // Each single-digit placeholder is replaced in order of appearance, offset by
                    // the main parameter count. With three main params, " [{0}: 89 {1}]" becomes "
                    // [{3}: 89 {4}]" and the list becomes main params followed by sub params.
                    subDeviceState = Regex.Replace(_subDeviceState, @"\{\d\}", m => $"{{{_mainDeviceStateParams.Length + j++}}}");

                    // Main parameters must come first in the list so that indices 0..n-1 keep
                    // pointing at them.
                    paramList.AddRange(_mainDeviceStateParams);
                }

                else
                    subDeviceState = _subDeviceState;

                paramWithState = _mainDeviceState + subDeviceState;
                if (_subDeviceStateParams?.Length > 0)
                    paramList.AddRange(_subDeviceStateParams);
            }

            else
            {
                // Without a sub part the main text and its parameters are published unchanged.
                paramWithState = _mainDeviceState;
                if (_mainDeviceStateParams?.Length > 0)
                    paramList.AddRange(_mainDeviceStateParams);
            }

            DeviceState = str;
            DeviceStateWithParams = paramWithState;
            DeviceStateParams = paramList.ToArray();
        }

        /// <summary>
        /// Main part: the method and stage line set from player stage updates, or a fixed message
        /// during sample preparation and result waiting.
        /// </summary>
        private string _mainDeviceState;
        /// <summary>
        /// Sub part: the double-injection countdown appended after the main text.
        /// </summary>
        private string _subDeviceState;

        /// <summary>
        /// Replaces only the main part and republishes, keeping any sub part, so the countdown
        /// survives stage changes.
        /// </summary>
        protected void SetMainDeviceState(string text, params string[] parameters)
        {
            _mainDeviceState = text;
            _mainDeviceStateParams = parameters;
            UpdateDeviceState();
        }

        /// <summary>
        /// Replaces only the sub part and republishes; the timer callback calls this once per
        /// second.
        /// </summary>
        protected void SetSubDeviceState(string text, params string[] parameters)
        {
            _subDeviceState = text;
            _subDeviceStateParams = parameters;
            UpdateDeviceState();
        }

        /// <summary>
        /// Resets both parts and their parameters, then republishes, which leaves DeviceState and
        /// DeviceStateWithParams empty.
        /// </summary>
        protected void ClearDeviceState()
        {
            _mainDeviceState = _subDeviceState = string.Empty;
            _mainDeviceStateParams = _subDeviceStateParams = new string[0];
            UpdateDeviceState();
        }

        /// <summary>
        /// The version itself is published through CreateParams.
        /// </summary>
        public Param VersionParam { get; private set; }

        /// <summary>
        /// Класс, упаковывающий соединение для работы с устройством Даж-3Д/У
        /// </summary>
        public AS3DUConnection AS3DUConnection => _as3duconnection ?? (_as3duconnection = CreateConnection());

        /// <summary>
        /// Lazily created on the first received channel data; all incoming bytes go through it.
        /// </summary>
        private PanelConnectionWrapper Wrapper => _wrapper ?? (_wrapper = CreateWrapper());

        /// <summary>
        /// Builds the connection and wires every event this class depends on. It runs once, from
        /// the lazy AS3DUConnection getter, which the constructor triggers.
        /// </summary>
        private AS3DUConnection CreateConnection()
        {
            var connection = InitConnection();
            // The device asks for a start here; OnStartAnalyse checks readiness and starts the
            // analysis on StartChannel.
            connection.OnStartAnalyse += OnStartAnalyse;
            connection.PropertyChanged += AS3DUConnectionPropertyChanged;
            connection.RawData += bytes => LogInfo2File("in<={0}", bytes.ToHexShort());
            connection.DataSend += bytes => LogInfo2File("out=>{0}", bytes.ToHexShort());
            // State frames arrive repeatedly; the log call collapses consecutive identical frames
            // by comparing the hex text with _lastStateCadr, which is updated after the
            // comparison.
            connection.OnStateCadr += (cadr, bytes) =>
            {
                var cadrHexStr = bytes.ToHexShort();
                Log2FileCollapsedByCondition("state AS3DU2",
                    () => cadrHexStr == _lastStateCadr,
                    "Info*",
                    "in<={0} Data:{1}", cadr.ToLogString(), cadrHexStr);
                _lastStateCadr = cadrHexStr;
            };
            // Hardware configuration overrides the vial counts and the PP3/PP4 factors used by the
            // step and speed converters in the compile methods.
            connection.OnHardConfigChanged += config =>
            {
                // A null configuration is ignored, keeping the previous values.
                if (config == null) return;
                Config.MaxVialNumber = config.CountVials;
                Config.CountWashVials = config.CountSolventVials;
                Config.PP3 = config.PP3;
                Config.PP4 = config.PP4;
                var x = config.SyringeVolume;
                // Publishes the firmware version as a device-state parameter.
                CreateParams(config);
            };
            connection.OnLog += (s) => LogInfo2File(s);
            // The connection asks through this callback whether StartChannel is ready.
            connection.OnCheckReady += ConnectionCheckReady;
            connection.OnResetInjection += ConnectionResetInjection;

            return connection;
        }

        /// <summary>
        /// Marks the current injection as cancelled so Execute reports Message_Injection_cancelled
        /// when the hardware start did not happen, then stops playback and resets the connection.
        /// </summary>
        private void ConnectionResetInjection()
        {
            _injectionCancelled = true;
            if (!IsReady(StartChannel))
                Log(Properties.Resources.Channel_0_not_ready, true, StartChannel);
            Player.Stop(false);
            AS3DUConnection.Reset();
        }

        private bool ConnectionCheckReady()
        {
            return IsReady(StartChannel);
        }

        /// <summary>
        /// Lazily created; AS3DUConnectionPropertyChanged sets _player to null on a blocking error,
        /// so the next access builds a fresh player with its handlers.
        /// </summary>
        private Rennodex.Periphery.SequencePlayer.Player Player =>
            _player ?? (_player = CreatePlayer());

        private Rennodex.Periphery.SequencePlayer.Player CreatePlayer()
        {
            // The player receives the compiler's carriage-up command.
            var player = new Rennodex.Periphery.SequencePlayer.Player
            {
                Command_MoveCarretUp = seqCompiler.Command_MoveCarretUp
            };
            player.PropertyChanged += PlayerPropertyChanged;
            player.OnStageUpdated += PlayerOnStageUpdated;
            return player;
        }

        /// <summary>
        /// Publishes "method: name. stage: stage" as the main state for each stage the player
        /// reports.
        /// </summary>
        private void PlayerOnStageUpdated(int stage)
        {
            // Stage numbers that are not defined CompilerStages values are ignored, leaving the
            // previous state text.
            if (!Utils.IsTrueEnum<CompilerStages>(stage))
            {
                return;
            }
            // No stage with settings runs during sample preparation, so the method name may be
            // empty.
            var method = CurrentStage?.Settings?.Method;
            // The method name is inlined into the format string, while the labels and the stage
            // name go in as parameters {0}, {1} and {2}.
            SetMainDeviceState(
                $"{{0}}: \"{method?.Name}\". {{1}}: {{2}}",
                ASCommon.Properties.Resources.UpdateDeviceState_Метод,
                ASCommon.Properties.Resources.UpdateDeviceState_Этап,
                _stageConverter.ConvertToString((CompilerStages)stage));
        }

        /// <summary>
        /// Keeps IsBusy equal to the player's IsPlaying.
        /// </summary>
        private void PlayerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsPlaying":
                    IsBusy = ((Rennodex.Periphery.SequencePlayer.Player) sender).IsPlaying;
                    break;
            }

            // Once playback is no longer busy, a running double-injection countdown is stopped and
            // the state is cleared.
            if (!IsBusy && _timer != null)
            {
                StopDoubleInjectionTimer();
            }
        }

        /// <summary>
        /// Стадия, выполняемая на данный момент
        /// </summary>
        protected AS3DU2Stage CurrentStage { get; set; }

        /// <summary>
        /// Канал устройства, по которому предусмотрен старт
        /// </summary>
        private int StartChannel { get; set; }

        /// <summary>
        /// True when the analysis start requested in OnStartAnalyse was accepted by the master.
        /// </summary>
        private bool _isStartStarted;
        /// <summary>
        /// True once OnStartAnalyse got past the readiness check and asked for a start, so Execute
        /// can tell "start failed" from "start never requested".
        /// </summary>
        private bool _isStartCalled;

        /// <summary>
        /// Handles the device's start request. If the channel is not ready, the run is aborted by
        /// stopping the player and resetting the connection. Otherwise the start is requested from
        /// the master and the outcome is stored for Execute.
        /// </summary>
        private void OnStartAnalyse()
        {
            if (!IsReady(StartChannel))
            {
                Log(Properties.Resources.Channel_0_not_ready, true, StartChannel);
                LogError2File(Properties.Resources.Channel_0_not_ready, StartChannel);
                Player.Stop(false);
                AS3DUConnection.Reset();
                return;
            }
            _isStartCalled = true;
            LogInfo2File("OnStartAnalyse: старт анализа на канале {0} ('{1}')", StartChannel, Id);
            _isStartStarted = Communication.Master.StartAnalysis(StartChannel, this);
            // The success log follows _isAnalysisStarted, which OnStartAnalysis sets when the
            // analysis actually begins.
            if (_isAnalysisStarted)
                LogInfo2File("OnStartAnalyse: старт на канале {0} выполнен", StartChannel);
            else
                LogError2File("OnStartAnalyse: старт на канале {0} не выполнен", StartChannel);
        }

        /// <summary>
        /// Set by OnStartAnalysis; Execute uses it to judge whether a hardware start took place.
        /// </summary>
        private bool _isAnalysisStarted;

        /// <summary>
        /// Starts a one-second countdown to the second injection of a double-injection stage.
        /// OnStartAnalysis calls it when the analysis begins.
        /// </summary>
        void StartDoubleInjectionTimer()
        {
            // A running countdown is not restarted, and without a current stage there is no method
            // to read the delay from.
            if (_timer != null) return;
            if (CurrentStage == null) return;
        
            // Only the first double-injection stage of the method is considered.
            var twoInjection = CurrentStage.Settings.Method.Stages.Where(stage => stage is AS3DU2InjectionDouble).FirstOrDefault() as AS3DU2InjectionDouble;
        
            if (twoInjection != null && twoInjection.IsActive)
            {
                // Delay is multiplied by 60 to get whole-second ticks; a Delay of 1.5 gives 90. A
                // zero or negative result starts no timer.
                double time = (double)(twoInjection.Delay * 60);
                if (time > 0)
                {
                    TimerCallback tcb = DoubleInjectionTimerCount;

                    timerNum = (int)time;
                    // The timer fires at once (due time 0) and then every 1000 ms; the state
                    // argument is not read by the callback.
                    _timer = new Timer(tcb, time, 0, 1000);
                }
            }
        }


        /// <summary>
        /// Timer callback running on a thread-pool thread. It decrements first, so with 90 the
        /// first display shows 89, and when the count reaches 0 the timer stops.
        /// </summary>
        void DoubleInjectionTimerCount(object obj)
        {
            timerNum--;
            if (timerNum > 0)
            {
                // The remaining seconds are inlined into the sub text, and the two localized
                // labels are its parameters {0} and {1}.
                SetSubDeviceState(
                    $" [{{0}}: {timerNum.ToString()} {{1}}]",
                    Resources.TimeToSecondInjection,
                    Resources.TimeToSecondInjection_sec);
            }
            else
                StopDoubleInjectionTimer();
        }

        /// <summary>
        /// Stops and disposes the countdown and clears both state parts; calling it with no timer
        /// does nothing.
        /// </summary>
        void StopDoubleInjectionTimer()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                timerNum = 0;
                _timer = null;
                ClearDeviceState();
            }
        }

        /// <summary>
        /// Reacts to changes of Error or IsBlockingError by logging both values.
        /// </summary>
        private void AS3DUConnectionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Error":
                case "IsBlockingError":
                    AS3DUConnection connection = (AS3DUConnection) sender;
                    var error = connection.Error;
                    var isBlockingError = connection.IsBlockingError;
                    LogError2File("Error={0}; Blocking error={1}", error, isBlockingError);
                    // HSError.None means the error was cleared, so nothing else is done.
                    if (error == HSError.None)
                        break;
                    // A non-blocking error is only logged, with the localized "HSError_<name>"
                    // text and the current vial number.
                    if (!isBlockingError)
                        Log(ASHS.Properties.Resources.ResourceManager.GetString("HSError_" + error), false, CurrentStage?.VialNumber);
                    else
                    {
                        // A blocking error resets the connection, stops playback and drops the
                        // player, so Execute's polling loop ends and a new player is built for the
                        // next run.
                        connection.Reset();
                        if (Player != null)
                        {
                            Player.Stop(false);
                            _player = null;
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Compiles the settings' method into the program played by Execute. Throws if the method
        /// has no stage list.
        /// </summary>
        public ProgramElement[] CompileMethod(IPeripheralSettings settings)
        {
            AS3DUSettings syrSettings = (AS3DUSettings) settings;
            var stages = syrSettings.Method.Stages;

            if (stages == null)
                throw new Exception("AS3DU2 Невозможно найти компилируемый этап");

            AS3DUCompiler compiler = new AS3DUCompiler();
            var config = Config;

            // The converters read Config when they run. The first divides by PP4 with midpoint
            // rounding away from zero, so 25 with PP4 = 10 gives 2.5, which becomes 3. The other
            // two convert volume and speed through the syringe using PP3.
            seqCompiler.Init(
                a => (ushort) Math.Round(a / config.PP4, MidpointRounding.AwayFromZero),
                a => (config.Syringe).VolumeToSteps(a, config.PP3),
                a => (config.Syringe).SpeedTo(a, config.PP3));

            // The vial numbers and the evaporator number are narrowed to ushort for the compiler.
            compiler.Compile(stages, Config, seqCompiler, syrSettings.StartChannel,
                (ushort) syrSettings.VialNumber, settings.Volume, (ushort) syrSettings.VialNumber2,
                (ushort) syrSettings.EvaporatorNumber);

            return seqCompiler.FinishProgram();
        }

        /// <summary>
        /// Publishes the firmware version as the "Version" parameter under device states; a null
        /// frame publishes nothing.
        /// </summary>
        private void CreateParams(HSConfigCadr hardConfig)
        {
            if (hardConfig != null)
            {
                CreateParam(Resources.Plugin_Name_Даж_3Д___У, "Version", null, ParamCategory.DeviceStates).Measured = hardConfig.VersionStr();
            }
        }

        /// <summary>
        /// On connect the connection runs AscConfig, and on disconnect ResetConfig drops the held
        /// configuration.
        /// </summary>
        protected override void ChannelConnected(IPeripheralChannel channel, bool isConnected)
        {
            if (isConnected)
                AS3DUConnection.AscConfig();
            else
                AS3DUConnection.ResetConfig();
        }

        /// <summary>
        /// Получение этапов работы устройства для списка настроек метода
        /// </summary>
        /// <param name="settings">Настройки проведения анализа</param>
        public override IEnumerable<IPanelStage> GetStages(IPeripheralSettings settings)
        {
            LogInfo2File("AS3DU2Device.GetStages settings= '{0}' ('{1}')", settings, Id);
            var as3DusettingsBase = (AS3DUSettings) settings;

            // Settings are validated only while the master scheduler is busy; Check throws on the
            // first failed rule.
            if (Communication.Master.Scheduler.IsBusy)
                Check(as3DusettingsBase);
            
            // Settings without a method object produce no stages.
            if (!(settings.GetValue("Method") is BasePeripheryMethod))
                return null;

            // A method stage always resets the device at start and is not sample preparation;
            // IsHardwareStart is copied from the config at compile time.
            var stage = new AS3DU2Stage(as3DusettingsBase, PanelStageType.Method)
            {
                IsReset = true,
                IsSamplePreparation = false,
                Settings = as3DusettingsBase,
                StartChannel = as3DusettingsBase.StartChannel,
                VialNumber = as3DusettingsBase.VialNumber,
                IsHardwareStart = ((AS3DUConfig)Config).IsHardwareStart
            };

            var compileMethod = CompileMethod(settings);

            var countEnterProbe = 0;
            var length = compileMethod.Length;

            // Only the first EnterProbe element may give the start (hardware start if configured).
            // Later ones, such as a second injection, have the soft start blocked and the hardware
            // start off, so one run triggers at most one start.
            for (int i = 0; i < length; i++)
            {
                var el = compileMethod[i];
                if (el is EnterProbe)
                {
                    var enterProbe = (EnterProbe)el;
                    if (countEnterProbe == 0)
                    {
                        countEnterProbe++;
                        enterProbe.HardwareStart = ((AS3DUConfig)Config).IsHardwareStart;
                    }
                    else
                    {
                        enterProbe.BlockSoftStart = true;
                        enterProbe.HardwareStart = false;
                    }
                }
            }

            // Execute reads the program back from SendQueue[0].
            stage.SendQueue.Add(compileMethod);

            return new IPanelStage[] {stage};
        }

        /// <summary>
        /// Проверка корректности данных для типового цикла
        /// </summary>
        /// <param name="settings">Данные для проверки</param>
        public virtual void Check(IPeripheralSettings settings)
        {
            // Validates the settings in order: device type, method present, vial within the config
            // range, evaporator 1 to 3, volume not above the syringe maximum, then the method's
            // own rules. Each failure throws a PeripheryException whose Parameters fill the
            // localized message.
            AS3DUSettings set = (AS3DUSettings) settings;
            if (!AS3DUConnection.IsCorrectDevice)
                throw new PeripheryException(Ресурсы.AS2DeviceBase_Check_Несоответствующий_тип_устройства);
            var method = set.Method;
            if (method == null)
            {
                var exeption = new PeripheryException(Ресурсы.AS2DeviceBase_Check_Не_выбран_метод_работы_у_виалы__0_);
                exeption.Parameters = new string[] {set.VialNumber.ToString()};
                throw exeption;
            }

            // The bounds are inclusive; for example, with a range of 1 to 32, vial 33 fails.
            if (set.VialNumber < Config.MinVialNumber || set.VialNumber > Config.MaxVialNumber)
            {
                var exeption = new PeripheryException(Ресурсы.AS2DeviceBase_Check_Плохой_номер_виалы__0_);
                exeption.Parameters = new string[]
                    {set.VialNumber.ToString(), Config.MinVialNumber.ToString(), Config.MaxVialNumber.ToString()};
                throw exeption;
            }

            if (set.EvaporatorNumber < 1 || set.EvaporatorNumber > 3)
            {
                var exeption =
                    new PeripheryException(AS3D.Properties.Resources.AS3DDevice_Check_Некорректный_номер_испарителя__0_);
                exeption.Parameters = new string[] {set.EvaporatorNumber.ToString()};
                throw exeption;
            }

            if (set.Volume > Config.Syringe.MaxVolume)
            {
                var exeption = new PeripheryException(Ресурсы.AS2DeviceBase_Check_Плохой_объём_пробы__0_);
                exeption.Parameters = new string[] {set.Volume.ToString()};
                throw exeption;
            }

            // проверяем корректность метода
            method.CheckRules();
        }

        /// <summary>
        /// Выполнение этапов метода или подготовки пробы
        /// </summary>
        /// <param name="stage">Стадия для выполнения</param>
        public override PeripheralStageExecutionResult Execute(IPanelStage stage)
        {
            // Runs one stage. It waits for the device, plays the stage's program until the player
            // stops, then maps the start flags and the connection error to a result.
            LogInfo2File("Execute: stage='{0}' ('{1}')", stage, Id);

            // CurrentStage is set before the type check, so the player and timer handlers see this
            // stage during playback.
            var panelStage = CurrentStage = stage as AS3DU2Stage;
            IsStoped = false;

            // Only AS3DU2Stage instances, as built by GetStages, can be executed.
            if (panelStage is null)
                throw new PeripheryException($"Execute: Подсунули другой класс {stage}");

            SetRunningMethod(panelStage.Settings?.Method, panelStage.VialNumber);
                        
            // && binds tighter than ||. The loop waits while this plugin is busy and not stopped,
            // or while the connection itself is busy, checking once per second.
            while (IsBusy && !IsStoped || AS3DUConnection.IsBusy)
            {
                if (panelStage != null)
                    panelStage.Status = Properties.Resources.AS3DUDevice_Execute_WaitingForAS;
                LogInfo2File("Execute: Дозатор занят");
                Thread.Sleep(1000);                
            }

            // An error still pending from the connection, in the range up to LimitSwitchSrcV,
            // fails the stage before anything is sent.
            if (AS3DUConnection.Error > 0 && AS3DUConnection.Error <= HSError.LimitSwitchSrcV)
                return new PeripheralStageExecutionResult
                {
                    Message = ErrorStr, Result = PeripheralExecutionResult.Failed
                };
            Error = ErrorCode.None;
            string errorMsg = null;
            PeripheralExecutionResult result = PeripheralExecutionResult.Success;
            try
            {
                // The finally block runs on every exit from this try, including the early returns.
                // It tests the local result, which only the error mapping or the catch reassign,
                // so the early returns keep it at Success.
                if (!IsReady(panelStage.StartChannel))
                {
                    LogError2File("Execute: Прибор по каналу='{0}' не готов. ('{1}')", panelStage.StartChannel, Id);
                    var msg = string.Format(AS2M24.Properties.Resources.AS24Device_Execute_Прибор_не_готов_по_каналу__0_, panelStage.StartChannel);
                    Log(AS2M24.Properties.Resources.AS24Device_Execute_Прибор_не_готов_по_каналу__0_, true, panelStage.StartChannel);
                    return new PeripheralStageExecutionResult
                    {
                        Message = msg, Result = PeripheralExecutionResult.CriticalError
                    };
                }
                CombinedLog(Ресурсы.AS2DeviceBase_Execute_Log_этап_виала__0_, false, panelStage.Name, panelStage.VialNumber);

                // These flags are set by connection and player events during playback and read
                // afterwards, so they must be cleared before the player starts.
                _isStartStarted = false;
                _isStartCalled = false;
                _isAnalysisStarted = false;
                _injectionCancelled = false;

                LogInfo2File("Execute: Начало выполнения метода... ('{0}')", Id);
                // StartChannel must be set before playback, because the start and readiness
                // callbacks read it.
                StartChannel = panelStage.StartChannel;
                // Stopping first discards any leftover queue before the new program is enqueued.
                Player.Stop(false);

                var prg = (ProgramElement[]) panelStage.SendQueue[0];
                Player.Enqueue(prg.Cast<SeqObject>().ToArray(), true);
                // The player sends through the connection and asks it whether it is free before
                // each element.
                Player.Init(AS3DUConnection.Send, AS3DUConnection.IsFree);
                // Only stages marked IsReset start the connection with this player.
                if (panelStage.IsReset)
                    AS3DUConnection.Start(Player);
                AS3DUConnection.SetPauseFlag(false);
                Player.Play();

                // Polls every 50 ms until the player stops, either at the end of the program,
                // through OnStop, or through a blocking error.
                while (Player.IsPlaying)
                    Thread.Sleep(50);

                // Sample-preparation stages also wait until the channel leaves WaitResult, so the
                // analysis finishes before the stage ends.
                if (panelStage.IsSamplePreparation)
                {
                    SetMainDeviceState(Ресурсы.AS2DeviceBase_Execute_Ожидаем_завершения_анализа);
                    WaitWhile(() => GetStage(panelStage.StartChannel) == ChannelStage.WaitResult);
                }

                // A stop during playback is reported as Stopped, before any error or start check.
                if (IsStoped)
                    return new PeripheralStageExecutionResult {Result = PeripheralExecutionResult.Stopped};

                var err = AS3DUConnection.Error;
                // With a software start and no error, a start that was never accepted is
                // Interrupted. The message tells whether a start was requested at all.
                if (err == HSError.None && !panelStage.IsHardwareStart && !_isStartStarted)
                {
                    LogError2File("Execute: " + (_isStartCalled ? "Старт не прошёл" : "Старт не давался"));
                    var msg = _isStartCalled ? Ресурсы.AS2DeviceBase_Execute_Старт_не_прошёл : Ресурсы.AS2DeviceBase_Execute_Старт_не_давался;
                    Log(msg, false);
                    return new PeripheralStageExecutionResult
                    {
                        Message = msg,
                        Result = PeripheralExecutionResult.Interrupted
                    };
                }

                // With a hardware start, a missing analysis start is Failed if a start was
                // requested and Interrupted otherwise. The message shows the injection as
                // cancelled when ConnectionResetInjection ran.
                if (err == HSError.None && panelStage.IsHardwareStart && !_isAnalysisStarted)
                {
                    LogError2File("Execute: Аппаратный старт не прошёл");
                    var msg = _injectionCancelled ? Properties.Resources.Message_Injection_cancelled : Ресурсы.AS2DeviceBase_Execute_Аппаратный_старт_не_прошел;
                    return new PeripheralStageExecutionResult
                    {
                        Message = msg,
                        Result = _isStartCalled
                            ? PeripheralExecutionResult.Failed
                            : PeripheralExecutionResult.Interrupted
                    };
                }

                LogInfo2File("Execute: Проигрывание метода завершено. Player.State='{0}' ('{1}')", Player.State, Id);

                // A normal end is a stopped player with no error.
                if (Player.State == PlayerState.Stopped && err == HSError.None)
                    return new PeripheralStageExecutionResult {Result = PeripheralExecutionResult.Success, Message = ""};

                LogInfo2File("Execute: Error='{0}' ('{1}')", AS3DUConnection.Error, Id);
                // Error mapping: values from 1 through OverflowSolventWasteByStandard give Failed,
                // SoftErrorTimeCycle gives Interrupted, and anything else gives CriticalError.
                // That includes None when the player did not end in Stopped, and that case returns
                // with no message.
                result = err > 0 && err <= HSError.OverflowSolventWasteByStandard
                    ? PeripheralExecutionResult.Failed
                    : err == HSError.SoftErrorTimeCycle
                        ? PeripheralExecutionResult.Interrupted
                        : PeripheralExecutionResult.CriticalError;
                if (err == HSError.None)
                    return new PeripheralStageExecutionResult {Result = result};
                return new PeripheralStageExecutionResult
                {
                    Message = ASHS.Properties.Resources.ResourceManager.GetString("HSError_" + err),
                    MessageParams = new string[] {panelStage.VialNumber.ToString()},
                    Result = result
                };
            }
            catch (Exception e)
            {
                // Any exception is logged and reported as Failed after the finally block.
                LogError2File(e);
                result = PeripheralExecutionResult.Failed;
            }
            finally
            {
                // The state is always cleared and the current stage dropped. The device is
                // released only when the mapped result is CriticalError.
                ClearDeviceState();
                if (result == PeripheralExecutionResult.CriticalError)
                    FreeDevice();
                CurrentStage = null;
            }

            // Only the catch path reaches this point; the connection is reset before Failed is
            // returned.
            AS3DUConnection.Reset();
            return string.IsNullOrEmpty(errorMsg)
                ? new PeripheralStageExecutionResult() {Result = result}
                : new PeripheralStageExecutionResult()
                {
                    Message = Rennodex.Periphery.AS2M24.Properties.Resources.AS24Device_Execute_Ошибка__0_vial_1,
                    MessageParams = new string[] {AS24DeviceHelper.ConvertToString(AS3DUConnection.Error), panelStage.VialNumber.ToString()},
                    Result = result
                };
        }

        /// <summary>
        /// Выполняет пробоподготовку, реализованную этим плагином
        /// </summary>
        /// <param name="samplePreparation">Пробоподготовка для выполнения</param>
        public override void ExecuteSamplePreparation(object samplePreparation)
        {
            // For a wrong device type, completion is signalled before the exception so listeners
            // are not left waiting.
            if (!AS3DUConnection.IsCorrectDevice)
            {
                CallOnSamplePreparationExecuted();
                throw new PeripheryException(Ресурсы.AS2DeviceBase_Check_Несоответствующий_тип_устройства);
            }

            // Nothing runs while the master scheduler is busy.
            if (Communication.Master.Scheduler.IsBusy)
                return;

            var device = (IPeripheralBusyDevice) this;

            // A request while the player is busy stops the running sequence instead of starting
            // another.
            if (device?.IsBusy == true)
            {
                LogInfo2File("Устройство занято - шлём стоп");
                OnStop();
                return;
            }

            if (InternalDeviceBusy)
            {
                LogInfo2File("Устройство уже используется плагином");
                return;
            }

            // The device is taken before the try block and released in finally on every path,
            // including an empty program.
            TakeDevice();

            try
            {
                ProgramElement[] seq = CompileSamplePreparation(samplePreparation);

                // A null or empty program, for example from a non-method object, runs nothing.
                if (seq == null || !seq.Any())
                    return;

                Player.Stop(false);
                SetMainDeviceState(Ресурсы.SamplePreparationStage_SamplePreparationStage_Пробоподготовка);

                Player.Enqueue(seq.Cast<SeqObject>().ToArray(), true);
                Player.Init(AS3DUConnection.Send, AS3DUConnection.IsFree);
                AS3DUConnection.Start(Player);
                AS3DUConnection.SetPauseFlag(false);
                Player.Play();

                // Blocks the caller, polling every 50 ms until playback ends.
                while (Player.IsPlaying)
                    Thread.Sleep(50);
            }

            catch (Exception e)
            {
                LogError2File(e);
            }

            finally
            {
                // Release, state clearing and the completion callback run even after an exception,
                // which is only logged.
                FreeDevice();
                ClearDeviceState();
                CallOnSamplePreparationExecuted();
            }
        }

        /// <summary>
        /// Compiles a sample preparation with the same converters as CompileMethod. It returns null
        /// for objects that are not BasePeripheryMethod.
        /// </summary>
        protected virtual ProgramElement[] CompileSamplePreparation(object samplePreparation)
        {
            AS3DUCompiler compiler = new AS3DUCompiler();
            var prepMethod = samplePreparation as BasePeripheryMethod;

            if (prepMethod == null)
                return null;

            var config = Config;

            seqCompiler.Init(
                a => (ushort) Math.Round(a / config.PP4, MidpointRounding.AwayFromZero),
                a => (config.Syringe).VolumeToSteps(a, config.PP3),
                a => (config.Syringe).SpeedTo(a, config.PP3));

            // Sample preparation uses fixed arguments: start channel 1, vials 0, volume 0 and
            // evaporator 1.
            compiler.Compile(prepMethod.Stages, config, seqCompiler, 1,
                0, 0d, 0, 1);

            return seqCompiler.FinishProgram();
        }

        /// <summary>
        /// Установить все настройки рабочих режимов и пробоподготовки
        /// </summary>
        /// <param name="settings">Настройки</param>
        public override void SetSettings(string settings)
        {
            // Deserializes with SerializerSettings, so embedded type names resolve through the
            // known-types binder.
            var settingsobj = UiSerializer.FromJSONString<ASUiSettingsBase<AS3DUMethod, AS3DUSamplePreparation, AS3DUConfig>>(settings, SerializerSettings);

            if (settingsobj == null) return;

            // After a configuration change, every stored method and preparation is checked and
            // corrected against the new limits.
            if (settingsobj.Configuration != null)
            {
                UpdateUiConfig(settingsobj.Configuration);
                CheckAllMethods();
            }

            if (settingsobj.Modes != null)
            {
                // Modes only update stored methods whose Id matches; unknown Ids are skipped, not
                // added.
                var methodStorage =
                    (MethodStorage as ASMethodStorage<AS3DUMethod>)?.Methods;

                foreach (var m in settingsobj.Modes)
                {
                    var method = methodStorage?.FirstOrDefault(method => m.Id == method.Id);
                    if (method == null)
                        continue;
                    method.UpdateMethod(m);
                }
            }

            if (settingsobj.SamplePreparations != null)
            {
                var samplePreparationStorage = ((SamplePreparationStorage as ASSamplePreparationStorage<AS3DUSamplePreparation>)?.Methods);

                foreach (var sp in settingsobj.SamplePreparations)
                {
                    var pp = samplePreparationStorage?.FirstOrDefault(preparation => sp.Id == preparation.Id);
                    if (pp == null)
                        continue;
                    pp.UpdateMethod(sp);
                }
            }

            // Storage is saved whenever a settings object was read, even if none of its sections
            // matched.
            SaveStorage();
        }

        /// <summary>
        /// Ignores the given description function and syringe type, and passes base a list for
        /// AS24Syringe with four config properties.
        /// </summary>
        protected override IEnumerable<Param> GetConfigParameters<TSyringe>(
            Func<List<ModeConfPropertyDescription>> propInfoFunc,
            BaseASConfig config = null, bool isSyringe = true)
        {
            return base.GetConfigParameters<AS24Syringe>(() =>
            {
                var type = Config.GetType();
                var hardwaretype = (AS3DUConfig)Config;
                // SolventVialDepth gets the running method's CommonParameters VialDepth as an
                // extra value when such a stage exists, otherwise null.
                return new List<ModeConfPropertyDescription>(new[]
                {
                    new ModeConfPropertyDescription(type.GetProperty("MaxVialNumber")),
                    new ModeConfPropertyDescription(type.GetProperty("SlivVialDepth")),
                    new ModeConfPropertyDescription(type.GetProperty("SolventVialDepth"),
                        (_runningMethod.Stages.FirstOrDefault(stage => stage is CommonParameters) as
                            CommonParameters)?.VialDepth),
                    new ModeConfPropertyDescription(type.GetProperty("IsHardwareStart"))
                });
            }, Config);
        }

        /// <summary>
        /// Runs CheckAllAndCorrect on the method and preparation storages that implement
        /// IMethodStorage.
        /// </summary>
        private void CheckAllMethods()
        {
            var methodStorage = MethodStorage as IMethodStorage;
            methodStorage?.CheckAllAndCorrect();
            var preparationStorage = SamplePreparationStorage as IMethodStorage; 
            preparationStorage?.CheckAllAndCorrect();
        }

        /// <summary>
        /// Raw channel bytes go to the wrapper, which feeds the connection's frame parsing.
        /// </summary>
        protected override void ChannelDataReceived(byte[] data)
        {
            Wrapper.Recive(data, -1);
        }

        /// <summary>
        /// Stops playback. The connection is reset here only if nothing was playing; an active
        /// playback is stopped through the player with the channel's connection state.
        /// </summary>
        private void StopPlanner()
        {
            var wasPlaying = Player.IsPlaying;
            Player.Stop(Communication.Channel.IsConnected);
            if (!wasPlaying)
                AS3DUConnection.Reset();
            // Pause is cleared so a later run does not start paused, and the countdown is stopped.
            AS3DUConnection.SetPauseFlag(false);
            StopDoubleInjectionTimer();
            DeviceState = "";
        }

        protected override void OnStop()
        {
            StopPlanner();
        }

        /// <summary>
        /// The connection's pause flag is set before the player pauses; OnResume clears it before
        /// playing again.
        /// </summary>
        protected override void OnPause()
        {
            AS3DUConnection.SetPauseFlag(true);
            Player.PauseSmart(Communication.Channel.IsConnected);
        }

        protected override void OnResume()
        {
            AS3DUConnection.SetPauseFlag(false);
            Player.Play();
        }

        /// <summary>
        /// Registers IsHardwareStart with storage as a getter/setter pair so it is saved and
        /// restored. The pattern match limits this to the AS3DUConfig type used by this class.
        /// </summary>
        protected override void RegisterConfig(AS3DU.AS3DUConfig config)
        {
            if (config is AS3DUConfig _config)
            {
                Storage.Register(nameof(AS3DUConfig.IsHardwareStart),
                    () => _config.IsHardwareStart,
                    a => _config.IsHardwareStart = (bool) a);
            }
        }

        /// <summary>
        /// Marks the analysis as started for Execute's hardware-start check and starts the
        /// double-injection countdown before the base handling.
        /// </summary>
        protected override void OnStartAnalysis(int startChannel)
        {
            LogInfo2File($"Анализ запущен на канале {startChannel}!");
            _isAnalysisStarted = true;
            StartDoubleInjectionTimer();
            base.OnStartAnalysis(startChannel);
        }

        protected override void OnStopAnalysis(int startChannel)
        {
            LogInfo2File($"Анализ завершен на канале {startChannel}!");
        }

        /// <summary>
        /// Конфигурация устройства
        /// </summary>
        public HSConfigCadr HardConfig => AS3DUConnection.HardConfig;

        /// <summary>
        /// The base is disposed first, then the connection.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            AS3DUConnection?.Dispose();
        }

        /// <summary>
        /// TypeNameHandling.Objects writes and reads $type for every object. The binder is given
        /// only the listed types, so any new stage, method or config type that SetSettings must
        /// read needs to be added here.
        /// </summary>
        private JsonSerializerSettings CreateSerializerSettings()
        {
            return new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.Objects,
                SerializationBinder = new KnownTypesBinder()
                {
                    KnownTypes = new List<Type>()
                    {
                        typeof(AS3DCommonParameters),
                        typeof(TopWashing),
                        typeof(AS3DUAirWashing),
                        typeof(AS3DUAirSyringeSampling),
                        typeof(AS3DUSolventWashing),
                        typeof(AS3DUSampleWashing),
                        typeof(AS3DUSampling),
                        typeof(AS3DUSamplingSandwich),
                        typeof(AS3DUSamplingSandwichWithSolvent),
                        typeof(AS3DUSamplingSandwichWithStandart),
                        typeof(AS3DUInjection),
                        typeof(AS3DU2InjectionDouble),
                        typeof(AS3DUInjectionBig),
                        typeof(AS3DUMethod),
                        typeof(AS3DUConfig),
                        typeof(AS24Syringe),
                        typeof(AS3DUSamplePreparation),
                        typeof(AS3DUDoubleSampling)
                    }
                },
            };
        }

        /// <summary>
        /// Hex text of the last state frame, used to collapse repeats in the log.
        /// </summary>
        private string _lastStateCadr;
        /// <summary>
        /// Set by ConnectionResetInjection and cleared at the start of each Execute run.
        /// </summary>
        private bool _injectionCancelled;
        private AS3DUConnection _as3duconnection;
        private PanelConnectionWrapper _wrapper;
        /// <summary>
        /// Double-injection countdown timer; it is non-null only while counting.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// Seconds left until the second injection, decremented by the timer callback.
        /// </summary>
        int timerNum = 0;
        private Rennodex.Periphery.SequencePlayer.Player _player;
        private bool _isBusy;
        private string _deviceState;
    }
}
