/*
 * Runs one scheduled analysis as an ordered chain of sync points: transfer the instrument mode,
 * wait for ready, wait for the analysis to start, then wait for it to end. Peripheral device
 * stages and pre-stages are spliced into that chain. The peripheral device is resolved through the
 * parent scheduler's device factory from the plugin id, number or connection, and its settings
 * decide which stages the device produces. Engine events start, stop, pause and resume the device,
 * while a subscription to start-channel changes records when this channel enters Analysis. Cycles
 * walk a compiled vial list and refresh the stages for each vial, and AnalysisTaskProxy carries
 * the task state in both directions.
 */
namespace Rennodex.Panel.Aggregator.Scheduler.Tasks.Analysis
{
	using Analytic4.DBClient;
	using Analytic4.Model;
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Linq;
	using System.Text.RegularExpressions;
	using System.Threading;
	using System.Xml.Serialization;
	using Rennodex.Converter.Logger;
	using Rennodex.Panel.Aggregator.Scheduler.Engines;
	using Rennodex.Panel.Aggregator.Scheduler.Helpers;
	using Rennodex.Panel.Aggregator.Scheduler.Model;
	using Rennodex.Panel.Aggregator.Scheduler.Proxy;
	using Rennodex.Panel.Common;
	using Rennodex.Panel.Common.Helpers;
	using Rennodex.Panel.Common.Primitives;
	using Rennodex.Panel.Common.Primitives.Helpers;
	using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;
	using Rennodex.Panel.Instrument.Aggregator.Nc.Helpers;
	using Rennodex.Panel.Peripheral.Common;
	using Rennodex.Panel.Peripheral.Common.Exceptions;
	using Rennodex.PeripheryPlugin.Common;
	using Rennodex.Panel.Plugin.Common;
	using Rennodex.Panel.Aggregator.Scheduler.Communication;
	using Rennodex.Panel.Instrument.Aggregator;
	using Rennodex.Panel.Instrument.Aggregator.Helpers;
	using Rennodex.Panel.Instrument.Aggregator.Nc;

	/// <summary>
	/// Scheduler task for one analysis on one start channel. StartChannel is one-based, so every
	/// read of the aggregator's StartChannels list indexes it with StartChannel - 1, or with
	/// PeripheralSettings.StartChannel - 1.
	/// </summary>
	[Serializable]
	public class AnalysisTask : SchedulerTask, IStartChannelDependentTask
	{
		/// <summary>
		/// Name passed to SetProperty when the whole SingleActions collection is replaced, so
		/// listeners receive a notification under this name.
		/// </summary>
		public const string SingleActionsPropertyName = "SingleActions";

		/// <summary>
		/// The "waiting for ready" point. AddStage inserts peripheral stages directly after it, so
		/// its current index marks where the device stages begin.
		/// </summary>
		private readonly SchedulerSyncPoint _borderSyncPoint;
		/// <summary>
		/// Set by StartChannelPropertyChanged when this channel moves into Analysis. EngineStarted
		/// and WaitReady clear it, so WaitForAnalysis can return at once if the change was already
		/// seen before that step runs.
		/// </summary>
		private bool _analysisStarted;
		/// <summary>
		/// Callback returned by AnalysisPreparer.PrepareAnalysis in RunMode. EngineFinish invokes
		/// it.
		/// </summary>
		private Action _analysisFinishedAction;
		/// <summary>
		/// True after PreRunMethod has transferred the mode without a stop being requested. RunMode
		/// uses it to decide whether a second transfer is needed, then clears it.
		/// </summary>
		private bool _methodRunning;
		/// <summary>
		/// Vials of the current cycle. GetNextCycleStep marks each one Completed and compiles a
		/// fresh list from Vials once none are left.
		/// </summary>
		private IList<Vial> _vialsItems = new List<Vial>();
		/// <summary>
		/// Sync points in run order, exposed to the base task through InternalSyncPoints.
		/// FillPluginStages and RemovePluginStages insert and remove stage points in place in this
		/// collection.
		/// </summary>
		private readonly ObservableCollection<SchedulerSyncPoint> _internalSyncPoints = new ObservableCollection<SchedulerSyncPoint>();

		/// <summary>
		/// Builds the four fixed sync points in run order. It then subscribes to engine events,
		/// single-action changes and instrument method changes; Dispose detaches only the
		/// method-change handler.
		/// </summary>
		public AnalysisTask()
		{
			SampleInfos.Owner = this;
			SingleActions.Owner = this;
			_internalSyncPoints.Add(new SchedulerSyncPoint
			{
				Id = "{ff86b2e3-d407-40f6-a1d0-99f7fad4e5bf}",
				Name = Properties.Resources.TransferMode,
				Work = RunMode
			});
			SchedulerSyncPoint borderSyncPoint;
			_internalSyncPoints.Add(borderSyncPoint = new SchedulerSyncPoint
			{
				Id = "{0c8bfeee-876f-4c88-b78a-0d382b5f1e8f}",
				Name = Properties.Resources.WaitingForReady,
				Work = WaitReady
			});
			_internalSyncPoints.Add(new SchedulerSyncPoint
			{
				Id = "{f0d95849-ed31-4bfa-a951-5dd1058bdbdc}",
				Name = Properties.Resources.WaitingStart,
				Work = WaitForAnalysis
			});
			_internalSyncPoints.Add(new SchedulerSyncPoint
			{
				Id = "{23fcf168-8352-411c-a7f3-7cabeefe29d9}",
				Name = Properties.Resources.WaitingStop,
				Work = WaitForAnalysisFinished
			});
			// Kept as a field so AddStage can look up its position at insert time. Pre-stages are
			// anchored on SyncPoints[0] instead.
			_borderSyncPoint = borderSyncPoint;
			// ReSharper disable once AssignNullToNotNullAttribute
			Engine.OnStart += EngineStarted;
			// ReSharper disable once AssignNullToNotNullAttribute
			Engine.OnStop += EngineStopped;
			// ReSharper disable once AssignNullToNotNullAttribute
			Engine.OnPause += EnginePaused;
			// ReSharper disable once AssignNullToNotNullAttribute
			Engine.OnResume += EngineResume;
			// ReSharper disable once AssignNullToNotNullAttribute
			Engine.OnFinish += EngineFinish;
			// ReSharper disable once AssignNullToNotNullAttribute
			_singleActions.CollectionChanged += SingleActionsCollectionChanged;
			InstrumentMethodStorage.MethodChanged += InstrumentMethodChanged;
		}

		private bool? ProcessByMethod()
		{
			A4CalcClient client = new A4CalcClient();
			client.SetSetupHeaders(
				AuthClientWrappers.Instance[ChromatogramUploader.AuthUrl].FillHeaders);
			client.SetupUrl(ChromatogramUploader.AnalyticUrl);

			foreach (var info in SampleInfos)
			{
				var result = client.ProcessByMethod(info.Project,
					info.ChromatogramId,
					Array.Empty<int>(),
					int.TryParse(info.Method, out var m) ? m : -1,
					null,
					"ru");
				if (result.HasException)
				{
					EventsLogger.Error(this, result.WebException, "{ED7F554C-00FB-469F-A150-88F298E80D8F}");
				}
			}

			return true;
		}

		/// <summary>
		/// Reapplies instrument method values only on samples whose InstrumentMethod equals the
		/// changed method name.
		/// </summary>
		private void InstrumentMethodChanged(string methodName)
		{
			SampleInfos
				.Where(si => si.InstrumentMethod == methodName)
				.ProcessAll(si => si.ApplyInstrumentMethodValues());
		}

		/// <summary>
		/// Resolves the device from the parent's DeviceFactory. Passive plugins are resolved by the
		/// plugin alone, direct-connected plugins by PeripheralConnection, and all others by
		/// PeripheralNumber; with no plugin the device is null. If the result equals the current
		/// device, only the stages are refreshed. Otherwise device, settings and plugin are
		/// replaced in that order, and the PeripheralSettings setter refills the stages.
		/// </summary>
		private void CreatePeripheral(object state)
		{
			var plugin = PeripheralPluginManager.Instance[PeripheralPluginId];
			// ReSharper disable once AssignNullToNotNullAttribute
			SchedulerManager scheduler = this.GetParent<SchedulerManager>();
			// Выходим, если родитель еще неопределен
			if (scheduler == null)
			{
				return;
			}
			// 1. Если всё без изменений - выходим
			if (Equals(plugin == null ? null :
						plugin is IPassivePeripheralPlugin ? scheduler.DeviceFactory[(IPassivePeripheralPlugin)plugin] :
						plugin is IDirectConnectedPlugin ? scheduler.DeviceFactory[plugin, PeripheralConnection] : scheduler.DeviceFactory[plugin, PeripheralNumber],
					PeripheralDevice))
			{
				FillPluginStages();
				return;
			}
			PeripheralDevice =
				plugin == null ? null :
				plugin is IPassivePeripheralPlugin ? scheduler.DeviceFactory[(IPassivePeripheralPlugin)plugin] :
				plugin is IDirectConnectedPlugin ? scheduler.DeviceFactory[plugin, PeripheralConnection] : scheduler.DeviceFactory[plugin, PeripheralNumber];
			PeripheralSettings = PeripheralDevice == null || plugin == null ? null : plugin.GetPeripheralSettings(PeripheralDevice);
			PeripheralPlugin = plugin;
		}

		/// <summary>
		/// For each sample, queues background work that waits until IsAnalysis turns false and then
		/// removes that sample from the analysis preparer, so the removal does not happen while the
		/// channel is still inside the analysis time. It then runs the prepared finish callback and
		/// detaches the start-channel handlers. When no callback was prepared, the method returns
		/// before detaching them.
		/// </summary>
		private void EngineFinish(SchedulerTaskEngine obj)
		{
			var scheduler = this.GetParent<SchedulerManager>();
			foreach (var info in SampleInfos)
			{
				PanelThreadHelper.QueueUserWorkItem(() =>
				{
					WaitHelper.Wait(() => !IsAnalysis(), 1000, null);
					scheduler?.AnalysisPreparer.RemoveAnalysis(info.Id);
				});
			}
			if (_analysisFinishedAction == null)
			{
				return;
			}
			// ReSharper disable once PossibleNullReferenceException
			_analysisFinishedAction();

			if (scheduler != null)
			{
				// ReSharper disable once PossibleNullReferenceException
				scheduler.Aggregator.Aggregator.Engine.StartChannels.ProcessAll(sch => sch.PropertyChanged -= StartChannelPropertyChanged);
			}
		}

		/// <summary>
		/// Returns true only while the channel stage is Analysis and its elapsed minutes are below
		/// the first sample's analysis_time. For example, with analysis_time 20, a Time of 12.5 min
		/// gives true and 20.5 min gives false. A null analysis_time makes the lifted comparison
		/// false.
		/// </summary>
		private bool IsAnalysis()
		{
			var scheduler = this.GetParent<SchedulerManager>();

			// ReSharper disable once PossibleNullReferenceException
			if (scheduler.Aggregator.StartChannels[StartChannel - 1].Stage == InstrumentStage.Analysis)
			{
				return scheduler.Aggregator.StartChannels[StartChannel - 1].Time.TotalMinutes < SampleInfos[0].Passport.analysis_time;
			}
			return false;
		}

		/// <summary>
		/// Clears the analysis flag, starts the device master and resets the cycle counters. It
		/// detaches each start-channel handler before attaching it again, so repeated starts leave
		/// exactly one subscription per channel.
		/// </summary>
		private void EngineStarted(SchedulerTaskEngine obj)
		{
			_analysisStarted = false;
			// ReSharper disable once PossibleNullReferenceException
			// ReSharper disable once AssignNullToNotNullAttribute

			// Старт перефирийного устройства
			((PeripheralMaster)PeripheralDevice.Communication.Master).Start();

			ResetCycles();
			var scheduler = this.GetParent<SchedulerManager>();
			if (scheduler != null)
			{
				// ReSharper disable once PossibleNullReferenceException
				scheduler.Aggregator.Aggregator.Engine.StartChannels.ProcessAll(sch => sch.PropertyChanged -= StartChannelPropertyChanged);
				// ReSharper disable once PossibleNullReferenceException
				scheduler.Aggregator.Aggregator.Engine.StartChannels.ProcessAll(sch => sch.PropertyChanged += StartChannelPropertyChanged);
			}
		}

		/// <summary>
		/// Sets the flag only for a channel whose Number equals StartChannel, and only on a Stage
		/// change whose old value is not Analysis and whose new value is. Plain
		/// PropertyChangedEventArgs carry no old or new values, so they are ignored.
		/// </summary>
		private void StartChannelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (!(sender is StartChannel sc))
			{
				return;
			}
			if (sc.Number != StartChannel)
			{
				return;
			}
			if (!(e is PropertyChangedEventArgsEx ea))
			{
				return;
			}
			if (ea.PropertyName != nameof(sc.Stage))
			{
				return;
			}
			if (InstrumentStage.Analysis.Equals(ea.OldValue))
			{
				return;
			}
			if (!InstrumentStage.Analysis.Equals(ea.NewValue))
			{
				return;
			}
			_analysisStarted = true;
		}

		/// <summary>
		/// Pause and resume reach the device only when one is resolved. Start and stop, by
		/// contrast, dereference PeripheralDevice and its master directly.
		/// </summary>
		private void EngineResume(SchedulerTaskEngine obj)
		{
			PeripheralDevice?.Resume();
		}

		private void EnginePaused(SchedulerTaskEngine obj)
		{
			PeripheralDevice?.Pause();
		}

		private void EngineStopped(SchedulerTaskEngine obj)
		{
			// Останов перефирийного устройства
			((PeripheralMaster)PeripheralDevice.Communication.Master).Stop();
		}

		private string _peripheralPluginId;
		public string PeripheralPluginId
		{
			get { return _peripheralPluginId; }
			// Every assignment, including one that repeats the current id, clears the stage points
			// and resolves the device again.
			set
			{
				SetProperty(ref _peripheralPluginId, value, nameof(PeripheralPluginId));
				// Необходимо удалить все стадии, чтобы при последующес перезапуске планировщика "завести" задачу с разными плагинами для переферии
				RemovePluginStages();
				CreatePeripheral();
			}
		}

		private void CreatePeripheral()
		{
			CreatePeripheral(null);
		}

		/// <summary>
		/// After the base reset, clears each sample's local packet id and name.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			SampleInfos.ProcessAll(si =>
			{
				si.LocalPacketId = null;
				si.LocalPacketName = null;
			});
		}

		private IPeripheralPlugin _peripheralPlugin;
		[XmlIgnore]
		[Browsable(false)]
		public IPeripheralPlugin PeripheralPlugin
		{
			get { return _peripheralPlugin; }
			// IsDirectConnected is computed from the plugin, so its change is raised together with
			// PeripheralPlugin.
			private set { SetProperty(ref _peripheralPlugin, value, nameof(PeripheralPlugin), nameof(IsDirectConnected)); }
		}

		private string _peripheralSettingsModeStr;
		[Browsable(false)]
		public string PeripheralSettingsModeStr
		{
			// While settings exist, the live mode state is returned. Otherwise the stored string
			// is returned, and the PeripheralSettings setter copies that string into settings
			// assigned later. Unlike PeripheralSettings, this property is not XmlIgnore'd.
			get => PeripheralSettings != null ? PeripheralSettings.ModeState : _peripheralSettingsModeStr;
			set => SetProperty(ref _peripheralSettingsModeStr, value, nameof(PeripheralSettingsModeStr));
		}

		private string _periperalSettingsAnalysisStr;
		[Browsable(false)]
		public string PeriperalSettingsAnalysisStr
		{
			// Same pattern as the mode string, but for the analysis state.
			get => PeripheralSettings != null ? PeripheralSettings.AnalysisState : _periperalSettingsAnalysisStr;
			set => SetProperty(ref _periperalSettingsAnalysisStr, value, nameof(PeriperalSettingsAnalysisStr));
		}

		private IPeripheralSettings _peripheralSettings;
		[XmlIgnore]
		public IPeripheralSettings PeripheralSettings
		{
			get => _peripheralSettings;
			// Moves the SettingsChanged handler from the old settings to the new ones, so any
			// change on the settings refills the stages. New settings receive the stored mode and
			// analysis strings and the current StartChannel. StartChannel is raised and the stages
			// are refilled even when the value is null; in that case FillPluginStages returns
			// false.
			set
			{
				if (_peripheralSettings is INotifyPropertyChanged npcOld)
				{
					npcOld.PropertyChanged -= SettingsChanged;
				}
				SetProperty(ref _peripheralSettings, value, nameof(PeripheralSettings));
				if (_peripheralSettings is INotifyPropertyChanged npcNew)
				{
					npcNew.PropertyChanged += SettingsChanged;
				}
				if (value != null)
				{
					value.AnalysisState = _periperalSettingsAnalysisStr;
					value.ModeState = _peripheralSettingsModeStr;
					value.StartChannel = StartChannel;
				}
				RaisePropertyChanged(nameof(StartChannel));
				FillPluginStages();
			}
		}

		private string _vials = "1";
		public string Vials
		{
			get => _vials;
			// Null or empty input is stored as "1", the same value as the initial default.
			set => SetProperty(ref _vials, string.IsNullOrEmpty(value) ? "1" : value, nameof(Vials));
		}

		private AnalysisChromatogramPurpose _purpose;
		public AnalysisChromatogramPurpose Purpose
		{
			get => _purpose;
			// Writes the converted injection type into each sample passport before storing the
			// value, then calls UpdateAll on every sample.
			set
			{
				foreach (var info in SampleInfos)
				{
					info.Passport.injection_type = ChromatogramPurposeToInjectionTypeConverter.ToInjectionType(value);
				}
				SetProperty(ref _purpose, value, nameof(Purpose));
				UpdateSampleInfos();
			}
		}

		private bool _isHighPriority;
		[XmlIgnore]
		[Browsable(false)]
		public bool IsHighPriority
		{
			get => _isHighPriority;
			set => SetProperty(ref _isHighPriority, value, nameof(IsHighPriority));
		}

		private void UpdateSampleInfos()
		{
			SampleInfos.ProcessAll(si => si.UpdateAll());
		}

		private void SettingsChanged(object sender, PropertyChangedEventArgs e)
		{
			FillPluginStages();
		}

		/// <summary>
		/// Rebuilds the stage sync points from the device for the current settings. It returns
		/// false when the settings or the device are missing, or when either stage query throws. A
		/// thrown error is shown as a popup and logged, and whichever list was obtained is still
		/// applied. SyncPoints change is raised in finally, so it is also raised on the early
		/// return.
		/// </summary>
		public bool FillPluginStages()
		{
			try
			{
				var result = true;
				if (PeripheralSettings == null || PeripheralDevice == null)
				{
					return false;
				}
				// For non-passive plugins, copies the settings volume into every passport and
				// pushes the first vial of the Vials spec into the settings, falling back to 1
				// when the spec compiles to nothing.
				if (!(PeripheralPlugin is IPassivePeripheralPlugin))
				{
					SampleInfos.ProcessAll(si => si.Passport.volume = new DeltaValue { value = PeripheralSettings.Volume });
					var vial = Vial.Compile(Vials).FirstOrDefault();
					PeripheralSettings.VialNumber = vial?.Number ?? 1;
				}
				// Only devices implementing IPreStagesDevice supply pre-stages. For other devices
				// preStages stays null, and existing pre-stage points are left as they are.
				var preStagesDevice = PeripheralDevice as IPreStagesDevice;
				var device = PeripheralDevice;
				IEnumerable<IPanelStage> stages = null;
				IEnumerable<IPanelStage> preStages = null;
				try
				{
					preStages = preStagesDevice?.GetPreStages(PeripheralSettings);
				}
				catch (Exception ex)
				{
					result = false;
					if (ex is PeripheryException pe)
					{
						MessageHelper.PopupMessage(pe.Message, pe.Parameters?.Select(p => p?.ToString()).ToArray(), 0xFFFF0000);
						EventsLogger.Info(this, pe.Message, pe.Parameters);
					}
					else
					{
						MessageHelper.PopupMessage(ex.Message, Ph.P(), 0xFFFF0000);
						EventsLogger.Info(this, ex.Message);
					}
				}
				// GetStages runs under a lock on the device object, so code locking the same
				// instance does not run GetStages concurrently with it.
				lock (device)
				{
					try
					{
						stages = device.GetStages(PeripheralSettings);
					}
					catch (Exception ex)
					{
						if (ex is PeripheryException pe)
						{
							MessageHelper.PopupMessage(pe.Message, pe.Parameters?.Select(p => p?.ToString()).ToArray(), 0xFFFF0000);
							EventsLogger.Info(this, pe.Message, pe.Parameters);
						}
						else
						{
							MessageHelper.PopupMessage(ex.Message, Ph.P(), 0xFFFF0000);
							EventsLogger.Info(this, ex.Message);
						}
						result = false;
					}
				}
				var channel = device?.Communication?.Channel;
				// Each returned stage either refreshes the existing point with the same StageId in
				// place, or becomes a new point inserted at border index + i + 1. Any
				// StageSchedulerSyncPoint whose Id is absent from the returned stages is then
				// removed.
				if (stages != null)
				{
					var existingStages = InternalSyncPoints.OfType<StageSchedulerSyncPoint>().ToArray();
					var stageArray = stages.ToArray();
					for (var i = 0; i < stageArray.Length; i++)
					{
						var stage = stageArray[i];
						var syncPoint = existingStages.FirstOrDefault(sp => sp.Id == stage.StageId);
						if (syncPoint == null)
						{
							AddStage(stage, i, channel, _borderSyncPoint, () => new StageSchedulerSyncPoint(stage, channel));
						}
						else
						{
							InitSyncPoint(syncPoint, stage, channel);
						}
					}
					existingStages
						.Where(sp => stages.All(p => p.StageId != sp.Id))
						.ToArray()
						.ProcessAll(sp => InternalSyncPoints.Remove(sp));
				}
				// Same merge as for the stages, but new pre-stages are positioned relative to
				// SyncPoints[0] rather than the ready border.
				if (preStages != null)
				{
					var existingPreStages = InternalSyncPoints.OfType<PreStageSchedulerSyncPoint>().ToArray();
					var preStageArray = preStages.ToArray();
					for (var i = 0; i < preStageArray.Length; i++)
					{
						var stage = preStageArray[i];
						var syncPoint = existingPreStages.FirstOrDefault(sp => sp.Id == stage.StageId);
						if (syncPoint == null)
						{
							AddStage(stage, i, channel, SyncPoints[0], () => new PreStageSchedulerSyncPoint(stage, channel));
						}
						else
						{
							InitSyncPoint(syncPoint, stage, channel);
						}
					}
					existingPreStages
						.Where(sp => preStages.All(p => p.StageId != sp.Id))
						.ToArray()
						.ProcessAll(sp => InternalSyncPoints.Remove(sp));
				}
				return result;
			}
			finally
			{
				RaisePropertyChanged(nameof(SyncPoints));
			}
		}

		/// <summary>
		/// Points the sync point at the stage and channel and replaces its Work. The work waits
		/// until the channel is connected (passive plugins skip this), describes the current vial,
		/// executes the stage and logs a message for the result. It returns null for Skipped, true
		/// for Success and false for every other result.
		/// </summary>
		private void InitSyncPoint(StageSchedulerSyncPoint syncPoint, IPanelStage stage, IPeripheralChannel channel)
		{
			var scheduler = this.GetParent<SchedulerManager>();
			syncPoint.Stage = stage;
			syncPoint.Name = stage.Name;
			syncPoint.PeripheralChannel = channel;
			syncPoint.Work = () =>
			{
				WaitHelper.Wait(() => PeripheralDevice?.Communication?.Channel?.IsConnected == true || PeripheralPlugin is IPassivePeripheralPlugin,
					1000, () => Engine.StopPending);
				// Plugins with custom vial handling describe the vial themselves. Otherwise the
				// text is built from CurrentVial.Number.
				var customVialPlugin = PeripheralPlugin as ICustomVialPlugin;
				var vialInfo = customVialPlugin == null
					? new LocalizableString(Properties.Resources.Vial, Ph.P(CurrentVial.Number))
					: customVialPlugin.GetCurrentVialInfo(PeripheralSettings);
				LocalizableMassage message = Formatter.Format(Properties.Resources.ExecutingStarge, syncPoint.Name, vialInfo?.ToString());
				var result = PeripheralDevice.Execute(stage);
				EventsLogger.Info(this, message.ToString());
				// Strips the "{0}" placeholder from the vial template and passes the first
				// parameter separately with a leading space. For example, a template "Vial {0}"
				// with parameter 3 yields "Vial " and " 3".
				var vialText = vialInfo?.Str != null ? Regex.Replace(vialInfo.Str, "\\{0\\}", "") : string.Empty;
				var vialNumberText = vialInfo?.Params?.Length > 0 ? " " + vialInfo.Params[0] : string.Empty;
				switch (result.Result)
				{
					case PeripheralExecutionResult.Success:
						// When the device supplies its own message, Formatter.ToMessage uses it as
						// is. Otherwise a resource text is filled with the stage name and vial
						// parts.
						message = string.IsNullOrEmpty(result.Message)
							? Formatter.Format(Properties.Resources.StageExecutedSuccessfully, syncPoint.Name, vialText, vialNumberText, result.Message)
							: Formatter.ToMessage(result);
						break;
					case PeripheralExecutionResult.Missed:
						message = string.IsNullOrEmpty(result.Message)
							? Formatter.Format(Properties.Resources.StageAnalysisMissed, syncPoint.Name, vialText, vialNumberText, result.Message)
							: Formatter.ToMessage(result);
						break;
					case PeripheralExecutionResult.Skipped:
						// Skipped reuses the Missed text, but unlike Missed it is not logged as an
						// error and makes the work return null.
						message = string.IsNullOrEmpty(result.Message)
							? Formatter.Format(Properties.Resources.StageAnalysisMissed, syncPoint.Name, vialText, vialNumberText, result.Message)
							: Formatter.ToMessage(result);
						break;
					case PeripheralExecutionResult.EquipmentFailure:
						message = string.IsNullOrEmpty(result.Message)
							? Formatter.Format(Properties.Resources.StageEquipmentFailure, syncPoint.Name, vialText, vialNumberText, result.Message)
							: Formatter.ToMessage(result);
						// An equipment failure stops the scheduler engine and shows the message
						// through PanelThreadHelper.BeginInvoke, in addition to logging it.
						scheduler.Scheduler.Engine.Stop(false);
						PanelThreadHelper.BeginInvoke(() => MessageHelper.ShowMessage(message.Message, message.Params));
						break;
					case PeripheralExecutionResult.Interrupted:
						message = Formatter.Format(Properties.Resources.StageInterrupted, syncPoint.Name, vialText, vialNumberText, Formatter.ToMessage(result).ToString());
						break;
					case PeripheralExecutionResult.RestartRequired:
						// Asks the engine to repeat from cycle step 0. If a stop is pending by
						// then, the result is reported as interrupted instead.
						Engine.RestartCyceStep(0);
						message = Engine.StopPending
							? Formatter.Format(Properties.Resources.StageInterrupted, syncPoint.Name, vialText, vialNumberText, result.Message)
							: Formatter.Format(Properties.Resources.StageRestartRequired, syncPoint.Name, vialText, vialNumberText, Formatter.ToMessage(result).ToString());
						break;
					default:
						// Any result value not handled above throws.
						throw new ArgumentOutOfRangeException();
				}
				EventsLogger.Info(this, message.ToString());
				if (scheduler != null)
				{
					// Failure, Missed and RestartRequired are written to the scheduler log as
					// errors. Success, Skipped and Interrupted are not.
					var isError = result.Result == PeripheralExecutionResult.EquipmentFailure
						|| result.Result == PeripheralExecutionResult.Missed
						|| result.Result == PeripheralExecutionResult.RestartRequired;
					scheduler.Log.NewMessageEx(isError, Properties.Resources.Scheduler, message.Message, message.Params);
				}
				return result.Result == PeripheralExecutionResult.Skipped
					? null
					: result.Result == PeripheralExecutionResult.Success;
			};
		}

		public void RemovePluginStages()
		{
			// Takes a snapshot with ToArray so removing points does not modify the collection
			// being enumerated.
			foreach (var syncPoint in InternalSyncPoints.OfType<StageSchedulerSyncPoint>().ToArray())
			{
				InternalSyncPoints.Remove(syncPoint);
			}
		}

		/// <summary>
		/// Reads the border's index before creating the point and inserts the new point at border +
		/// index + 1. For example, with the border at position 1, stage 0 lands at 2. If the border
		/// is not in the collection, IndexOf gives -1 and the point goes to position index.
		/// </summary>
		private void AddStage(IPanelStage stage, int index, IPeripheralChannel channel, SchedulerSyncPoint borderSyncPoint, Func<StageSchedulerSyncPoint> factory)
		{
			var borderIndex = InternalSyncPoints.IndexOf(borderSyncPoint);
			var syncPoint = factory();
			syncPoint.Id = stage.StageId;
			InitSyncPoint(syncPoint, stage, channel);
			InternalSyncPoints.Insert(borderIndex + index + 1, syncPoint);
		}

		private int _peripheralNumber = 1;
		public int PeripheralNumber
		{
			get { return _peripheralNumber; }
			set
			{
				// Values below 1 are stored as 1. The device is resolved again only when
				// SetProperty reports a change.
				if (SetProperty(ref _peripheralNumber, Math.Max(1, value), nameof(PeripheralNumber)))
				{
					CreatePeripheral();
				}
			}
		}

		private ConnectionParameters _peripheralConnection;
		public ConnectionParameters PeripheralConnection
		{
			get
			{
				return _peripheralConnection;
			}
			set
			{
				// The device is resolved again only when SetProperty reports a change of
				// connection.
				if (SetProperty(ref _peripheralConnection, value, nameof(PeripheralConnection)))
				{
					CreatePeripheral();
				}
			}
		}

		private IPeripheralDevice _peripheralDevice;
		[XmlIgnore]
		[Browsable(false)]
		public IPeripheralDevice PeripheralDevice
		{
			get { return _peripheralDevice; }
			// Not XML-serialized. Initialize and the property setters rebuild it through
			// CreatePeripheral.
			set { SetProperty(ref _peripheralDevice, value, nameof(PeripheralDevice)); }
		}

		[Browsable(false)]
		public bool IsDirectConnected => PeripheralPlugin is IDirectConnectedPlugin;

		/// <summary>
		/// Work of the first sync point. It waits out blowing and any running analysis, caches the
		/// first sample for this channel, pauses 3 s and applies the scheduler's configured start
		/// delay. It then unlocks instrument passports, prepares the analysis, transfers the mode
		/// if needed, stamps the sample passports and waits out blowing again. It returns false
		/// when any of these steps fails or is stopped.
		/// </summary>
		private bool? RunMode()
		{
			if (!WaitForConditions())
			{
				return false;
			}
			// Выставляем кеш
			SampleInfoCache.SetSampleInfo(StartChannel - 1,
				SampleInfos[0]);

			Thread.Sleep(3000);

			if (PeripheralSettings == null)
			{
				return false;
			}
			SchedulerManager scheduler = this.GetParent<SchedulerManager>();
			if (scheduler == null)
			{
				return false;
			}
			// The delay is divided by 60.0 before it reaches WaitForTime; for example, 90 becomes
			// 1.5. A stop request during the delay fails the step.
			var delayAfterStop = scheduler.Scheduler.Settings.DelayBeforeTaskStart;
			if (delayAfterStop > 0)
			{
				// задержка перед запуском может быть настроена в планировщике
				EventsLogger.Info(this, $@"Задержка перед стартом задачи {delayAfterStop} с по настройке планировщика");
				var delayRes = WaitHelper.WaitForTime(delayAfterStop / 60.0, () => Engine.StopPending);
				if (!delayRes)
				{
					return false;
				}
			}

			// Unlocks passport permission on every instrument for every start channel, not only
			// for this task's channel.
			scheduler.Aggregator.StartChannels.ProcessAll(sch =>
			{
				scheduler.Aggregator.Instruments.Values.OfType<IPassportPermition>()
				.ProcessAll(i =>
				i.Unlock(sch.Number));
			});

			// Conditions are checked again after the delay and the unlock, so a blowing or
			// analysis phase that began in the meantime is waited out.
			if (!WaitForConditions())
			{
				return false;
			}

			_analysisFinishedAction = scheduler.AnalysisPreparer.PrepareAnalysis(PeripheralSettings.StartChannel, this);

			// Keeps the channel's AnalysisTime equal to the first sample's analysis_time, writing
			// 1 when that value is null. The same sync is repeated after the mode transfer.
			if (scheduler.Aggregator.StartChannels[PeripheralSettings.StartChannel - 1].AnalysisTime != SampleInfos[0].Passport.analysis_time)
			{
				scheduler.Aggregator.StartChannels[PeripheralSettings.StartChannel - 1].AnalysisTime = SampleInfos[0].Passport.analysis_time ?? 1;
			}

			bool methodRunning = false;

			// Transfer is skipped only when a pre-start transfer by this task is still the last
			// mode sent and there are no single actions. A pre-start transfer followed by another
			// task's mode, a mode sent with single actions present, or no pre-start transfer at
			// all each lead to a new transfer.
			if (_methodRunning && scheduler.AnalysisPreparer.LastModeTask == this)
			{
				if (SingleActions.Count == 0)
				{
					EventsLogger.Info(this, "Режим передан перед стартом планировщика, повторно не передаём");
				}
				methodRunning = true;
			}
			else if (_methodRunning)
			{
				EventsLogger.Info(this, "После передачи режима перед стартом в прибор ушёл другой режим, передаём заново");
			}

			bool modeTransferRequired;
			if (methodRunning == false)
			{
				modeTransferRequired = true;
			}
			else
			{
				if (SingleActions.Count == 0)
				{
					modeTransferRequired = false;
				}
				else
				{
					modeTransferRequired = true;
				}
			}

			if (modeTransferRequired)
			{
				try
				{
					// A failed check stops the scheduler and fails the step, unless the failure
					// came with a stop already pending. An exception is only logged and fails the
					// step without stopping the scheduler.
					if (!RunMethod(false))
					{
						if (!Engine.StopPending)
						{
							scheduler.Log.NewMessage("Transfer method error. The transmitted method differs from the method in the device.", true, "AnalysisTask");
							scheduler.Stop();
							return false;
						}
					}
				}
				catch (Exception ex)
				{
					scheduler.Log.NewMessage(ex.Message);
					return false;
				}
			}

			// Stamps each passport with the settings volume and a plan source made of this task's
			// id, the parent event's id and the aggregator profile id.
			foreach (var info in SampleInfos)
			{
				info.Passport.volume = new DeltaValue { value = PeripheralSettings.Volume };
				var @event = this.GetParent<SchedulerEvent>();
				info.Passport.plan_source = new A4PlanSource
				{
					task_id = Id,
					event_id = @event.Id,
					profile_id = scheduler.Aggregator.Profile.Id
				};
			}
			// Cleared so that the next RunMode transfers the mode again unless PreRunMethod runs
			// first.
			_methodRunning = false;
			if (scheduler.Aggregator.StartChannels[PeripheralSettings.StartChannel - 1].AnalysisTime != SampleInfos[0].Passport.analysis_time)
			{
				scheduler.Aggregator.StartChannels[PeripheralSettings.StartChannel - 1].AnalysisTime = SampleInfos[0].Passport.analysis_time ?? 1;
			}
			if (PeripheralDevice.Communication.Channel is InstrumentPeripheralChannel inChannel)
			{
				inChannel.SetStartChannel(StartChannel);
			}

			// For passive plugins, resets to 0 every instrument peripheral channel that is bound
			// to this channel or to int.MaxValue. A failure on one channel is logged through the
			// error callback.
			if (PeripheralPlugin is IPassivePeripheralPlugin)
			{
				scheduler.Devices
					.Select(d => d.Device.Communication.Channel)
					.OfType<InstrumentPeripheralChannel>()
					.Where(ch => ch.GetStartChannel() == StartChannel || ch.GetStartChannel() == int.MaxValue)
					.ProcessAll(ch => ch.SetStartChannel(0), (_, e) => EventsLogger.Error("SetStartChannel", e, "{b82cb41f-641a-42ba-badd-10316c01b5fc}"));
			}
			if (!WaitBlowing(scheduler))
			{
				return false;
			}
			return !Engine.StopPending;
		}

		/// <summary>
		/// Transfers the mode ahead of the scheduler run. A pending stop is cleared first so the
		/// transfer loop can run, and _methodRunning records a successful transfer only if no stop
		/// arrived during it.
		/// </summary>
		public bool PreRunMethod(bool allChannels)
		{
			if (!WaitForConditions())
			{
				return false;
			}

			Engine.ResetStopPending();

			var runMethod = RunMethod(allChannels);
			_methodRunning = runMethod && !Engine.StopPending;

			return runMethod;
		}

		public void ResetMethodRunning()
		{
			_methodRunning = false;
		}

		/// <summary>
		/// Makes up to five attempts to set the instrument mode and confirm it. Manual-prelaunch
		/// plugins and pending stops count as success without a check. Otherwise, after a 5 s
		/// countdown, the instrument parameters are compared with the stored method XML, and an
		/// empty result means a match. After the fifth mismatch, the last discrepancy is shown and
		/// false is returned. With allChannels set, CheckMode receives 0 as the channel.
		/// </summary>
		private bool RunMethod(bool allChannels)
		{
			var scheduler = this.GetParent<SchedulerManager>();
			var checkResult = "";
			for (var i = 0; i < 5; i++)
			{
				scheduler.AnalysisPreparer.SetInstrumentMode(SampleInfos[0], this);

				// The loop body is empty. Each pass calls RunMethod again and waits up to 10000 ms
				// on the returned task, ending when a call completes within that time or a stop is
				// pending.
				do
				{
				} while (!Engine.StopPending && !scheduler.Aggregator.Aggregator.Engine.RunMethod(PeripheralSettings.StartChannel).Wait(10000));

				if (PeripheralPlugin is IManualPrelaunchDevice)
				{
					return true;
				}
				// может придтись дождаться.
				// проверять можно только в следующей ессли. потому что инсталрментмодэт может выйти раньше, чем прибор начнёт продувку
				if (Engine.StopPending)
				{
					return true;
				}

				// The first attempt and the retries use different popup colours for the countdown.
				WaitTime(5, i == 0 ? 0x550000FFu : 0x55FF0000u);

				checkResult = ModeHelper.CheckMode(scheduler.Aggregator.Instruments,
					InstrumentMethodStorage.GetMethodXml(scheduler.Aggregator.Aggregator, SampleInfos[0].InstrumentMethod),
					ModeType.XmlAfterFirstLine, allChannels ? 0 : this.PeripheralSettings.StartChannel);

				if (string.IsNullOrEmpty(checkResult))
				{
					return true;
				}

				scheduler.Log.NewMessage(@"The parameters do not correspond to the specified values!
{0}
Mode retransmission", checkResult);
			}
			PanelThreadHelper.QueueUserWorkItem(() => MessageHelper.ShowMessage(@"The method validation revealed a discrepancy in the parameters:
{0}
The plan's implementation has been stopped.", Ph.P(checkResult)));
			return false;
		}

		/// <summary>
		/// If any instrument expects blowing on this channel, first waits for blowing to begin,
		/// then for blowing to end, and finally for the channel to leave Analysis. Any wait that
		/// returns false makes the method return false.
		/// </summary>
		private bool WaitForConditions()
		{
			SchedulerManager scheduler = this.GetParent<SchedulerManager>();
			var chromatographs = scheduler.Aggregator.Instruments.Values.OfType<IStartUpBlowingSupport>();
			if (chromatographs != null && chromatographs.Any(i => i.IsBlowingExpected(StartChannel)))
			{
				EventsLogger.Info(this, "Выставлен флаг продувки IB.");
				if (!WaitBlowingStart(scheduler))
				{
					return false;
				}
			}
			if (!WaitBlowing(scheduler))
			{
				return false;
			}
			if (!WaitHelper.Wait(() => !(scheduler.Aggregator.StartChannels[PeripheralSettings.StartChannel - 1].Stage == InstrumentStage.Analysis), 1000, () => Engine.StopPending))
			{
				return false;
			}
			return true;
		}

		private bool WaitBlowingStart(SchedulerManager scheduler)
		{
			EventsLogger.Info(this, "Ожидание начала продувки.");
			// Condition is checked at an interval of 100, and the wait is abandoned when a stop is
			// pending.
			if (!WaitHelper.Wait(() => IsBlowing(scheduler), 100, () => Engine.StopPending))
			{
				return false;
			}
			EventsLogger.Info(this, "Продувка началась");
			return true;
		}
		private bool WaitBlowing(SchedulerManager scheduler)
		{
			// Returns true at once when nothing is blowing; otherwise waits until blowing ends or
			// a stop is requested.
			if (IsBlowing(scheduler))
			{
				EventsLogger.Info(this, "Ожидание завершения продувки.");
				if (!WaitHelper.Wait(() => !IsBlowing(scheduler), 100, () => Engine.StopPending))
				{
					return false;
				}
				EventsLogger.Info(this, "Продувка завершилась");
			}
			return true;
		}

		/// <summary>
		/// Idle counts the same as Blowing here, so the blowing waits also hold while any
		/// IInstrument2 reports Idle on this channel.
		/// </summary>
		private bool IsBlowing(SchedulerManager scheduler)
		{
			var start = PeripheralSettings.StartChannel - 1;
			return scheduler.Aggregator.Instruments.Values.OfType<IInstrument2>()
				.Any(i => i.Stage[start] == InstrumentStage.Blowing || i.Stage[start] == InstrumentStage.Idle);
		}

		/// <summary>
		/// Takes a zero-based channel index. It returns true only when the scheduler setting to
		/// rerun the mode is enabled, the channel is not Ready and its elapsed minutes exceed
		/// RunModeInterval. For example, an interval of 15 with 16 minutes elapsed in Wait gives
		/// true.
		/// </summary>
		private bool IsOwerTime(int startChannel)
		{
			// ReSharper disable once PossibleNullReferenceException
			var scheduler = this.GetParent<Model.Scheduler>();
			// ReSharper disable once PossibleNullReferenceException
			var schedulerManager = this.GetParent<SchedulerManager>();
			if (scheduler == null || schedulerManager == null)
			{
				return false;
			}
			if (!scheduler.Settings.RunModeAgainIfInstrumentNotReady)
			{
				return false;
			}

			if (schedulerManager.Aggregator.StartChannels[startChannel].Stage == InstrumentStage.Ready)
			{
				// Если прибор готов - проверку не делаем
				return false;
			}

			return schedulerManager.Aggregator.StartChannels[startChannel].Time.TotalMinutes > scheduler.Settings.RunModeInterval;
		}

		private bool IsInstrumentConnected()
		{
			var scheduler = this.GetParent<SchedulerManager>();
			// Requires the aggregator to be connected and every instrument to have all parameters
			// loaded. The analysis waits treat a false result as the end of their wait.
			return scheduler.Aggregator.IsConnected && scheduler.Aggregator.Instruments.All(i => i.Value.IsAllParamsLoaded);
		}

		/// <summary>
		/// With manual prelaunch, only waits for Ready. Otherwise it repeats CheckReady until the
		/// channel reports Ready. After each positive check it pauses 5 s, because sample injection
		/// starts after the Ready indication, and then checks again, since readiness control may
		/// begin once more.
		/// </summary>
		private bool? WaitReady()
		{
			_analysisStarted = false;
			// ReSharper disable once PossibleNullReferenceException
			var scheduler = this.GetParent<SchedulerManager>();
			// ReSharper disable once PossibleNullReferenceException
			// ReSharper disable once PossibleInvalidOperationException
			var startChannel = PeripheralSettings.StartChannel - 1;

			// если выбрано ручное предстартовое смешивание - проверку не выполняем
			if ((PeripheralDevice as IManualPrelaunchDevice)?.IsManualPrelaunch(PeripheralSettings) ?? false)
			{
				return WaitHelper.Wait(() =>
					// ReSharper disable once PossibleNullReferenceException
					   scheduler.Aggregator.StartChannels[startChannel].Stage == InstrumentStage.Ready, 500,
					() => Engine.StopPending);
			}

			do
			{
				var res = CheckReady();
				if (res == null)
				{
					// Inside a do-while, continue jumps to the loop condition, so a null result
					// ends the loop when the channel is already Ready.
					continue;
				}
				if (res == false)
				{
					return false;
				}
				if (Engine.StopPending)
				{
					// Без этого может заклиниться
					return false;
				}
				// Когда прибор показывает ГОТОВ, оператор вводит пробу
				// присутствует задержка между командой на ввод и реальным началом ввода
				WaitTime(5, 0xFF33FF33u);
				EventsLogger.Info(this, "Проверяем готовность.");
				// И уже после этого, может произойти ещё одно ожидание контроля готовности
				// а значит будет ошибка ожидания готовности
				res = CheckReady();
				if (res != null && res == false)
				{
					return false;
				}
			} while (scheduler.Aggregator.StartChannels[startChannel].Stage != InstrumentStage.Ready && !Engine.StopPending);

			return true;
		}

		/// <summary>
		/// Waits for Ready, for Wait in automatic mode, or for the over-time condition. It returns
		/// false when the wait is abandoned. After an over-time it reruns the whole RunMode and
		/// returns null unless that fails. For Wait it sends Start and returns null so the caller
		/// checks again. It returns true once the channel is Ready.
		/// </summary>
		private bool? CheckReady()
		{
			var scheduler = this.GetParent<SchedulerManager>();
			// ReSharper disable once PossibleNullReferenceException
			// ReSharper disable once PossibleInvalidOperationException
			var startChannel = PeripheralSettings.StartChannel - 1;
			var manualPrelaunch = (PeripheralDevice as IManualPrelaunchDevice)?.IsManualPrelaunch(PeripheralSettings) ?? false;
			EventsLogger.Info(this, "Ожидаем готовность или ожидание.");
			if (!WaitHelper.Wait(() => scheduler.Aggregator.StartChannels[startChannel].Stage == InstrumentStage.Ready || (scheduler.Aggregator.StartChannels[startChannel].Stage == InstrumentStage.Wait && !manualPrelaunch) || IsOwerTime(startChannel), 500, () => Engine.StopPending))
			{
				return false;
			}

			if (IsOwerTime(PeripheralSettings.StartChannel - 1))
			{
				EventsLogger.Info(this, "Превышено время ожидания готовности {0} минут. Режим будет передан ещё раз.", scheduler.Scheduler.Settings.RunModeInterval);
				scheduler.Log.NewMessage(Properties.Resources.ReadyWaitingTimeExpired, scheduler.Scheduler.Settings.RunModeInterval);
				// The rerun repeats the full transfer sequence, including waiting for conditions
				// and the mode check.
				var res = RunMode();
				if (res == false)
				{
					return false;
				}

				return null;
			}

			// ReSharper disable once PossibleNullReferenceException
			// ReSharper disable once PossibleInvalidOperationException
			if (scheduler.Aggregator.StartChannels[startChannel].Stage == InstrumentStage.Wait && !manualPrelaunch)
			{
				EventsLogger.Info(this, "Прибор на этапе Ожидание");
				WaitTime(3, 0xFF33FF33u);
				EventsLogger.Info(this, "Выводим прибор из ожидания. Даём команду Старт");
				// Если автоматический режим - нужно вывести прибор из ожидания
				// ReSharper disable once PossibleNullReferenceException
				// ReSharper disable once PossibleInvalidOperationException
				scheduler.Aggregator.StartChannels[PeripheralSettings.StartChannel - 1].Start((info, instrument) =>
				{
					// Start goes only to a single-start source whose own stage is Wait, or to a
					// multiple-start source whose stage at this channel index is Wait.
					if (instrument is ISingleStartSource isss)
					{
						return isss.InstrumentStage == InstrumentStage.Wait;
					}
					if (instrument is IMultipleStartSource ims)
					{
						return ims.Stage[PeripheralSettings.StartChannel - 1] == InstrumentStage.Wait;
					}
					return false;
				});
				WaitTime(5, 0xFF33FF33u);
				return null;
			}
			return true;
		}

		/// <summary>
		/// Counts down in whole seconds, showing the remaining number as a popup: a time of 5 shows
		/// 5, 4, 3, 2, 1. It stops early on a pending stop and then clears the popup.
		/// </summary>
		private void WaitTime(int time, uint color)
		{
			EventsLogger.Info(this, "Ожидаем {0} секунд.", time);
			for (int i = 0; i < time; i++)
			{
				MessageHelper.PopupMessage((time - i).ToString(), Ph.P(), color);
				Thread.Sleep(1000);
				if (Engine.StopPending)
				{
					break;
				}
			}
			MessageHelper.PopupMessage("", Ph.P(), 0xFFFF0000);
		}

		/// <summary>
		/// Returns true at once if the Analysis transition was already seen by the handler.
		/// Otherwise it waits until the channel enters Analysis or the instrument is no longer
		/// connected.
		/// </summary>
		private bool? WaitForAnalysis()
		{
			if (PeripheralSettings == null)
			{
				return false;
			}
			if (_analysisStarted)
			{
				return true;
			}
			var scheduler = this.GetParent<SchedulerManager>();

			return WaitHelper.Wait(() =>
			{
				// ReSharper disable once PossibleNullReferenceException
				// ReSharper disable once PossibleInvalidOperationException
				return scheduler.Aggregator.StartChannels[PeripheralSettings.StartChannel - 1].Stage == InstrumentStage.Analysis
				|| !IsInstrumentConnected();
			}, 1000, () => Engine.StopPending);
		}

		/// <summary>
		/// Ends when the channel leaves Analysis or the instrument is no longer connected. It
		/// returns false right away when no settings are set.
		/// </summary>
		private bool? WaitForAnalysisFinished()
		{
			if (PeripheralSettings == null)
			{
				return false;
			}

			var scheduler = this.GetParent<SchedulerManager>();
			return WaitHelper.Wait(() =>
			{
				// ReSharper disable once PossibleNullReferenceException
				// ReSharper disable once PossibleInvalidOperationException
				return scheduler.Aggregator.StartChannels[PeripheralSettings.StartChannel - 1].Stage != InstrumentStage.Analysis
				|| !IsInstrumentConnected();
			}, 1000, () => Engine.StopPending);
		}

		private OwnedObservableCollection<AnalysisSampleInfo> _sampleInfos = new OwnedObservableCollection<AnalysisSampleInfo>();
		/// <summary>
		/// Several methods read SampleInfos[0] for the analysis time, the instrument method and the
		/// sample cache.
		/// </summary>
		public OwnedObservableCollection<AnalysisSampleInfo> SampleInfos
		{
			get { return _sampleInfos; }
			set { SetProperty(ref _sampleInfos, value, nameof(SampleInfos)); }
		}

		public override string Id => "AnalysisTask";
		public override string Name => Properties.Resources.Analysis;


		[Browsable(false)]
		protected override ObservableCollection<SchedulerSyncPoint> InternalSyncPoints => _internalSyncPoints;

		/// <summary>
		/// Advances to the next vial and returns false when the cycles are used up. For example,
		/// with Cycles 2 and vials [1, 2], after ResetCycles the calls give vial 1, vial 2, vial 1
		/// (with CyclesCompleted now 1), vial 2, and then false once CyclesCompleted reaches 2. The
		/// vial number and analysis time are pushed into the settings before the stages are
		/// refilled.
		/// </summary>
		public override bool GetNextCycleStep()
		{
			if (CyclesCompleted >= Cycles)
			{
				return false;
			}
			var vial = _vialsItems.FirstOrDefault(v => !v.Completed);
			if (vial == null)
			{
				_vialsItems = Vial.Compile(Vials);
				CyclesCompleted += 1;
				if (CyclesCompleted == Cycles)
				{
					return false;
				}
				vial = _vialsItems.FirstOrDefault();
			}
			CurrentVial = vial;
			CurrentVialIndex = _vialsItems.IndexOf(vial);
			if (vial == null)
			{
				return false;
			}
			PeripheralSettings.VialNumber = vial.Number;
			PeripheralSettings.AnalysisTime = SampleInfos[0]?.Passport?.analysis_time ?? 1;
			var result = FillPluginStages();
			vial.Completed = true;
			// When the stage refill fails, the vial is still marked completed and the method
			// recurses to the next vial.
			return result || GetNextCycleStep();
		}

		/// <summary>
		/// Clears each sample's chromatograms, chromatogram id and pack id before the next run.
		/// </summary>
		public override void PrepareToNextAnalysis(SchedulerEvent @event)
		{
			SampleInfos.ProcessAll(si =>
			{
				si.Chromatograms.Clear();
				si.ChromatogramId = 0;
				si.PackId = 0;
			});
		}

		public override void Initialize()
		{
			// Вызов метода CreatePeripheral необходим для обновления ссылки на периферийное устройство
			// Иначе теряется связь между методом PeripheralDevice.Execute(panelStage); и реальным объектом                      
			CreatePeripheral();
		}

		/// <summary>
		/// New task with one sample dated now, volume 1 and analysis time 0. When a passive plugin
		/// is available, the first one is selected, and its id setter resolves the device.
		/// </summary>
		public override SchedulerTask CreateInstance()
		{
			var task = new AnalysisTask();
			var sampleInfo = new AnalysisSampleInfo();
			task.SampleInfos.Add(sampleInfo);
			sampleInfo.Passport.sampling_date = DBClientWrapper.ToA4TimeStamp(DateTime.Now);
			sampleInfo.Passport.volume = new DeltaValue { value = 1 };
			sampleInfo.Passport.analysis_time = 0;

			var peripherialPluginUsbPassive = PeripheralPluginManager.Instance.Plugins.OfType<IPassivePeripheralPlugin>().FirstOrDefault();
			if (peripherialPluginUsbPassive != null)
			{
				task.PeripheralPluginId = peripherialPluginUsbPassive.Id;
			}
			return task;
		}

		/// <summary>
		/// Detaches only the method-change handler. The engine, single-action and settings
		/// subscriptions stay attached.
		/// </summary>
		public override void Dispose()
		{
			InstrumentMethodStorage.MethodChanged -= InstrumentMethodChanged;
		}

		/// <summary>
		/// Updates the existing samples matched by Id; proxy samples without a match are ignored,
		/// and no samples are added. The plugin id is set after the number and connection, so the
		/// final device resolution sees both. StartChannel is copied into the proxy settings before
		/// they are copied into the task settings. Afterwards, the first sample's analyst,
		/// dilution, sampling place and sampling date are copied to the other samples.
		/// </summary>
		public override SchedulerTask FromProxy(SchedulerTaskProxy proxy)
		{
			// ReSharper disable once PossibleNullReferenceException
			base.FromProxy(proxy);

			var task = this;
			var proxyAnalysis = proxy as AnalysisTaskProxy;

			if (proxyAnalysis.SampleInfos != null)
			{
				foreach (var si in proxyAnalysis.SampleInfos)
				{
					// ReSharper disable once PossibleNullReferenceException
					var sampleInfo = task.SampleInfos.FirstOrDefault(s => s.Id == si.Id);
					if (sampleInfo == null)
					{
						continue;
					}
					SampleInfoConverter.ToSampleInfo(si, sampleInfo);
				}
			}

			task.CurrentVial = proxyAnalysis.CurrentVial;
			task.CurrentVialIndex = proxyAnalysis.CurrentVialIndex;
			task.IsHighPriority = proxyAnalysis.IsHighPriority;
			task.PeripheralConnection = proxyAnalysis.PeripheralConnection;
			task.PeripheralNumber = proxyAnalysis.PeripheralNumber;
			task.PeripheralPluginId = proxyAnalysis.PeripheralPluginId;
			task.Purpose = proxyAnalysis.Purpose;
			task.StartChannel = proxyAnalysis.StartChannel;
			proxyAnalysis.PeripheralSettings.StartChannel = proxyAnalysis.StartChannel;
			task.Vials = proxyAnalysis.Vials;

			PeripheralSettingsProxyHelper.ToPeripheralSettings(proxyAnalysis.PeripheralSettings, task.PeripheralSettings);

			// Written to the proxy's first sample after the samples were already copied into the
			// task.
			proxyAnalysis.SampleInfos[0].Passport.volume = new DeltaValue { value = PeripheralSettings.Volume };

			if (task.SampleInfos.Count > 1)
			{
				var sInfo = task.SampleInfos[0];
				foreach (var s in task.SampleInfos.Skip(1))
				{
					s.Passport.analyst = sInfo.Passport.analyst;
					s.Passport.dilution = sInfo.Passport.dilution;
					s.Passport.sampling_place = sInfo.Passport.sampling_place;
					s.Passport.sampling_date = sInfo.Passport.sampling_date;
				}
			}

			return task;
		}

		/// <summary>
		/// Copies the task state into the proxy produced by the base class. The device, settings,
		/// samples and single actions are converted through their own ToProxy helpers.
		/// </summary>
		public override SchedulerTaskProxy ToProxy()
		{
			var proxy = (AnalysisTaskProxy)base.ToProxy();

			var task = this;
			// ReSharper disable once JoinNullCheckWithUsage
			if (task != null && proxy != null)
			{
				proxy.CurrentVial = task.CurrentVial;
				proxy.CurrentVialIndex = task.CurrentVialIndex;
				proxy.IsDirectConnected = task.IsDirectConnected;
				proxy.IsHighPriority = task.IsHighPriority;
				proxy.PeripheralConnection = task.PeripheralConnection;
				proxy.PeripheralDevice = PeripheralDeviceHelper.ToProxy(task.PeripheralDevice);
				proxy.PeripheralNumber = task.PeripheralNumber;
				proxy.PeripheralPluginId = task.PeripheralPluginId;
				proxy.SampleInfos = task.SampleInfos.Select(si => SampleInfoConverter.ToProxy(si)).ToArray();
				proxy.Purpose = task.Purpose;
				proxy.StartChannel = task.StartChannel;
				// ReSharper disable once RedundantCast
				proxy.PeripheralSettings = (task.PeripheralSettings as IPeripheralSettings)?.ToProxy();
				proxy.SingleActions = task.SingleActions.Select(sa => sa.ToProxy()).ToArray();
				proxy.Vials = task.Vials;
				proxy.CurrentVial = task.CurrentVial;
				proxy.CurrentVialIndex = task.CurrentVialIndex;
			}
			return proxy;
		}

		public override SchedulerTaskProxy GetTaskProxy()
		{
			// Concrete proxy type; FromProxy casts incoming proxies to it.
			return new AnalysisTaskProxy();
		}

		private Vial _currentVial;
		[XmlIgnore]
		[Browsable(false)]
		public Vial CurrentVial
		{
			get
			{
				return _currentVial;
			}
			set
			{
				SetProperty(ref _currentVial, value, nameof(CurrentVial));
			}
		}

		private int _currentVialIndex;
		[XmlIgnore]
		[Browsable(false)]
		public int CurrentVialIndex
		{
			get
			{
				return _currentVialIndex;
			}
			set
			{
				SetProperty(ref _currentVialIndex, value, nameof(CurrentVialIndex));
			}
		}

		/// <summary>
		/// Restarts cycle counting and compiles a fresh vial list from the current Vials spec.
		/// </summary>
		private void ResetCycles()
		{
			CyclesCompleted = 0;
			_vialsItems = Vial.Compile(Vials);
		}

		private int _startChannel = 1;
		public int StartChannel
		{
			get
			{
				return _startChannel;
			}
			set
			{
				// Values below 1 are stored as 1 and pushed into the settings. The change is
				// raised and the method values are reapplied even when the value is unchanged.
				value = Math.Max(1, value);

				if (PeripheralSettings != null)
				{
					PeripheralSettings.StartChannel = value;
				}
				_startChannel = value;
				RaisePropertyChanged(nameof(StartChannel));
				SampleInfos.ProcessAll(si => si.ApplyInstrumentMethodValues());
			}
		}

		public string GetPeripheralModeText()
		{
			// Returns null when no settings are set.
			return PeripheralSettings?.ToString();
		}


		private OwnedObservableCollection<SchedulerSingleAction> _singleActions = new OwnedObservableCollection<SchedulerSingleAction>();
		public OwnedObservableCollection<SchedulerSingleAction> SingleActions
		{
			get => _singleActions;
			// Moves the CollectionChanged handler from the old collection to the new one. RunMode
			// reads Count to decide whether a mode transfer can be skipped.
			set
			{
				if (_singleActions != null)
				{
					_singleActions.CollectionChanged -= SingleActionsCollectionChanged;
				}
				SetProperty(ref _singleActions, value, SingleActionsPropertyName);
				if (_singleActions != null)
				{
					_singleActions.CollectionChanged += SingleActionsCollectionChanged;
				}
			}
		}

		private void SingleActionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
		}
	}
}
