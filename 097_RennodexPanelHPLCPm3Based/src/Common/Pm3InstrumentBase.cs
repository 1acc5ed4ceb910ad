/*
 * Base for a PM3-protocol HPLC instrument that keeps a Params collection in step with a device
 * over a TCP client. Incoming bytes go from OnDataReceived through the FrameProcessor to
 * PacketReaded, where the CommandSerializer splits them into commands; ProcessCommand finds or
 * creates the matching Param and stores the value by command type. Local edits reported by the
 * ChangeTracker go back out through OnParameterChanged, WriteParams and WriteCommand, which frames
 * all commands of one call into a single packet. _updatingParam keeps device-sourced updates from
 * being echoed back, and Confirmations lets callers wait until the device reports a given
 * parameter. Derived classes supply parameter infos, connection setup and the loaded/analysis
 * state.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Net;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Modes;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.CommonPM3;
using Rennodex.Panel.CommonPM3.Helpers;
using Rennodex.Panel.Plugin.Common;
using Device = Rennodex.Panel.CommonPM3.Device;
using Param = Rennodex.Panel.Common.Param;
using ParamType = Rennodex.Panel.CommonPM3.ParamType;

namespace Rennodex.Panel.HPLC.Pm3Based.Common
{
    /// <summary>
    /// Derived classes must implement LoadParamInfos, because the base constructor calls it before
    /// their own constructors run.
    /// </summary>
    public abstract class Pm3InstrumentBase : NotifyPropertyChanged, IInstrument, IDisposable, IDiagnosticLogSupport, ISingleStartInstrument, IHPLCInstrument, ILicenseDependentInstrument
	{
		private const string ChromatographDeviceId = "C";
		private const string CommandDeviceId = "N";
		internal const string StartChannelDeviceId = "H";

		/// <summary>
		/// Serializes incoming command handling, so _updatingParam names at most one parameter at a
		/// time.
		/// </summary>
		private readonly object _commandSync = new();

		private Client _connection;

		private ConnectionParameters _connectionParams;

		/// <summary>
		/// Wait handles per parameter: ProcessParam sets one whenever the device reports that
		/// parameter. ConnectionConnected disposes and clears them all on every new connection.
		/// </summary>
		protected readonly ConcurrentDictionary<Param, ManualResetEvent> Confirmations = new();

		private readonly FrameProcessor _frameProcessor;

		private readonly CommandSerializer _commandSerializer;

		/// <summary>
		/// Shared output buffer, also used as the lock for outgoing writes. WriteCommand rewinds it
		/// to position 0 and sends only the bytes up to the current Position.
		/// </summary>
		private readonly MemoryStream _writeBuffer = new MemoryStream(10 * 1024);

		private readonly ParamInfoEngine _paramInfoEngine;

		private readonly ParamWriter _paramWriter = new ParamWriter();

		private RefParamInfos RefParamInfos;

		private const string RunMethodParamId = "RunMethod";
		private bool _resendDataFlag;
		/// <summary>
		/// Start, Stop and this parameter are static and are not in Params, so their Assigned
		/// counters are shared by every instance.
		/// </summary>
		private static Param RunMethodParam = new(StartChannelDeviceId, 1, RunMethodParamId, new ParamInfos());

		private static Param StartParam = new(StartChannelDeviceId, 1, "Start", new ParamInfos());

		private static Param StopParam = new(StartChannelDeviceId, 1, "Stop", new ParamInfos());

		private readonly ChangeTracker _changeTracker;

		/// <summary>
		/// Its Measured value is a random GUID written as 32 hex digits, generated once per process
		/// and sent each time a connection comes up.
		/// </summary>
		private static readonly Param UserHashParam = new(ChromatographDeviceId, 1, "UserHash", new ParamInfos())
		{ Measured = Guid.NewGuid().ToString("N") };
		/// <summary>
		/// Set while an incoming command is being applied, so change events raised by that
		/// parameter are not written back to the device.
		/// </summary>
		private Param _updatingParam;

		protected Pm3InstrumentBase()
		{
			Params = new Params();
			// Parameter infos must exist before the ChangeTracker is created and before the first
			// command arrives.
			PrepareParamInfo();

			_changeTracker = new ChangeTracker(Params, null, null, 1);
			_changeTracker.Changed += OnParameterChanged;

			// Completed frames come back to PacketReaded.
			_frameProcessor = new FrameProcessor { PacketReaded = PacketReaded };
			_commandSerializer = new CommandSerializer();
			_paramInfoEngine = new ParamInfoEngine(this);
		}

		/// <summary>
		/// Turns a local property change into an outgoing write whose type depends on which
		/// property changed. A change caused by an incoming command is skipped, because its sender
		/// equals _updatingParam.
		/// </summary>
		private void OnParameterChanged(object sender, EventArgs e)
		{
			if (sender == _updatingParam)
				return;

			var param = sender as Param;
			if (param == null)
				return;
			
			var arg = e as PropertyChangedEventArgs;
			if (arg == null)
				return;

			switch (arg.PropertyName)
			{
				case nameof(Param.Measured):
					// Measured changes on the start channel stay local and are not sent.
					if (param.Id.DeviceId != StartChannelDeviceId)
						WriteParams(new ParamBundle(param, ParamType.Measured));
					break;

				case nameof(Param.Assigned):
					var category = param.Info.Category;
					// Complex, report and panel parameters are sent as ControlledAssigned; every
					// other category is sent as plain Assigned.
					WriteParams(category.HasFlag(ParamCategory.ComplexSwitchable) || category.HasFlag(ParamCategory.ComplexScalable) ||
						category.HasFlag(ParamCategory.ComplexCascade) || category.HasFlag(ParamCategory.Report) || category.HasFlag(ParamCategory.Panel) ? new ParamBundle(param, ParamType.ControlledAssigned) : new ParamBundle(param, ParamType.Assigned));
					break;

				case nameof(Param.Controlled):
					WriteParams(new ParamBundle(param, ParamType.IntegralControlled));
					break;
			}
		}

		/// <summary>
		/// Parses the frame without its last two bytes. An exception in one command is logged and
		/// the remaining commands are still processed. Every command, including one that failed, is
		/// echoed to DiagDataTextRx.
		/// </summary>
		protected virtual void PacketReaded(ArraySegment<byte> frame)
		{
			if (frame.Array == null)
				return;
			
			foreach (var command in _commandSerializer.ReadCommands(frame.Array.Take(frame.Count - 2).ToArray()))
			{
				try
				{
					ProcessCommand(command);
				}
				catch (Exception ex)
				{
					EventsLogger.Error(this, ex, "{ec44bd5f-9f41-42e7-ad85-5fbda4d9bd29}");
				}

				RaiseDiagDataTextRx($"{command}");
			}
		}

		protected virtual void ProcessCommand(Command command)
		{
			lock (_commandSync)
			{
				try
				{
					// This returns null for error commands, for a false Bool report about an
					// unknown parameter, and when lookup throws; in those cases no value is
					// applied.
					Param param = GetOrCreateParam(command, (devId, devNum, paramId, paramInfo) => new Param(devId, devNum, paramId, paramInfo, this));
					if (param != null)
					{
						// Must be set before SetParamValue, because that call raises the change
						// events that OnParameterChanged filters out.
						_updatingParam = param;

						SetParamValue(param, command);
						ProcessParam(param);
					}
				}
				finally
				{
					_updatingParam = null;
				}
			}
		}

		protected virtual void ProcessParam(Param param)
		{
			// Releases anyone waiting in SendParamWithConfirm for this parameter, whatever the
			// command type was.
			if (Confirmations.TryGetValue(param, out var wait))
				wait.Set();
			
			if (param.Id.DeviceId == StartChannelDeviceId)
			{
				if (param.Id.ParamId == "Stage")
				{
					// The Measured value is read as an int and cast straight to InstrumentStage.
					InstrumentStage = (InstrumentStage)ParamValueHelper.GetValue<int>(param, p => p.Measured);
				}
			}
		}

		protected abstract void LoadParamInfos(ParamInfos paramInfos);

		/// <summary>
		/// RefParamInfos is built from ParamInfos, so LoadParamInfos must fill ParamInfos first.
		/// </summary>
		private void PrepareParamInfo()
		{
			ParamInfos = new ParamInfos();
			LoadParamInfos(ParamInfos);

			RefParamInfos = new RefParamInfos(ParamInfos);
		}

		#region Implementation of IDisposable

		public virtual void Dispose()
		{
		}

		#endregion

		#region IDiagnosticLogSupport Members

		public event Action<IDiagnosticLogSupport, ArraySegment<byte>> DiagDataRx;

		protected virtual void RaiseDiagDataRx(ArraySegment<byte> obj)
		{
			DiagDataRx?.Invoke(this, obj);
		}

		public event Action<IDiagnosticLogSupport, ArraySegment<byte>> DiagDataTx;

		protected virtual void RaiseDiagDataTx(ArraySegment<byte> obj)
		{
			DiagDataTx?.Invoke(this, obj);
		}

		public event Action<IDiagnosticLogSupport, string> DiagDataTextRx;

		protected virtual void RaiseDiagDataTextRx(string obj)
		{
			DiagDataTextRx?.Invoke(this, obj);
		}

		public event Action<IDiagnosticLogSupport, string> DiagDataTextTx;

		protected virtual void RaiseDiagDataTextTx(string obj)
		{
			DiagDataTextTx?.Invoke(this, obj);
		}

		#endregion

		public void Initialize(InstrumentSettings settings)
		{
			Settings = settings;
		}

		public InstrumentNamespace NameSpace => InstrumentNamespace.HPLC;

		public Params Params { get; private set; }

		public ParamInfos ParamInfos { get; private set; }

		/// <summary>
		/// Reloads into the same ParamInfos instance, then recomputes Info for a copy of the
		/// current Params.
		/// </summary>
		public void RefreshParamInfos()
		{
			LoadParamInfos(ParamInfos);

			foreach (var param in Params.ToArray())
			{
				param.Info = _paramInfoEngine.GetInfo(param, Params, ParamInfos, RefParamInfos, (s, i, arg3, arg4) => new Param(s, i, arg3, arg4, this));
			}
		}


		public virtual void RunConfig()
		{
			
		}

		public abstract string PluginId { get; }

		protected abstract void PrepareConnection(Client client);

		/// <summary>
		/// Unhooks the old client before replacing it, so its events no longer reach this instance.
		/// Failures are logged and not thrown.
		/// </summary>
		public void Connect(string connection)
		{
			try
			{
				if (_connection != null)
				{
					_connection.DataReceived1 -= OnDataReceived;
					_connection.Connected -= ConnectionConnected;
					_connection.Disconnected -= ConnectionDisconnected;
					_connection.Disconnected -= ConnectionDisconnected;
					_connection.ConnectionFailed -= ConnectionFailed;
				}

				_connectionParams = ConnectionParameters.Deserialize(connection);
				// Both flags are cleared until the new client raises Connected and the derived
				// class reports that all parameters are loaded.
				IsConnected = false;
				IsAllParamsLoaded = false;


				_connection =
						_connectionParams.ConnectionType == ConnectionType.Tcp
								? new ClientTcp(PrepareConnection) { Ip = new IPAddress(_connectionParams.Address), Port = _connectionParams.Port }
								: (Client)null
								;

				_connection.DataReceived1 += OnDataReceived;
				_connection.Connected += ConnectionConnected;
				_connection.Disconnected += ConnectionDisconnected;
				_connection.ConnectionFailed += ConnectionFailed;

				// For TCP, an address of 0 still creates and wires up the client but does not open
				// it.
				if (_connectionParams.ConnectionType != ConnectionType.Tcp || _connectionParams.Address > 0)
					_connection.Open();
			}
			catch (Exception ex)
			{
				EventsLogger.Error(this, ex, "{61FC7458-EAEB-4156-AB57-DA08353DF76F}");
			}
		}

		protected virtual void ConnectionFailed(object sender, EventArgs e)
		{
			OnConnectionFailed?.Invoke(this);
		}

		/// <summary>
		/// A disconnect while the stage is EvaporatorFault is also reported as OnDataCorrupted.
		/// </summary>
		protected virtual void ConnectionDisconnected(object sender, EventArgs e)
		{
			if (InstrumentStage == InstrumentStage.EvaporatorFault)
				OnDataCorrupted?.Invoke(this);

			IsConnected = false;
			RaiseConnectedStateChanged();
			IsAllParamsLoaded = false;
		}

		protected virtual void ConnectionConnected(object sender, EventArgs e)
		{
			// Drops any partial frame left from the previous session.
			_frameProcessor.Reset();
			IsConnected = true;
			Confirmations.ProcessAll(c =>
			{
				c.Value.Dispose();
			}, null);
			Confirmations.Clear();
			
			RaiseConnectedStateChanged();

			// The first data sent on each connection is the process-wide user hash.
			SendParam(UserHashParam, ParamType.Measured);
		}

		protected virtual void OnDataReceived(ArraySegment<byte> data)
		{
            _frameProcessor.Read(data);
		}

		public void Connect(Client connection)
		{
			throw new NotSupportedException();
		}

		public void Disconnect()
		{
			_connection.Close();
		}


		#region Implementation of IInstrument

		public bool IsConnected { get; set; }

		public event EventHandler ConnectedStateChanged;

		protected virtual void RaiseConnectedStateChanged()
		{
			ConnectedStateChanged?.Invoke(this, EventArgs.Empty);
		}

		public event Action<IInstrument> AllParametersLoaded;

		public string GetModeXml(ModeType modeType)
		{
			return ModeHelper.GetModeXml(modeType, type => ModeHelper.GetParamsForMode(Params, modeType), PluginId, Version);
		}

		public void SetModeXml(ModeType modeType, string xml)
		{
			ModeHelper.SetModeXml(this, modeType, xml, LoadParamInfos);
		}

		public IInstrumentUnits Units { get; set; }

		
		public Params LoadModeParams(string xml)
		{
			return null;
		}

		/// <summary>
		/// Builds a bare command for the id triple and goes through the same lookup and creation
		/// path as incoming commands.
		/// </summary>
		public T AddParam<T>(string deviceId, int number, string paramId, Func<string, int, string, ParamInfo, T> factory) where T : Param
		{
			var cmd = new Command
			{
				Device = new Device
				{
					Id = deviceId,
					Number = number,
				},

				Param = new CommonPM3.Param
				{
					Id = paramId
				}
			};

			return GetOrCreateParam(cmd, factory);
		}

		public void RemoveParam(Param param)
		{
			if (param == null)
				return;

			Params.Remove(param);
		}

		public object Tag { get; set; }

		public abstract string GetModeText { get; }

		public abstract bool IsAllParamsLoaded { get; set; }

		public string Version { get; set; }

		/// <summary>
		/// Sends a one-off parameter with Measured and Assigned set to 1; it is not added to
		/// Params.
		/// </summary>
		public virtual void ResendData()
		{
			_resendDataFlag = true;
			WriteParams(new ParamBundle(new Param(CommandDeviceId, 1, "ReSendData", new ParamInfos(), this) { Measured = 1, Assigned = 1 }, ParamType.Measured));
		}

		#endregion

		public InstrumentSettings Settings { get; private set; }

		public string Model { get; set; }

		public string SerialNumber { get; set; }


		public IEnumerable<UnitVersion> GetVersions()
		{
			
			yield break;
		}
		public void StandBy()
		{
			// Same pattern as ResendData, using the StandBy parameter id.
			WriteParams(new ParamBundle(new Param(CommandDeviceId, 1, "StandBy", new ParamInfos(), this) { Measured = 1, Assigned = 1 }, ParamType.Measured));
		}

		#region Implementation of IInstrument

		public event Action<IInstrument> OnShutDown;

		#endregion
		
		public event Action<IInstrument> OnConnectionFailed;

		public event Action<IInstrument> OnDataCorrupted;


		public string CheckMode(ModeType modeType, string xml, int startChannel)
		{
			return ModeHelper.CheckMode(this, modeType, xml, startChannel, (a, b) => null);
		}

		#region IHplcInstrument Members

		public abstract bool IsOnAnalysis(int channel);

		#endregion
		
		/// <summary>
		/// Looks up the parameter by device id, device number and parameter id. An Error command
		/// removes it, or, for a REF parameter, marks it as a dummy and not real so that its Info
		/// stays. A new parameter is created only when the report is not a false Bool; for example,
		/// a Bool item of 0 for an unknown id returns null. A parameter whose Info is still a dummy
		/// gets it resolved again on each lookup.
		/// </summary>
		protected T GetOrCreateParam<T>(Command command, Func<string, int, string, ParamInfo, T> factory) where T : Param
		{
			try
			{
				var existed = Params[command.Device.Id, command.Device.Number, command.Param.Id];

				if (command.Param.Type == ParamType.Error)
				{
					// Если комманда сообщила об ошибке - удаляем параметр
					if (existed != null)
					{
						if (existed.IsRefParam)
						{
							// если это параметр секции REF то мы должны удалить его данные вместе
							// все кроме Info - чтобы при запросе пользователя для параметра не занчились READ-ONLY, BREAK, SAVE, и пр.
							// нужно просто обнулить
							existed.IsRefParamDummy = true;
							existed.IsReal = false;
						}
						else
						{							
							RemoveParam(existed);
						}
					}
					return default(T);
				}

				if (existed == null)
				{
					if (command.Param.Type == ParamType.Bool && !Convert.ToBoolean(command.Data.Item))
						return default(T);

					// The placeholder info is replaced on the next line by the engine's result.
					existed = factory(command.Device.Id, command.Device.Number, command.Param.Id, new ParamInfo(command.Device.Id, command.Param.Id, new DeviceInfo(command.Device.Id, DeviceCategory.Simple, "")));

					existed.Info = _paramInfoEngine.GetInfo(existed, Params, ParamInfos, RefParamInfos, factory);
					existed.Owner = this;

					Params.Add(existed);
				}

				if (existed.Info.IsDummy)
				{
					existed.Info = _paramInfoEngine.GetInfo(existed, Params, ParamInfos, RefParamInfos, factory);

				}
				return (T)existed;

			}
			catch (Exception ex)
			{
				EventsLogger.Error(this, ex, command.Device.Id + command.Device.Number + command.Param.Id + "{777E54FB-AE3B-4C21-9CF6-7E8CBE9AC78A}");
				return null;
			}
		}
		
		/// <summary>
		/// Takes the same lock as WriteCommand; the nested lock is fine because Monitor locks are
		/// re-entrant on one thread.
		/// </summary>
		private void WriteParams(params ParamBundle[] bundle)
		{
			lock (_writeBuffer)
			{
				try
				{
					WriteCommand(bundle.Select((ParamBundle param) => _paramWriter.ToCommand(param.Param, param.ParamType)).ToArray());
				}
				catch (Exception ex)
				{
					EventsLogger.Error(this, ex, "{b540d8e2-cb37-4c9e-a0f7-90e5621fc0ac}");
				}
			}
		}
		
		/// <summary>
		/// Commands are dropped without error while there is no connected client. All commands of
		/// one call go out in a single framed packet, then to the diagnostic events.
		/// </summary>
		public void WriteCommand(params Command[] commands)
		{
			lock (_writeBuffer)
			{
				try
				{
					var connection = _connection;
					if (connection == null || !connection.IsConnected)
						return;

					_writeBuffer.Position = 0;

					commands.ProcessAll(c => _paramWriter.WriteCommand(c, _writeBuffer), null);

					if (_writeBuffer.Length == 0)
						return;

					var packet = _frameProcessor.CreatePacket(_writeBuffer.GetBuffer().Take((int)_writeBuffer.Position));
					
					connection.Write(packet);

					RaiseDiagDataTx(packet);
					foreach (var command in commands)
					{
						RaiseDiagDataTextTx(command.ToString());
					}
				}
				catch (Exception ex)
				{
					EventsLogger.Error(this, ex, "{eba6916a-5de5-4408-9d0c-700281984ce5}");
				}
			}
		}

		private object SetParamValue(Param param, Command command)
		{
			// The full item list is kept for program infos, for Measured reports on Output
			// parameters, and for multi-item data on parameters that are neither Table nor Panel.
			// In all other cases only the first item is kept; for example, a three-item report for
			// a Table parameter stores just Item.
			object value = ((param.Info is ProgInfo) || ((param.Info.Category & ParamCategory.Output) == ParamCategory.Output && command.Param.Type == ParamType.Measured) ||
						   (command.Data.Items.Count > 1 && !((param.Info.Category & ParamCategory.Table) == ParamCategory.Table) && !((param.Info.Category & ParamCategory.Panel) == ParamCategory.Panel))
					 ? command.Data.Items
					 : command.Data.Item);

			switch (command.Param.Type)
			{
				case ParamType.Measured:
					param.Measured = value;
					break;

				// Wrong is true when the item is positive. A double item is stored as Measured,
				// and the parameter is removed once it is no longer wrong.
				case ParamType.Bool:
					param.Wrong = Convert.ToDouble(command.Data.Item) > 0;
					if (command.Data.Item is double)
					{
						param.Measured = command.Data.Item;
						if (!param.Wrong)
							RemoveParam(param);
					}
					else
					{
						// параметры, у которых отсутствуют несколько
						// типов значений удаляются
						if (!param.Wrong && param.Measured == null && param.Assigned == null && param.Controlled == null && param.Counter == -1)
							RemoveParam(param);

						// если это параметр 'готовность' - удаляем для того, чтобы режим определился заново
						if (param.Wrong && param.Id.ParamId == "RDY")
						{
							// Removal of a wrong RDY parameter is delayed by two seconds through
							// WrongParamProcessor.
							WrongParamProcessor.ProcessParam(param, RemoveParam);
						}

						// на wrong-параметры не оставляем ошибку
						if (param.Wrong && param.Measured != null)
						{
							// Wrong parameters that have a measured value get their Wrong flag
							// cleared two seconds later rather than kept.
							WrongParamProcessor.ProcessParam(param, r => r.Wrong = false);
						}
					}
					break;

				case ParamType.ControlledAssigned:
				case ParamType.Assigned:
					param.Assigned = value;
					break;

				case ParamType.IntegralControlled:
					param.Controlled = value;
					break;

				case ParamType.Counter:
					param.Counter = (int)value;
					break;

				case ParamType.Bound:
					param.AllowableValue = value;
					break;
			}
			return value;
		}


		public static string InstrumentStagePropertyName = "InstrumentStage";

		private InstrumentStage _instrumentStage;
		/// <summary>
		/// StageChanged fires only when SetProperty reports an actual change, and it carries both
		/// the old and the new stage.
		/// </summary>
		public InstrumentStage InstrumentStage
		{
			get => _instrumentStage;
			set
			{
				var old = _instrumentStage;
				if (SetProperty(ref _instrumentStage, value, InstrumentStagePropertyName))
				{
					StageChanged?.Invoke(this, new StageChangedEventArgs((int)StageDeviceType.InstrumentStage, old, value));
				}
			}
		}

		public event StageChangedEventHandler StageChanged;

		/// <summary>
		/// Ignored while IsLocked is set. The counter cycles through the values 0 to 9, so each
		/// call sends a different value: an unset value counts as 1 and sends 2, 9 becomes 0, and 0
		/// becomes 1.
		/// </summary>
		public void Start()
		{
			if (IsLocked)
				return;

			var value = StartParam.Assigned as int? ?? 1;
			StartParam.Assigned = (value + 1) % 10;
			SendParam(StartParam, ParamType.Assigned);
		}

		public void Stop()
		{
			// Same counter scheme as Start, but it is not blocked by IsLocked.
			var value = StopParam.Assigned as int? ?? 1;
			StopParam.Assigned = (value + 1) % 10;
			SendParam(StopParam, ParamType.Assigned);
		}

		/// <summary>
		/// The returned handle is set when the device next reports RunMethod on start channel 1.
		/// The result is null if the parameter could not be obtained.
		/// </summary>
		public ManualResetEvent RunMethod()
		{
			return SendParamWithConfirm(StartChannelDeviceId, 1, RunMethodParamId, ParamType.Assigned);
		}

		protected void SendParam(Param param, CommonPM3.ParamType paramType)
		{
			WriteParams(new ParamBundle(param, paramType));
		}

		/// <summary>
		/// Keeps one handle per parameter and resets it before sending, so an earlier signal does
		/// not count as confirmation of this send.
		/// </summary>
		protected ManualResetEvent SendParamWithConfirm(string deviceId, int deviceNumber, string paramId, CommonPM3.ParamType paramType)
		{
			var utilityParam = GetOrCreateParam(new Command
			{
				Device = new Device
				{
					Id = deviceId,
					Number = deviceNumber,
				},

				Param = new CommonPM3.Param
				{
					Id = paramId
				}
			}, (s, i1, arg3, arg4) => new Param(s, i1, arg3, arg4, this));

			if (utilityParam == null)
				return null;
			if (!Confirmations.TryGetValue(utilityParam, out var waiter))
				Confirmations[utilityParam] = waiter = new ManualResetEvent(false);

			waiter.Reset();
			SendParam(utilityParam, paramType);
			return waiter;
		}

		public bool IsLocked { get; set; }
	}

	/// <summary>
	/// Pairs a parameter with the value type to send; WriteParams turns each pair into one command.
	/// </summary>
	class ParamBundle
	{
		public ParamBundle(Param param, ParamType paramType)
		{
			Param = param;
			ParamType = paramType;
		}

		public Param Param { get; private set; }

		public ParamType ParamType { get; private set; }
	}

	/// <summary>
	/// Runs an action on one parameter two seconds after the most recent Process call. Each later
	/// call pushes the deadline back, and the action captured when the timer was created is the one
	/// that runs. A period of 0 makes the timer fire once.
	/// </summary>
	class WrongParamResetter
	{
        private readonly Param _param;
        private Timer _timer;

        public WrongParamResetter(Param param)
        {
            _param = param;
        }

        public void Process(Action<Param> action)
		{
			if (_timer == null)
				_timer = new Timer(state =>
				{
				    action(_param);
				    // Clearing the timer lets the next Process call create a fresh timer with the
				    // new action.
				    _timer = null;
				});
			_timer.Change(2000, 0);
		}
	}

	/// <summary>
	/// Keeps one resetter per parameter in a static map, so delays for the same parameter share a
	/// single timer across calls.
	/// </summary>
	class WrongParamProcessor
	{
		static readonly Dictionary<Param, WrongParamResetter> Params = new Dictionary<Param, WrongParamResetter>();

		public static void ProcessParam(Param param, Action<Param> action)
		{
			WrongParamResetter process;
			if (!Params.TryGetValue(param, out process))
			{
				process = new WrongParamResetter(param);
				Params[param] = process;
			}

			process.Process(action);

		}
	}
}
