/*
 * Drives one autosampler device inside the panel scheduler. Each method is compiled into a list of
 * program elements. The list is split into panel stages, and each stage is played through a Player
 * that sends commands over AS24Connection. Connection events feed back in: a hardware config
 * update re-syncs Config, an error produces log entries and a popup, and a pause flag pauses or
 * resumes the scheduler. Several start flags are cleared before each stage plays and are checked
 * afterwards to tell whether the start went through. A main line and a sub line of status text are
 * combined into DeviceState for the UI.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

using Rennodex.Analytic31.CommonClasses;
using Rennodex.Analytic31.CommonClasses.UI;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Peripheral.Common;
using Rennodex.Periphery.AS2M24.Properties;
using Rennodex.Periphery.AS2M;
using Rennodex.Periphery.ASCommon;
using Rennodex.Periphery.ASCommon.Helpers;
using Rennodex.Periphery.Connection;
using Rennodex.Periphery.SequencePlayer;
using Rennodex.PeripheryPlugin.Common;
using Rennodex.Periphery.ASService;
using AS2MResources = Rennodex.Periphery.AS2M.Properties.Resources;

namespace Rennodex.Periphery.AS2M24
{
	public partial class AS24Device : SettingsExportPeripheryDeviceBase<AS24Method, AS24SamplePreparation, AS24Config>,
		IPreStagesDevice
		, IParallelAnalysesDevice
		, IPeripheralFirmwareRequestingDevice
		, IPeripheralBusyDeviceWithStateParams
	{
		public const int DeviceNumber = 8;

		/// <summary>
		/// Turns CompilerStages values into display text through the shared AS2M resource manager;
		/// PlayerOnStageUpdated uses it.
		/// </summary>
		readonly SimpleEnumConverter _stageConverter = new SimpleEnumConverter(AS2MResources.ResourceManager);
		public ASServiceModel ServiceModel { get; private set; }

		private List<LoadableVial> loadedVials;
		/// <summary>
		/// Stays an empty array here; it is never null, so Length can be read at once.
		/// </summary>
		private int[] lockedVialLoadingPositions = new int[0];

		public AS24Device(IPeripheralCommunication communication, string deviceId, string name, IPeripheralStorage storage = null)
			: base(communication, deviceId, name, storage)
		{
			// The config starts from default syringes; CallConfigChanged overwrites it once the
			// hardware reports its own config.
			Config = new AS24Config(AS24Config.DefaultSyringes());

			// The sequence compiler is bound to this Config instance, so Config must not be
			// replaced after construction or the compiler would keep the old object.
			seqCompiler = new SequenceCompiler(Config);
			{ var z = AS24Connection; }
			StaticLog.LogInfo("\t=>\tCREATE AS24Device");
			ServiceModel = new ASServiceModel(this, DagType.Type24);
		}

		public Param VersionParam { get; private set; }

		/// <summary>
		/// Builds the read-only version parameter from the hardware config. With no hardware config
		/// it does nothing, so the previous VersionParam stays.
		/// </summary>
		private void CreateParams(IPeripheralCommunication communication, AS24ConfigCadr hardConfig)
		{
			if (hardConfig == null)
				return;

			VersionParam = CreateParam(Resources.AS24Device_CreateParams_ДАЖ_24, "Version", "Version", (ParamCategory)2064, 1);
			VersionParam.Measured = hardConfig.VersionStr();
		}

		/// <summary>
		/// On connect it asks the device for its config. On disconnect it drops the cached config
		/// and stops any program that is still playing, so the Player does not wait on a device
		/// that is gone.
		/// </summary>
		protected override void ChannelConnected(IPeripheralChannel channel, bool isConnected)
		{
			LogInfo2File("ChannelConnected: channel = {0}; connected = {1}", channel.Name, isConnected);

			if (isConnected)
				AS24Connection.AscConfig();
			else
			{
				AS24Connection.ResetConfig();

				if (Player.IsPlaying)
					Player.Stop(false);
			}
		}

		public AS24ConfigCadr HardConfig
		{
			get { return AS24Connection.Config; }
		}

		/// <summary>
		/// Re-validates both stored methods and stored sample preparations against the current
		/// config; a storage of another type is skipped.
		/// </summary>
		private void CheckAllMethods()
		{
			var storage = MethodStorage as IMethodStorage;
			if (storage != null)
				storage.CheckAllAndCorrect();

			storage = SamplePreparationStorage as IMethodStorage;
			if (storage != null)
				storage.CheckAllAndCorrect();
		}

		/// <summary>
		/// Holds the ConfigNum seen on the last config update; null until the first hardware config
		/// arrives.
		/// </summary>
		internal byte? ConfigType { get; set; }

		/// <summary>
		/// Runs on each hardware config update. It copies the hardware values into Config, clamps
		/// them and revalidates methods. If the configuration number has changed since the last
		/// update, it logs the change and stops a running schedule.
		/// </summary>
		private void CallConfigChanged()
		{
			var config = HardConfig;
			if (config != null)
				AS24Config.CopyProperties(config, Config);

			Config.CorrectValues();
			Config.CorrectVialLoadingPositions();

			// A reset needs a previous number to compare with. Example: ConfigType 3 and a new
			// ConfigNum 5 give a reset. On the first update ConfigType is null, so there is no
			// reset.
			var reset = config != null && ConfigType != null && (config.ConfigNum == ConfigType) == false;

			if (reset)
				Log(Resources.AS24Device_CallConfigChanged_Изменилась_конфигурация_дозатора, true);

			CheckAllMethods();

			OnPropertyChanged("HardConfig");

			CreateParams(Communication, HardConfig);

			// The running queue is only stopped on a reset; an update with the same number leaves
			// it running.
			if (Communication.Master.Scheduler.IsBusy)
				if (reset)
					Communication.Master.Scheduler.Stop();

			// The number is stored last, so the comparison above always uses the number from
			// before this update.
			if (config != null)
				ConfigType = config.ConfigNum;
		}

		/// <summary>
		/// Persists these config fields under fixed keys. Each setter casts to the field's exact
		/// type, so stored values must keep that type.
		/// </summary>
		protected override void RegisterConfig(AS24Config config)
		{
			Storage.Register("HardwareStart", () => config.HardwareStart, a => config.HardwareStart = (bool)a);
			Storage.Register("PrepareAnalysis", () => config.PrepareAnalysis, a => config.PrepareAnalysis = (bool)a);
			Storage.Register("PrepareAnalysisTimeMin", () => config.PrepareAnalysisTimeMin, a => config.PrepareAnalysisTimeMin = (double)a);
			Storage.Register("VialLoadingPositions", () => config.VialLoadingPositions, a => config.VialLoadingPositions = (int[])a);
			Storage.Register("LoadingSamplerNumber", () => config.LoadingSamplerNumber, a => config.LoadingSamplerNumber = (byte)a);
		}

		protected override void AddCustomTypes()
		{
			// Needed so the int[] VialLoadingPositions registered above can be stored.
			Storage.AddArrayType(typeof(int[]));
		}

		#region Player

		readonly SequenceCompiler seqCompiler;
		private Player _player;

		/// <summary>
		/// Created on first use, which also hooks the stage and IsPlaying handlers exactly once.
		/// </summary>
		private Player Player
		{
			get
			{
				return _player ?? (_player = CreatePlayer());
			}
		}

		private Player CreatePlayer()
		{
			var player = new Player
			{
				Command_MoveCarretUp = seqCompiler.Command_MoveCarretUp
			};
			player.PropertyChanged += PlayerPropertyChanged;
			player.OnStageUpdated += PlayerOnStageUpdated;
			return player;
		}

		/// <summary>
		/// Ignores integers that are not defined CompilerStages values. None clears the sub-status
		/// line; any other stage shows its localized name.
		/// </summary>
		private void PlayerOnStageUpdated(int stage)
		{
			if (Utils.IsTrueEnum<CompilerStages>(stage) == false) return;

			if (stage == (int)CompilerStages.None)
			{
				SetSubDeviceState(string.Empty);
				return;
			}

			SetSubDeviceState(_stageConverter.ConvertToString((CompilerStages)stage));
		}

		/// <summary>
		/// Mirrors the Player's IsPlaying into IsBusy, so the device reports busy exactly while a
		/// program plays.
		/// </summary>
		private void PlayerPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsPlaying")
				IsBusy = ((Player)sender).IsPlaying;
		}
		#endregion

		#region Wrapper

		private PanelConnectionWrapper _wrapper;


		private PanelConnectionWrapper Wrapper
		{
			get { return _wrapper ?? (_wrapper = CreateWrapper()); }
		}


		#endregion

		#region AS24Connection

		private AS24Connection _as24connection;
		public AS24Connection AS24Connection
		{
			get
			{
				return _as24connection ?? (_as24connection = CreateConnection());
			}
		}

		/// <summary>
		/// Example: IsBusy=True IsPause=False, with "ASER=&lt;error&gt;" added only when the error
		/// is not None.
		/// </summary>
		private string StateToString(AS24StateCadr cadr)
		{
			return string.Format("IsBusy={0} {1}  {2}", cadr.IsBusy, "IsPause=" + cadr.PauseFlag, cadr.Error == AS24StateError.None ? "" : string.Format("ASER={0}", cadr.Error));
		}

		#endregion


		/// <summary>
		/// A lazily created runner that lets pause and resume calls run away from the connection's
		/// property-changed handler.
		/// </summary>
		public AsyncRuner AsyncRuner { get { return _asyncRuner ?? (_asyncRuner = CreateAsyncRunner()); } }

		private AsyncRuner _asyncRuner;

		private AsyncRuner CreateAsyncRunner()
		{
			return new AsyncRuner(AsyncProc, false, 1);
		}

		/// <summary>
		/// Only Action payloads are run; any other object is silently dropped.
		/// </summary>
		private void AsyncProc(object value)
		{
			var act = value as Action;
			if (act == null) return;

			act();
		}

		/// <summary>
		/// Reacts to error and pause-flag changes raised by the connection.
		/// </summary>
		private void AS24ConnectionPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "Error":

					var pc = sender as AS24Connection;
					if (pc == null) return;

					AS24StateError error = pc.Error;

					// Clearing an error (None) adds no log entry. It only updates _lastError, so
					// the same error can be reported again later.
					if (error != AS24StateError.None)
					{
						var errorText = string.Format(Resources.AS24Device_Execute_Ошибка__0_1, AS24DeviceHelper.ConvertToString(error), (int)error);

						// While a schedule runs, the error goes to the run log whenever its text
						// changes. Otherwise it is shown once per distinct error code as a panel
						// error.
						if (Communication.Master.Scheduler.IsBusy)
						{
							if (errorText != _lastErrorText)
								Log(Resources.AS24Device_Execute_Ошибка__0_1, true, (int)error, AS24DeviceHelper.ConvertToString(error));
						}
						else
						{
							if (error != _lastError)
								PanelLog.ErrorMessage("{0}: {1}", null, Name, AS24DeviceHelper.ConvertToString(error));
						}

						// The popup shows on a new error code, or again for the same code once
						// more than 5000 ms have passed since the last popup. The stopwatch starts
						// stopped, so the first repeat waits for a new code.
						if (error != _lastError || sw.ElapsedMilliseconds > 5000)
						{
							sw = Stopwatch.StartNew();
							MessageHelper.PopupMessage("{0}: {1}", new[] { Name, errorText }, 0xFFFF0000);
						}
						_lastErrorText = errorText;

					}
					_lastError = error;
					break;

				case "PauseFlag":


					// A hardware pause is mirrored into the scheduler only while the scheduler
					// runs. The work goes through AsyncRuner rather than being called inline.
					var scheduler = Communication.Master.Scheduler;
					if (scheduler.IsBusy)
					{
						if (AS24Connection.PauseFlag)
						{
							LogInfo2File("<PAUSE HARD...");
							AsyncRuner.AsyncExecute(() =>
							{
								scheduler.Pause();
								LogInfo2File("PAUSE HARD/>");
							});
						}
						else
						{
							LogInfo2File("<RESUME HARD...");
							AsyncRuner.AsyncExecute(() =>
							{
								scheduler.Resume();
								LogInfo2File("RESUME HARD/>");
							});
						}
					}
					else
					{
						// With no schedule running, a pause raised by the device is cleared at
						// once, because there is nothing to pause.
						if (AS24Connection.PauseFlag)
						{
							LogInfo2File("<PAUSE FAIL...");
							AsyncRuner.AsyncExecute(() =>
							{
								AS24Connection.SetPauseFlag(false);
								LogInfo2File("PAUSE FAIL/>");
							});
						}
					}
					break;
			}
		}

		/// <summary>
		/// Records that the panel started an analysis. Execute checks this flag for stages that
		/// start by hardware.
		/// </summary>
		protected override void OnStartAnalysis(int startChannel)
		{
			_isAnalysisStarted = true;

			base.OnStartAnalysis(startChannel);
		}

		/// <summary>
		/// Called when the device asks for a soft start. _isStartCalled says the request came;
		/// _isStartStarted holds whether the master accepted it.
		/// </summary>
		private void AS24ConnectionOnStartAnalyse()
		{
			_isStartCalled = true;

			LogInfo2File("StartAnalyse StartChannel='{0}' ('{1}')", StartChannel, Id);
			_isStartStarted = Communication.Master.StartAnalysis(StartChannel, this);

		}


		#region IPeripheralDevice

		/// <summary>
		/// Rejects settings before they run. It checks the device type, that a config exists and is
		/// valid, the vial number range, the volume against the syringe maximum, that a method is
		/// chosen, and that there are enough loading positions. It then lets the method check its
		/// own rules. Each failure throws a PeripheryException.
		/// </summary>
		public void Check(IPeripheralSettings settings, AS24Config config)
		{
			if (AS24Connection.IsCorrectDevice == false)
				throw new PeripheryException(AS2MResources.AS2DeviceBase_Check_Несоответствующий_тип_устройства);

			if (config == null || config.IsInvalid)
				throw new PeripheryException(Resources.AS24Device_GetStages_Некомпилируемая_последовательность__отсутсвует_конфигурация_прибора);

			if (settings.VialNumber < config.MinVialNumber || settings.VialNumber > config.MaxVialNumber)
				throw new PeripheryException(Resources.AS24Device_Check_Плохой_номер_виалы__0_) { Parameters = new[] { settings.VialNumber.ToString() } };


			if (settings.Volume > config.Syringe.MaxVolume)
				throw new PeripheryException(Resources.AS24Device_Check_Плохой_объём_пробы__0_) { Parameters = new[] { settings.Volume.ToString() } };


			var method = Rennodex.Analytic31.CommonClasses.Common.GetValue(settings, "Method") as BasePeripheryMethod;
			if (method == null)
				throw new PeripheryException(Resources.AS24Device_Check_Не_выбран_метод_работы_у_виалы__0_) { Parameters = new[] { settings.VialNumber.ToString() } };

			var settings24 = settings as AS24Settings;

			if (settings24 != null && Config.VialLoader && settings24.LoadableVials != null)
			{
				// Example: three loadable vials and only two configured loading positions throws.
				if (Config.VialLoadingPositions.Length < settings24.LoadableVials.Length)
					throw new PeripheryException(Resources.AS24Device_Check_Not_enough_positions_to_load_vial);

			}

			method.CheckRules();
		}

		/// <summary>
		/// Compiles the method and splits the elements at the first EnterProbe. Everything before
		/// it becomes the reset (sampling) stage; the EnterProbe and everything after it become the
		/// start (analyse) stage.
		/// </summary>
		public override IEnumerable<IPanelStage> GetStages(IPeripheralSettings settings)
		{
			// The merged hardware config is checked only while the schedule runs. For previews the
			// local Config is used and nothing is checked.
			var isTrueStages = Communication.Master.Scheduler.IsBusy;
			var config = AS24Config.Merge(Config, HardConfig);
			LogInfo2File("GetStages settings='{0}' ('{1}') (IsTrueStages={2}) config.isInvalid={3}", settings, Id, isTrueStages, config.IsInvalid);

			if (isTrueStages)
				Check(settings, config);
			else
				config = Config;

			var set = (AS24Settings)settings;
			// A setting with no method yields null instead of an empty list.
			if (set.Method == null)
				return null;

			var elements = this.Compile(set, config, true);
			var pes = elements.Elements.ToArray();

			var panel = new Panel24Stage(PanelStageType.Reset)
			{
				IsSamplePreparation = false,
				IsReset = true,
				NeedCheckReady = false,
				Name = Resources.AS24Device_GetStages_Отбор_пробы,
				StartChannel = settings.StartChannel,
				VialNumber = settings.VialNumber,
				Settings = set
			};

			var panels = new List<Panel24Stage>();
			panels.Add(panel);


			var currentProgram = new List<ProgramElement>();
			// The stage holds a reference to currentProgram, so adding to that list below fills
			// this stage's queue.
			panel.SendQueue.Add(new CompileResult24 { Name = elements.Name, Elements = currentProgram });

			// Example: [A, B, EnterProbe1, C, EnterProbe2, D] gives a reset stage [A, B] and an
			// analyse stage [EnterProbe1, C, EnterProbe2, D]. EnterProbe2 gets a blocked soft
			// start and no hardware start.
			for (var i = 0; i < pes.Length; i++)
			{
				var pe = pes[i];

				if (pe is EnterProbe)
				{
					var enterProbNeedle = (EnterProbe)pe;

					// Only the first EnterProbe opens a new stage and carries the hardware-start
					// setting. Later ones are told not to start anything, so one run starts only
					// once.
					if (panels.Count == 1)
					{
						var hs = config.HardwareStart;
						enterProbNeedle.HardwareStart = hs;

						panel = new Panel24Stage(PanelStageType.Analyse)
						{
							IsReset = false,
							NeedCheckReady = true,
							IsStartStage = true,
							IsHardwareStart = hs,
							Name = Resources.AS24Device_GetStages_Ввод_пробы,
							StartChannel = settings.StartChannel,
							VialNumber = settings.VialNumber,
							Settings = set

						};

						currentProgram = new List<ProgramElement>();
						panel.SendQueue.Add(new CompileResult24 { Name = elements.Name, Elements = currentProgram });
						panels.Add(panel);
					}
					else
					{
						enterProbNeedle.BlockSoftStart = true;
						enterProbNeedle.HardwareStart = false;
					}
				}

				// Runs after any stage switch, so the EnterProbe itself lands in the new stage.
				currentProgram.Add(pe);
			}

			return panels;
		}

		/// <summary>
		/// Gives the optional cleaning stage that runs before analysis. It is empty unless
		/// PrepareAnalysis is on and, when it is on, one PreProces stage compiled with
		/// analyse=false.
		/// </summary>
		public IEnumerable<IPanelStage> GetPreStages(IPeripheralSettings settings)
		{
			var isTrueStages = Communication.Master.Scheduler.IsBusy;
			LogInfo2File("GetStages settings='{0}' ('{1}') (IsTrueStages={2})", settings, Id, isTrueStages);

			var config = AS24Config.Merge(Config, HardConfig);
			if (isTrueStages)
				Check(settings, config);
			else
				config = Config;

			// This reads the device Config, not the merged local config, to decide whether the
			// stage exists.
			if (Config.PrepareAnalysis == false)
				return Enumerable.Empty<IPanelStage>();

			var panel = new Panel24Stage(PanelStageType.PreProces);
			panel.IsSamplePreparation = false;
			panel.IsReset = true;
			panel.IsHardwareStart = false;
			panel.IsStartStage = false;
			panel.IsPrepareStage = true;
			panel.StartChannel = settings.StartChannel;
			panel.VialNumber = settings.VialNumber;
			panel.Name = Resources.AS24Device_GetPreStages_Очистка;
			panel.Settings = (AS24Settings)settings;
			panel.SendQueue.Add(Compile(settings, config, false));

			return new[] { panel };
		}

		private int StartChannel { get; set; }

		protected PanelStage CurrentStage { get; set; }

		/// <summary>
		/// Holds the calling thread while the channel is PreAnalysing and more than
		/// PrepareAnalysisTimeMin of analysis time is left. Example: analysis 20 and stage time 12
		/// leave 8, which is above a minimum of 5, so it keeps waiting; at stage time 16 only 4 is
		/// left and it returns.
		/// </summary>
		private void WaitTimeToEndAnalyse(int channelStart)
		{
			WaitWhile(() =>
	   {
		   if (GetStage(channelStart) != ChannelStage.PreAnalysing)
			   return false;

		   var anallyseTime = GetAnalysisTime(channelStart);
		   var stageTime = GetStageTime(channelStart);

		   return anallyseTime - stageTime > Config.PrepareAnalysisTimeMin;
	   });
		}

		/// <summary>
		/// Runs one panel stage on the hardware. It waits for the device if needed, checks
		/// readiness, patches vial positions into the compiled program and plays it until it ends.
		/// It then converts the Player state, the start flags and the device error into a result.
		/// The connection is reset after every path that reaches the try block.
		/// </summary>
		public override PeripheralStageExecutionResult Execute(IPanelStage stage)
		{
			LogInfo2File("Execute stage='{0}' ('{1}')", stage, Id);
			var panelStage = stage as Panel24Stage;
			var settings = panelStage?.Settings as AS24Settings;
			CurrentStage = panelStage;
			IsStoped = false;

			if (panelStage == null)
				throw new PeripheryException(String.Format("Подсунули другой класс {0}", stage));

			// This runs before the type check below, so a null settings or method is passed
			// straight through.
			SetRunningMethod(settings?.Method, panelStage.VialNumber);

			// Preparation stages first claim the device and then wait for the running analysis to
			// reach its final minutes. A failed claim or a stop during the wait returns Stop.
			if (panelStage.IsSamplePreparation || panelStage.IsPrepareStage)
			{
				if (WaitFreeDevice(panelStage.Id))
				{
					TakeDevice();

					WaitTimeToEndAnalyse(panelStage.StartChannel);

					if (IsStoped)
						return new PeripheralStageExecutionResult { Result = PeripheralExecutionResult.Stop };
				}
				else
					return new PeripheralStageExecutionResult { Result = PeripheralExecutionResult.Stop };
			}

			string error_message = null;
			var result = PeripheralExecutionResult.Success;
			var error = AS24StateError.None;
			try
			{
				if (Config.VialLoader && settings.LoadableVials != null && settings.LoadableVials.Length != 0)
					CombinedLog(Resources.AS24Device_Execute_Log_stage_loadable_vial_0_, false, panelStage.Name, GetLoadableSampleVial(settings.LoadableVials).Number);
				else
					CombinedLog(AS2MResources.AS2DeviceBase_Execute_Log_этап_виала__0_, false, panelStage.Name, panelStage.VialNumber);

				// The start flags are cleared before playing, so the checks after playback see
				// only starts raised by this stage.
				_isStartStarted = false;
				_isStartCalled = false;
				_isAnalysisStarted = false;

				if (panelStage.NeedCheckReady)
					LogInfo2File("Execute Проверка готовности по каналу='{0}'... ('{1}')", panelStage.StartChannel, Id);

				// If the channel is not ready, the stage returns a Warning and resets the
				// connection without playing anything.
				if (panelStage.NeedCheckReady && IsReady(panelStage.StartChannel) == false)
				{
					LogError2File("Execute Прибор по каналу='{0}' - не готов. ('{1}')", panelStage.StartChannel, Id);
					AS24Connection.Reset();
					Log(Resources.AS24Device_Execute_Прибор_не_готов_по_каналу__0_, true, panelStage.StartChannel);

					return new PeripheralStageExecutionResult { Message = Resources.AS24Device_Execute_Прибор_не_готов_по_каналу__0_, MessageParams = new[] { panelStage.StartChannel.ToString() }, Result = PeripheralExecutionResult.Warning };
				}

				LogInfo2File("Execute Начало проигрывание метода... ('{0}')", Id);

				StartChannel = panelStage.StartChannel;
				// Stops anything still playing before the new program is queued.
				Player.Stop(false);

				var curProg = (CompileResult24)panelStage.SendQueue[0];


				// Finds the first plain move in compiled stage 3 or 17. Its target vial switches
				// between 252 and 253 on each run after the first.
				var JustDrainElement = curProg.Elements.FirstOrDefault(e => e.Command == ASCommands.JustMove && (e.Stage == 3 || e.Stage == 17));
				if (JustDrainElement != null)
				{
					// While the field is still 0, the compiled value is kept and only recorded.
					// Afterwards, a last value of 252 gives 253 and any other value gives 252.
					if(_lastTopWashingDrainVial != 0)
					{
						JustDrainElement.Options = _lastTopWashingDrainVial == 252 ? 253 : 252;
						_lastTopWashingDrainVial = JustDrainElement.Options;
					}

					_lastTopWashingDrainVial = JustDrainElement.Options;
				}

				var getLoadableSample = Config.VialLoader 
					&& settings.LoadableVials != null 
					&& settings.LoadableVials.Length != 0;

				SetMainDeviceState(
					"{0}: \"" + curProg.Name + "\"; ",
					panelStage.IsSamplePreparation
						? Resources.AS24Device_Execute_Пробоподготовка
						: Resources.AS24Device_Execute_Отбор
				);

				if (getLoadableSample)
				{
					// With loaded vials, moves to the requested vial number are sent to the loaded
					// sample's current position. Stage 6 moves to other vials, except 250 and 251,
					// go to the loaded standard's position.
					if( loadedVials?.Count > 0 )
						foreach( var element in curProg.Elements )
						{
							if( element.Command == ASCommands.JustMove )
							{
								if( element.Options == panelStage.VialNumber 
								)
									element.Options = GetLoadableSampleVial( loadedVials ).CurrentPosition;
								else if (
									element.Stage == 6
									&& element.Options != panelStage.VialNumber
									&& element.Options != 250
									&& element.Options != 251
								)
									element.Options = GetLoadableStandardVial( loadedVials ).CurrentPosition;
							}
						}
				}

				// Init must follow Enqueue, because it binds the queue to the connection's send
				// and free-check delegates.
				Player.Enqueue(curProg.Elements.Cast<SeqObject>().ToArray(), true);
				Player.Init(AS24Connection.Send, AS24Connection.IsFree);

				// Only reset stages restart the connection with this player; an analyse stage
				// reuses the session the reset stage began.
				if (panelStage.IsReset)
					AS24Connection.Start(Player);

				AS24Connection.SetPauseFlag(false);

				if (IsStoped)
					return new PeripheralStageExecutionResult { Result = PeripheralExecutionResult.Stop };

				Player.Play();

				// Polls every 50 ms; Execute blocks its thread until playback ends.
				while (Player.IsPlaying)
					Thread.Sleep(50);

				if (panelStage.IsSamplePreparation)
				{
					SetSubDeviceState(Resources.AS24Device_Execute_Ожидание_окончания_анализа);

					// A sample preparation stage also waits until the channel leaves PreAnalysing,
					// so the next stage does not overlap the analysis.
					WaitWhile(() => GetStage(panelStage.StartChannel) == ChannelStage.PreAnalysing);
				}

				if (IsStoped)
					return new PeripheralStageExecutionResult { Result = PeripheralExecutionResult.Stop };

				error = AS24Connection.Error;

				// A soft-start stage that played cleanly but was never accepted by the master
				// stops the queue with a message. The message tells whether the device never asked
				// (not called) or the request was refused.
				if (error == AS24StateError.None && panelStage.IsStartStage && panelStage.IsHardwareStart == false && _isStartStarted == false)
				{
					LogError2File(_isStartCalled ? "Старт не прошёл" : "Старт не давался");
					var msg = _isStartCalled ? Resources.AS24Device_Execute_Старт_не_прошёл : Resources.AS24Device_Execute_Старт_не_давался;
					Log(msg, false);
					return new PeripheralStageExecutionResult { Message = msg, Result = PeripheralExecutionResult.StopMessage };
				}

				// A hardware-start stage whose analysis never began, as seen by OnStartAnalysis,
				// is reported as an Error.
				if (error == AS24StateError.None && panelStage.IsStartStage && panelStage.IsHardwareStart && _isAnalysisStarted == false)
				{
					LogError2File("Аппаратный старт не прошёл");
					return new PeripheralStageExecutionResult { Message = AS2MResources.AS2DeviceBase_Execute_Аппаратный_старт_не_прошел, Result = PeripheralExecutionResult.Error };
				}

				LogInfo2File("Execute Проигрывание метода завершено. Player.State='{0}' ('{1}')", Player.State, Id);

				if (Player.State == PlayerState.Finished && error == AS24StateError.None)
					return new PeripheralStageExecutionResult { Result = PeripheralExecutionResult.Success };

				LogInfo2File("Execute AS24Connection.Error='{0}' ('{1}')", AS24Connection.Error, Id);
				// An empty vial is downgraded to a Warning; any other failure counts as an Error.
				result = AS24Connection.Error == AS24StateError.EmptyVial ? PeripheralExecutionResult.Warning : PeripheralExecutionResult.Error;

				if (error != AS24StateError.None)
				{
					error_message = String.Format(Resources.AS24Device_Execute_Ошибка__0_1, AS24DeviceHelper.ConvertToString(error), (int)error);
					Log(Resources.AS24Device_Execute_Ошибка__0_1, result == PeripheralExecutionResult.Error, (int)error, AS24DeviceHelper.ConvertToString(error));
				}

			}
			catch (Exception ex)
			{
				LogError2File(ex);
				result = PeripheralExecutionResult.Error;
			}
			finally
			{
				ClearAllDeviceState();

				// The device is released after a start stage or a warning. Other stages keep it
				// held for the stage that follows.
				if (panelStage.IsStartStage || result == PeripheralExecutionResult.Warning)
					FreeDevice();
			}
			AS24Connection.Reset();

			// With no device error, a lost channel is reported through the message text while the
			// result is kept.
			if (string.IsNullOrEmpty(error_message))
				return new PeripheralStageExecutionResult
				{
					Result = result,
					Message = Communication.Channel.IsConnected ? "" : Resources.AS24Device_Execute_Lost_connection
				};

			return new PeripheralStageExecutionResult
			{
				Message = Resources.AS24Device_Execute_Ошибка__0_vial_1,
				MessageParams = new[] { AS24DeviceHelper.ConvertToString(error), panelStage.VialNumber.ToString() },
				Result = result,
			};

		}

		/// <summary>
		/// Plays a sample preparation program outside the schedule. It refuses a wrong device type,
		/// skips while the schedule runs, sends a stop if the device is already busy, and skips if
		/// the plugin already holds the device. Otherwise it claims the device and blocks until the
		/// program ends.
		/// </summary>
		public override void ExecuteSamplePreparation(object samplePreparation)
		{
			// The completion callback fires before the exception, so listeners are not left
			// waiting.
			if (AS24Connection.IsCorrectDevice == false)
			{
				CallOnSamplePreparationExecuted();

				throw new PeripheryException(AS2MResources.AS2DeviceBase_Check_Несоответствующий_тип_устройства);
			}

			if (Communication.Master.Scheduler.IsBusy)
			{
				return;
			}

			var couldBusyDevice = this as IPeripheralBusyDevice;
			if (couldBusyDevice != null && couldBusyDevice.IsBusy)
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

			TakeDevice();

			try
			{
				var progr = CompileSamplePreparation(samplePreparation);

				// An empty or missing program returns early. The finally block still frees the
				// device and raises the completion callback.
				if (progr == null)
					return;

				var e = progr.Elements;
				if (e == null || !(e.Any()))
					return;


				Player.Stop(false);

				SetMainDeviceState(
					"{0}: \"{1}\"; ",
					Resources.AS24Device_Execute_Пробоподготовка,
					progr.Name
				);

				Player.Enqueue(progr.Elements.Cast<SeqObject>().ToArray(), true);
				Player.Init(AS24Connection.Send, AS24Connection.IsFree);

				AS24Connection.Start(Player);
				AS24Connection.SetPauseFlag(false);

				Player.Play();

				while (Player.IsPlaying)
					Thread.Sleep(50);

				return;
			}
			catch (Exception exc)
			{
				LogError2File(exc);
			}
			finally
			{
				FreeDevice();

				ClearAllDeviceState();

				CallOnSamplePreparationExecuted();
			}
		}

		/// <summary>
		/// Picks the first loaded vial marked Sample, or null if there is none.
		/// </summary>
		LoadableVial GetLoadableSampleVial(IEnumerable<LoadableVial> vials)
		{
			return vials.FirstOrDefault(pos => pos.VialPurpose == VialPurpose.Sample);
		}

		/// <summary>
		/// Picks the first loaded vial marked Standard, or null if there is none.
		/// </summary>
		LoadableVial GetLoadableStandardVial(IEnumerable<LoadableVial> vials)
		{
			return vials.FirstOrDefault(pos => pos.VialPurpose == VialPurpose.Standard);
		}

		/// <summary>
		/// Raw channel bytes go to the connection wrapper, which is created on first use.
		/// </summary>
		protected override void ChannelDataReceived(byte[] data)
		{
			Wrapper.Recive(data);
		}

		protected override void OnStop()
		{
			Player.Stop(Communication.Channel.IsConnected);

			AS24Connection.SetPauseFlag(false);
		}

		/// <summary>
		/// The hardware pause flag is set before the player pauses, so the device knows about the
		/// pause first.
		/// </summary>
		protected override void OnPause()
		{
			AS24Connection.SetPauseFlag(true);
			Player.PauseSmart(Communication.Channel.IsConnected);
		}

		/// <summary>
		/// Clears the pause flag and restarts playback from where the player stopped.
		/// </summary>
		protected override void OnResume()
		{
			AS24Connection.SetPauseFlag(false);
			Player.Play();
		}


		/// <summary>
		/// Times the gap between error popups for the same error code.
		/// </summary>
		Stopwatch sw = new Stopwatch();
		private AS24StateError _lastError;
		private bool _isStartStarted;
		private bool _isStartCalled;
		private bool _isAnalysisStarted;
		/// <summary>
		/// The last drain target used for the 252/253 switch; 0 means no run has recorded one yet.
		/// </summary>
		private long _lastTopWashingDrainVial;

		private string _lastErrorText = string.Empty;

		/// <summary>
		/// The runner field is cleared before it is disposed, so the disposed instance is not
		/// reached again through the field.
		/// </summary>
		protected override void OnDispose()
		{
			base.OnDispose();

			AsyncRuner asyncRuner = _asyncRuner;
			_asyncRuner = null;
			if (asyncRuner != null)
				asyncRuner.Dispose();

			if( AS24Connection is AS24Connection conn ) conn.Dispose();
		}

		/// <summary>
		/// Compiles one setting into program elements. With PrepareAnalysis on, analyse=true keeps
		/// the analysis part of the method and false keeps the preparation part. With it off,
		/// analyse=false finds no stages and throws.
		/// </summary>
		public CompileResult24 Compile(IPeripheralSettings settings, AS24Config config, bool analyse)
		{
			var seting34 = (AS24Settings)settings;

			var compiler = new AS24Compiler();
			// Sets the unit converters for this config. The first divides by PP4 and rounds half
			// away from zero: 10 / 4 = 2.5 becomes 3.
			seqCompiler.Init(
				a => (ushort)Math.Round(a / config.PP4, MidpointRounding.AwayFromZero),
				a => config.Syringe.VolumeToSteps(a, config.PP3),
				a => config.Syringe.SpeedTo(a, config.PP3)
				);

			IEnumerable<Stage> stages = null; 

			if(config.PrepareAnalysis)
				stages = analyse ? GetAnalysisStage(seting34.Method?.Stages) : GetPrepareStage(seting34.Method?.Stages);
			else if(analyse)
				stages = seting34.Method.Stages;

			if (stages == null)
				throw new Exception("AS24 Невозможно найти компилируемый этап");

			compiler.Compile(stages, config, seqCompiler, 1, (ushort)seting34.VialNumber, settings.Volume, 0, 0);

			// FinishProgram gathers the elements the compile produced into the result.
			return new CompileResult24 { Name = seting34.Method.Name, Elements = seqCompiler.FinishProgram() };
		}

		/// <summary>
		/// Keeps the active stages that wash or move the sample, in method order.
		/// </summary>
		protected IEnumerable<Stage> GetPrepareStage(IEnumerable<Stage> stages)
		{
			foreach (var a in stages.Where(a => a.IsActive))
				if (a.StageType.HasFlag(StageType.Washing) || a.StageType.HasFlag(StageType.MoveSample))
					yield return a;
		}

		/// <summary>
		/// Keeps active MoveSample stages and skips other stages until the first EnterNeedle stage.
		/// From there on every active stage is kept. Example: Wash, Move, Wash, Enter, Wash gives
		/// Move, Enter, Wash.
		/// </summary>
		protected IEnumerable<Stage> GetAnalysisStage(IEnumerable<Stage> stages)
		{
			var isHardware = false;
			foreach (var a in stages.Where(a => a.IsActive))
			{
				if (isHardware)
				{
					yield return a;
					continue;
				}

				if (a.StageType.HasFlag(StageType.MoveSample))
				{
					yield return a;
					continue;
				}

				if (a.StageType.HasFlag(StageType.EnterNeedle) == false)
					continue;

				isHardware = true;
				yield return a;
			}
		}
		/// <summary>
		/// Compiles a sample preparation with the current Config, vial 0 and volume 0. A null or
		/// non-method input returns null.
		/// </summary>
		protected virtual CompileResult24 CompileSamplePreparation(object samplePreparation)
		{
			var compiler = new AS24Compiler();
			var pm = samplePreparation as BasePeripheryMethod;

			if (pm == null)
				return null;

			var config = Config;

			seqCompiler.Init(
				a => (ushort)Math.Round(a / config.PP4, MidpointRounding.AwayFromZero),
				a => config.Syringe.VolumeToSteps(a, config.PP3),
				a => config.Syringe.SpeedTo(a, config.PP3)
				);

			compiler.Compile(pm.Stages, config, seqCompiler, 1, 0, 0, 0, 0);

			return new CompileResult24 { Name = pm.Name, Elements = seqCompiler.FinishProgram() };
		}


		/// <summary>
		/// The "default" preparation and null both give an empty, new collection; any other
		/// preparation returns its own stage collection.
		/// </summary>
		protected ObservableCollection<Stage> GetSamplePreparationStage(ISamplePreparationBase samplePreparation)
		{
			if (samplePreparation != null && samplePreparation.Id == "default")
			{
				return new ObservableCollection<Stage>();
			}

			return samplePreparation == null ? (new ObservableCollection<Stage>()) : (samplePreparation.Stages);
		}

		private bool _isBusy;
		public bool IsBusy
		{
			get { return _isBusy; }
			private set
			{
				_isBusy = value;
				OnPropertyChanged("IsBusy");
			}
		}

		private string _deviceState;
		public string DeviceState
		{
			get { return _deviceState; }
			set { _deviceState = value; OnPropertyChanged("DeviceState"); }
		}

		private string _mainDeviceState;
		private string[] _mainDeviceStateParams;
		private string _subDevcieState;

		/// <summary>
		/// Builds a two-line status. The first line is the main text, formatted with its parameters
		/// when any are given; the second is the sub status. DeviceStateParams is the main
		/// parameters followed by the sub text, or null when no main parameters are set.
		/// </summary>
		private void CombineDeviceState()
		{
			var stb = new StringBuilder();
			
			stb.AppendLine(
				_mainDeviceStateParams?.Length > 0
				? string.Format(_mainDeviceState, _mainDeviceStateParams)
				: _mainDeviceState
				);
			stb.Append(_subDevcieState);

			var text = stb.ToString();
			DeviceState = DeviceStateWithParams = text;

			DeviceStateParams = _mainDeviceStateParams?.Concat(new [] { _subDevcieState })?.ToArray();
		}

		/// <summary>
		/// Both are stored together, so the format string always matches its parameters.
		/// </summary>
		protected void SetMainDeviceState(string text, params string[] parameters)
		{
			_mainDeviceState = text;
			_mainDeviceStateParams = parameters;

			CombineDeviceState();
		}

		protected void SetSubDeviceState(string text)
		{
			_subDevcieState = text;

			CombineDeviceState();
		}

		/// <summary>
		/// Resets both lines and the parameters, so the status shows only an empty first line.
		/// </summary>
		protected void ClearAllDeviceState()
		{
			_mainDeviceState = _subDevcieState = string.Empty;
			_mainDeviceStateParams = null;
			
			CombineDeviceState();
		}
		#endregion

		public const string DeviceStateWithParamsPropertyName = "DeviceStateWithParams";
		private string _deviceStateWithParams;
		public string DeviceStateWithParams
		{
			get { return _deviceStateWithParams; }
			set { _deviceStateWithParams = value; OnPropertyChanged(DeviceStateWithParamsPropertyName); }
		}
		public const string DeviceStateParamsPropertyName = "DeviceStateParams";
		private string[] _deviceStateParams;
		public string[] DeviceStateParams
		{
			get { return _deviceStateParams; }
			set { _deviceStateParams = value; OnPropertyChanged(DeviceStateParamsPropertyName); }
		}

		/// <summary>
		/// Only a change to PrepareAnalysis or MaxVialNumber tells listeners that stages must be
		/// rebuilt, since those two change what GetStages and GetPreStages return.
		/// </summary>
		protected override void OnConfigChanged(AS24Config config, PropertyChangedEventArgs e)
		{
			if (config == null || e == null)
				return;

			if (e.PropertyName == "PrepareAnalysis"
				|| e.PropertyName == "MaxVialNumber")
				CallOnStagesChanged();
		}

		public event Action<IPeripheralStagesChangedNotifierDevice> OnStagesChanged;

		protected void CallOnStagesChanged()
		{
			var h = OnStagesChanged;

			if (h != null)
				h(this);
		}

		/// <summary>
		/// With the preparation stage on, two runs can overlap: one in preparation and one in
		/// analysis.
		/// </summary>
		public int MaxParallelsCount { get { return Config.PrepareAnalysis ? 2 : 1; } }

		#region IPeripheralFirmwareRequestingDevice

		public bool NeedFirmwareUpgrade { get { return false; } }

		public byte[] GetFirmwareBytes()
		{
			return null;
		}

		public string Version
		{
			get { return HardConfig?.VersionStr(); }
		}

		/// <summary>
		/// Passes the loading flag to the connection field directly, without the lazy property.
		/// </summary>
		public void LoadStatus(bool flag)
		{
			_as24connection.IsLoading = flag;
		}

		public override string GetSettings()
		{
			return null;
		}

		public override void DataFromUI(string data)
		{
		}

		/// <summary>
		/// Sends the service model's sensors and mode to the UI as JSON.
		/// </summary>
		private void UpdateData()
		{
			DataToUI(UiSerializer.ToJSONString(new ASUIData
			{
				Id = ASUICommand.ServiceData,
				Data = new ASUIServiceData<ServiceCheckParameter[], object>
				{
					Sensors = ServiceModel.Parameters,
					ServiceMode = ServiceModel.ServiceMode,
				}
			}));
		}

		public override void Dispose()
		{
			base.Dispose();
			ServiceModel.OnUpdateData -= UpdateData;
		}

		/// <summary>
		/// Sends a UI service command to the service model. For calibration moves, the argument's
		/// runtime type picks the overload; any other type does nothing.
		/// </summary>
		public void ServiceRun(AsUIServiceCommand data)
		{
			var args = data.Parameter;

			switch (data.Part)
			{
				case ServicePart.ConfigUpdate:
					ServiceModel.GetPositions(null);
					break;
				case ServicePart.ResetPosition:
					ServiceModel.ResetPositions();
					break;
				case ServicePart.TestEngine:
					ServiceModel.TestEngine((EngineTest)args);
					break;
				case ServicePart.MoveCalibrationPos:
					if (args is PosType)
						ServiceModel.MoveCalibrationPos((PosType)args);
					else if (args is Pos24Type)
						ServiceModel.MoveCalibrationPos((Pos24Type)args);
					break;
				case ServicePart.TestClapan:
					ServiceModel.TestClapan((ClapanTest)args);
					break;
			}
		}


		#endregion

		private void LogReceivedBytes(byte[] bytes)
		{
			LogInfo2File("in<={0}", Utils.ToHexShort(bytes));
		}

		private void LogSentBytes(byte[] bytes)
		{
			LogInfo2File("out=>{0}", Utils.ToHexShort(bytes));
		}

		/// <summary>
		/// Collapsed under the "state24" key, so repeated state frames do not flood the log.
		/// </summary>
		private void LogReceivedState(AS24StateCadr cadr, byte[] bytes)
		{
			Log2FileCollapsed("state24", "Info*", "in<={0} {1}", StateToString(cadr), Utils.ToHexShort(bytes));
		}

		private void OnConfigReceived(AS24ConfigCadr config)
		{
			CallConfigChanged();
		}

		private void LogConnectionMessage(string s)
		{
			LogInfo2File(s);
		}

		/// <summary>
		/// With a vial loader and loaded vials, adds a parameter that lists the loaded vials and
		/// maps vial numbers to the loaded positions.
		/// </summary>
		protected override IEnumerable<Param> GetModeParameters()
		{
			var parameters = base.GetModeParameters().ToList();

			if (Config.VialLoader && loadedVials?.Count > 0 )
			{
				// Without any parameter info in this category, the base list is returned
				// unchanged.
				var infos = _instrument.GetParamsByCategory((ParamCategory)256);
				if (infos.Any() == false)
					return parameters;

				var channel = Communication.Master.GetDeviceNumber(this);

				var info = infos.FirstOrDefault(pi => pi.Id.ParamId == "LoadableVials");
				if (info != null)
				{
					SetParamInfoUnordered(info);

					// Example: vials 1 at 5 and 2 at 6 give " 1 -> 5 (x); 2 -> 6 (y)". TrimStart
					// removes only the leading ';', so a space stays at the start.
					var outInfo = new Param(info.Id.DeviceId, channel, info.Id.ParamId, info, null)
					{
						Assigned = loadedVials.Aggregate("", (result, currentElement) =>
							result += "; " + string.Format("{0} -> {1} ({2})", currentElement.Number, currentElement.CurrentPosition, AS24DeviceHelper.ConvertToString(currentElement.VialPurpose))
						).TrimStart(new[] { ';' }),
					};

					// Inserted at index 2, so the base list needs at least two entries already.
					parameters.Insert(2, outInfo);
				}

				// The displayed vial number and standard vial are replaced by the current
				// positions of the loaded sample and standard vials.
				var param = parameters.FirstOrDefault(pi => pi.Id.ParamId == "VialNumber");
				if (param != null)
				{
					var loadableVial = GetLoadableSampleVial(loadedVials);
					if (loadableVial != null)
						param.Assigned = loadableVial.CurrentPosition;
				}

				var st = parameters.FirstOrDefault(pi => pi.Id.ParamId == "SamplingSandwichWithStandart_StandartVial");
				if (st != null)
				{
					var loadableVial = GetLoadableStandardVial(loadedVials);
					if (loadableVial != null)
						st.Assigned = loadableVial.CurrentPosition;
				}

			}
			return parameters;
		}

		/// <summary>
		/// Builds its own property list and always passes AS24Syringe and the merged config to the
		/// base. Loader properties are listed only when a vial loader is configured.
		/// </summary>
		protected override IEnumerable<Param> GetConfigParameters<TSyringe>(Func<List<ModeConfPropertyDescription>> propInfoFunc, BaseASConfig config = null, bool isSyringe = true)
		{
			return base.GetConfigParameters<AS24Syringe>(() =>
			{
				var type = (Config).GetType();

				var result = new List<ModeConfPropertyDescription>
				{
					new ModeConfPropertyDescription(type.GetProperty("MaxVialNumber"), null),
					new ModeConfPropertyDescription(type.GetProperty("SlivVialDepth"), null),
					new ModeConfPropertyDescription(type.GetProperty("SolventVialDepth"), null),
					new ModeConfPropertyDescription(type.GetProperty("HardwareStart"), null),
					new ModeConfPropertyDescription(type.GetProperty("PrepareAnalysis"), null),
					new ModeConfPropertyDescription(type.GetProperty("PrepareAnalysisTimeMin"), null)
				};

				if (Config.VialLoader)
				{
					var propertiesDict = new List<ModeConfPropertyDescription>
					{
						new ModeConfPropertyDescription(type.GetProperty("VialLoader"), null),
						new ModeConfPropertyDescription(type.GetProperty("VialLoadingPositions"), null),
						new ModeConfPropertyDescription(type.GetProperty("LoadingSamplerNumber"), null),
						new ModeConfPropertyDescription(type.GetProperty("LoadingVialPositionCount"), null),
						new ModeConfPropertyDescription(type.GetProperty("ThermoLotok"), null),
					};
					result.AddRange(propertiesDict);
				}
				return result;
			}, AS24Config.Merge(Config, HardConfig), true);
		}

		private List<ModeConfPropertyDescription> GetPropertyDictionaryVL<TSyringe>() where TSyringe : ISyringe
		{
			var type = (Config).GetType();

			var result = new List<ModeConfPropertyDescription>
			{
				new ModeConfPropertyDescription(type.GetProperty("MaxVialNumber"), null),
				new ModeConfPropertyDescription(type.GetProperty("SlivVialDepth"), null),
				new ModeConfPropertyDescription(type.GetProperty("SolventVialDepth"), null),
				new ModeConfPropertyDescription(type.GetProperty("HardwareStart"), null),
				new ModeConfPropertyDescription(type.GetProperty("PrepareAnalysis"), null),
				new ModeConfPropertyDescription(type.GetProperty("PrepareAnalysisTimeMin"), null)
			};

			if (Config.VialLoader)
			{
				var propertiesDict = new List<ModeConfPropertyDescription>
				{
					new ModeConfPropertyDescription(type.GetProperty("VialLoader"), null),
					new ModeConfPropertyDescription(type.GetProperty("VialLoadingPositions"), null),
					new ModeConfPropertyDescription(type.GetProperty("LoadingSamplerNumber"), null),
					new ModeConfPropertyDescription(type.GetProperty("LoadingVialPositionCount"), null),
					new ModeConfPropertyDescription(type.GetProperty("ThermoLotok"), null),
				};
				result.AddRange(propertiesDict);
			}
			return result;
		}
	}
}
