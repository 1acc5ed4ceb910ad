/*
 * Connects a two-channel conductometric detector over TCP and keeps a DeviceWrapper property bag
 * in step with the device's packets in both directions. Incoming bytes are split into frames and
 * deserialized into shared packet objects, and each packet's Updated event copies its fields into
 * the wrapper through the Mapper maps built in CreateMaps. Wrapper property changes go the other
 * way: the mapped packet field is written and that packet is queued after a short per-packet
 * delay. All outgoing packets wait in one concurrent queue that the connection drains whenever it
 * raises NeedData. A timer started on connect keeps queueing the init packet once per second until
 * disconnect.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Net;
using Rennodex.VirtualChromatograph.Rennodex.ConductometricDetector;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.Properties;
using Rennodex.VirtualChromatograph.Common;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.Common.Interfaces;
using Timer = System.Threading.Timer;
using TimerCallback = System.Threading.TimerCallback;

namespace Rennodex.VirtualChromatograph.Rennodex.TwinConductometricDetector
{
	/// <summary>
	/// Устройство детектора с двумя каналами
	/// </summary>
	internal class Device : ILcDiagnosticsLogSupport, ILcRemoteDevice, ILcPassiveDevice, ILcDevice, INotifyPropertyChanged, ILcDiagnosticSupport, ILcLeakControlDevice
	{
		public const string Id = "TwinConductometricDetector";
		public static readonly string DeviceName = Resources.ConductometricDetectorTwice_DeviceName;
		private readonly InitPacket _initPacket = new InitPacket();
		private readonly InformPacket _informPacket = new InformPacket();
		private readonly ConfigPacket _configPacket1 = new ConfigPacket { NumCell = 1 };
		private readonly ConfigPacket _configPacket2 = new ConfigPacket { NumCell = 2 };
		private readonly ModePacket _modePacket1 = new ModePacket(1);
		private readonly ModePacket _modePacket2 = new ModePacket(2);
		private readonly StatePacket _statePacket1 = new StatePacket { NumCell = 1 };
		private readonly StatePacket _statePacket2 = new StatePacket { NumCell = 2 };
		private readonly StartDiagnosticsPacket _startDiagnosticsPacket = new StartDiagnosticsPacket();
		private readonly DiagnosticsPacket _diagnosticsPacket = new DiagnosticsPacket();
		private readonly GeneralConfPacket _generalConfigPacket = new GeneralConfPacket();
		private readonly FlatParams _parameters;
		private readonly TcpConnection _connection;
		private Timer _timer;
		private readonly PacketSerializer _packetSerializer;
		private readonly ConcurrentQueue<IPacket> _packetQueue = new ConcurrentQueue<IPacket>();
		private readonly Mapper _mapper;
		private readonly DeviceWrapper _deviceWrapper;
		private readonly object _syncReceive = new object();
		/// <summary>
		/// Holds the bytes left after the last complete frame of a receive call, so a frame split
		/// across two TCP reads is joined on the next call.
		/// </summary>
		private byte[] _bufferTale = new byte[0];
		private const int SendSupportPacketInterval = 1000;
		/// <summary>
		/// One one-shot timer per packet instance, created on first send and reused afterwards.
		/// </summary>
		private readonly ConcurrentDictionary<IPacket, Timer> _packetSenders = new ConcurrentDictionary<IPacket, Timer>();

		public Device()
		{
			// Only these packets are registered with the serializer and watched for Updated; the
			// init, start-diagnostics and command packets are built and sent only from this side.
			var packets = new IUpdatablePacket[] { _informPacket, _configPacket1, _configPacket2, _modePacket1, _modePacket2, _statePacket1, _statePacket2, _diagnosticsPacket, _generalConfigPacket, };
			_connection = new TcpConnection
			{
				Ip = new IPAddress(new byte[] { 10, 10, 10, 108 }),
				Port = 4242
			};
			_connection.Connected += ConnectionConnected;
			_connection.Disconnected += ConnectionDisconnected;
			_connection.DataReceived += ConnectionDataReceived;
			_connection.NeedData += ConnectionNeedData;
			_mapper = new Mapper();
			_deviceWrapper = new DeviceWrapper();
			_deviceWrapper.PropertyChanged += WrapperPropertyChanged;
			_deviceWrapper.LeakDetected += LeakDeteced;
			foreach (var packet in packets)
			{
				packet.Updated += PacketUpdated;
			}
			_packetSerializer = new PacketSerializer(packets);
			_parameters = new FlatParams(new object[] { _deviceWrapper }, Id);
			// Runs last because the map lambdas capture the packet fields and the wrapper created
			// above.
			CreateMaps();
		}

		private void LeakDeteced()
		{
			OnLeakDetected?.Invoke(this);
		}

		/// <summary>
		/// Delays queueing by 100 ms and restarts that delay on each call, so several property
		/// changes to one packet within 100 ms end in a single send. The same packet instance is
		/// queued, so it is serialized with whatever field values it holds when the queue is
		/// drained.
		/// </summary>
		private void SendPacket(IPacket packet)
		{
			Timer timer;
			if (!_packetSenders.TryGetValue(packet, out timer))
			{
				_packetSenders[packet] = timer = new Timer(state =>
				{
					_packetQueue.Enqueue(packet);
				});
			}
			// A period of 0 makes the timer fire once per Change call rather than repeat.
			timer.Change(100, 0);
		}

		private void WrapperPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The mapper returns a packet/map pair for a wrapper property name; a null in either
			// half means the property has no mapping and nothing is sent.
			var map = _mapper[e.PropertyName];
			var packet = map.Key;
			var objectMap = map.Value;
			if (packet == null || objectMap == null)
			{
				return;
			}
			// Writes the wrapper's value into the packet through the setter lambda registered in
			// CreateMaps, before the packet is queued.
			objectMap.ToSource();
			SendPacket(packet);
		}

		private void CreateMaps()
		{
			_mapper[_informPacket].AddMap(_deviceWrapper, nameof(DeviceWrapper.DeviceId), () => _informPacket.DeviceId, b => _informPacket.DeviceId = b);
			_mapper[_informPacket].AddMap(_deviceWrapper, nameof(DeviceWrapper.Serial), () => _informPacket.Serial, s => _informPacket.Serial = s);
			_mapper[_informPacket].AddMap(_deviceWrapper, nameof(DeviceWrapper.CountCells), () => _informPacket.CountCells, b => _informPacket.CountCells = b);
			_mapper[_configPacket1].AddMap(_deviceWrapper, nameof(DeviceWrapper.SignalIFrequency), () => _configPacket1.Frequency, b => _configPacket1.Frequency = b);
			_mapper[_configPacket2].AddMap(_deviceWrapper, nameof(DeviceWrapper.SignalIIFrequency), () => _configPacket2.Frequency, b => _configPacket2.Frequency = b);
			_mapper[_configPacket1].AddMap(_deviceWrapper, nameof(DeviceWrapper.SignalOffsetI), () => _configPacket1.SignalOffset, b => _configPacket1.SignalOffset = b);
			_mapper[_configPacket2].AddMap(_deviceWrapper, nameof(DeviceWrapper.SignalOffsetII), () => _configPacket2.SignalOffset, b => _configPacket2.SignalOffset = b);
			_mapper[_configPacket1].AddMap(_deviceWrapper, nameof(DeviceWrapper.TimeConstI), () => _configPacket1.TimeConst, b => _configPacket1.TimeConst = b);
			_mapper[_configPacket2].AddMap(_deviceWrapper, nameof(DeviceWrapper.TimeConstII), () => _configPacket2.TimeConst, b => _configPacket2.TimeConst = b);
			_mapper[_configPacket1].AddMap(_deviceWrapper, nameof(DeviceWrapper.InversionI), () => _configPacket1.Inversion, b => _configPacket1.Inversion = b);
			_mapper[_configPacket2].AddMap(_deviceWrapper, nameof(DeviceWrapper.InversionII), () => _configPacket2.Inversion, b => _configPacket2.Inversion = b);
			_mapper[_modePacket1].AddMap(_deviceWrapper, nameof(DeviceWrapper.RangeI), () => _modePacket1.Range, b => _modePacket1.Range = b);
			_mapper[_modePacket2].AddMap(_deviceWrapper, nameof(DeviceWrapper.RangeII), () => _modePacket2.Range, b => _modePacket2.Range = b);
			_mapper[_modePacket1].AddMap(_deviceWrapper, nameof(DeviceWrapper.TemperatureI), () => _modePacket1.Temperature, b => _modePacket1.Temperature = b);
			_mapper[_modePacket2].AddMap(_deviceWrapper, nameof(DeviceWrapper.TemperatureII), () => _modePacket2.Temperature, b => _modePacket2.Temperature = b);
			_mapper[_modePacket1].AddMap(_deviceWrapper, nameof(DeviceWrapper.AutozeroI), () => _modePacket1.AutoZero, b => _modePacket1.AutoZero = b);
			_mapper[_modePacket2].AddMap(_deviceWrapper, nameof(DeviceWrapper.AutozeroII), () => _modePacket2.AutoZero, b => _modePacket2.AutoZero = b);
			_mapper[_modePacket1].AddMap(_deviceWrapper, nameof(DeviceWrapper.AutozeroAtStartI), () => _modePacket1.AutozeroAtStart, b => _modePacket1.AutozeroAtStart = b);
			_mapper[_modePacket2].AddMap(_deviceWrapper, nameof(DeviceWrapper.AutozeroAtStartII), () => _modePacket2.AutozeroAtStart, b => _modePacket2.AutozeroAtStart = b);
			_mapper[_statePacket1].AddMap(_deviceWrapper, nameof(DeviceWrapper.StateI), () => _statePacket1.State, b => _statePacket1.State = b);
			_mapper[_statePacket2].AddMap(_deviceWrapper, nameof(DeviceWrapper.StateII), () => _statePacket2.State, b => _statePacket2.State = b);
			_mapper[_statePacket1].AddMap(_deviceWrapper, nameof(DeviceWrapper.AnalysisTimeI), () => _statePacket1.AnalysisTime, i => _statePacket1.AnalysisTime = i);
			_mapper[_statePacket2].AddMap(_deviceWrapper, nameof(DeviceWrapper.AnalysisTimeII), () => _statePacket2.AnalysisTime, i => _statePacket2.AnalysisTime = i);
			// Signal, measured and controlled temperatures and all diagnostics values have no-op
			// setters, so they only flow from device to wrapper. SignalI is derived from the mode
			// packet's Range and the state packet's raw Signal but hangs under the state packet,
			// so it is recomputed only when a state packet arrives, not when the range alone
			// changes.
			_mapper[_statePacket1].AddMap(_deviceWrapper, nameof(DeviceWrapper.SignalI), () => SignalCalculator.Calc(_modePacket1.Range, _statePacket1.Signal), s => { });
			_mapper[_statePacket2].AddMap(_deviceWrapper, nameof(DeviceWrapper.SignalII), () => SignalCalculator.Calc(_modePacket2.Range, _statePacket2.Signal), s => { });
			_mapper[_statePacket1].AddMap(_deviceWrapper, nameof(DeviceWrapper.MeasuredTemperatureI), () => _statePacket1.Temperature, f => { });
			_mapper[_modePacket1].AddMap(_deviceWrapper, nameof(DeviceWrapper.ControlledTemperatureI), () => _modePacket1.Temperature, f => { });
			_mapper[_statePacket2].AddMap(_deviceWrapper, nameof(DeviceWrapper.MeasuredTemperatureII), () => _statePacket2.Temperature, f => { });
			_mapper[_modePacket2].AddMap(_deviceWrapper, nameof(DeviceWrapper.ControlledTemperatureII), () => _modePacket2.Temperature, f => { });
			_mapper[_generalConfigPacket].AddMap(_deviceWrapper, nameof(DeviceWrapper.Pump), () => _generalConfigPacket.Pump, b => _generalConfigPacket.Pump = b);
			_mapper[_generalConfigPacket].AddMap(_deviceWrapper, nameof(DeviceWrapper.LeakEnable), () => _generalConfigPacket.LeakEnable, b => _generalConfigPacket.LeakEnable = b);
			_mapper[_generalConfigPacket].AddMap(_deviceWrapper, nameof(DeviceWrapper.EnableCells), () => _generalConfigPacket.EnableCells, b => _generalConfigPacket.EnableCells = b);
			_mapper[_diagnosticsPacket].AddMap(_deviceWrapper, nameof(DeviceWrapper.Diagnostics_U_Plus_V), () => _diagnosticsPacket.U_Plus_V, b => { });
			_mapper[_diagnosticsPacket].AddMap(_deviceWrapper, nameof(DeviceWrapper.Diagnostics_U_Plus_XII), () => _diagnosticsPacket.U_Plus_XII, b => { });
			_mapper[_diagnosticsPacket].AddMap(_deviceWrapper, nameof(DeviceWrapper.Diagnostics_U_MinusXII), () => _diagnosticsPacket.U_Minus_XII, b => { });
			_mapper[_diagnosticsPacket].AddMap(_deviceWrapper, nameof(DeviceWrapper.DiagnosticsHeaterPower), () => _diagnosticsPacket.HeaterPower, b => { });
			_mapper[_diagnosticsPacket].AddMap(_deviceWrapper, nameof(DeviceWrapper.Diagnostics_Heater1), () => _diagnosticsPacket.Heater1, b => { });
			_mapper[_diagnosticsPacket].AddMap(_deviceWrapper, nameof(DeviceWrapper.Diagnostics_Heater2), () => _diagnosticsPacket.Heater2, b => { });
			_mapper[_diagnosticsPacket].AddMap(_deviceWrapper, nameof(DeviceWrapper.DiagnosticsCommon), () => _diagnosticsPacket.Common, b => { });
			_mapper[_diagnosticsPacket].AddMap(_deviceWrapper, nameof(DeviceWrapper.DiagnosticsErrorCode), () => _diagnosticsPacket.ErrorCode, b => { });
		}

		/// <summary>
		/// Called from the Updated event of any registered packet.
		/// </summary>
		private void PacketUpdated(IUpdatablePacket packet)
		{
			if (packet == _diagnosticsPacket)
			{
				ProcessDiagnosticPacket(_diagnosticsPacket);
			}
			
			// The wrapper handler is detached while device values are copied into the wrapper, so
			// these changes are not taken for user edits and sent back to the device; the finally
			// block reattaches it even if mapping throws.
			_deviceWrapper.PropertyChanged -= WrapperPropertyChanged;
			try
			{
				_mapper[packet].ToProperty();
			}
			finally
			{
				_deviceWrapper.PropertyChanged += WrapperPropertyChanged;
			}
		}

		private void ProcessDiagnosticPacket(DiagnosticsPacket diagnosticsPacket)
		{

		}

		/// <summary>
		/// Runs when the connection asks for outgoing data; with an empty queue nothing is written.
		/// </summary>
		private void ConnectionNeedData(Stream stream)
		{
			try
			{
				if (_packetQueue.Count == 0)
				{
					return;
				}
				using (var ms = new MemoryStream())
				{
					using (var bw = new BinaryWriter(ms))
					{
						IPacket packet;
						// Drains every packet queued so far, including ones added by timers while
						// this loop runs.
						while (_packetQueue.TryDequeue(out packet))
						{
							try
							{
								// The memory stream is reused, so it is emptied before each packet
								// to keep bytes of the previous packet out of the next frame.
								ms.SetLength(0);
								if (packet == null)
								{
									continue;
								}
								_packetSerializer.Serialize(bw, packet);
								// The serialized body is passed through the encoder and the
								// encoded bytes are written to the socket and reported to Tx as
								// sent.
								var bytes = PacketDecoder.EncodePacket(ms);
								stream.Write(bytes, 0, bytes.Length);
								RaiseTx(this, new ArraySegment<byte>(bytes));
							}
							catch (Exception e)
							{
								Converter.Logger.EventsLogger.Error(this, e, "{5D4A34D6-919B-4FA1-9BEA-023AC79433ED}");
							}

						}
					}
				}
			}
			catch (Exception e)
			{
				Converter.Logger.EventsLogger.Error(this, e, "{630B9018-3DB5-4AAF-BD4E-6ED90C000580}");
			}
		}

		/// <summary>
		/// The lock lets only one receive run at a time, because _bufferTale is read and replaced
		/// here.
		/// </summary>
		private void ConnectionDataReceived(Stream stream)
		{
			lock (_syncReceive)
			{
				// Parameter change notifications are detached while packets are updated from the
				// device and reattached in finally.
				_parameters.ParameterChanged -= ParameterChanged;
				try
				{
					// Reads as many bytes as the stream reports in Length.
					var buffer = new byte[stream.Length];
					stream.Read(buffer, 0, buffer.Length);
					// Rx is raised with only the newly received bytes, before the leftover tail is
					// put in front of them.
					RaiseRx(this, new ArraySegment<byte>(buffer));
					buffer = _bufferTale.Concat(buffer).ToArray();
					var stream2 = new MemoryStream(buffer);
					// Frame extraction uses the marker values passed to StreamHelper; whatever
					// follows the last frame read is kept as the tail for the next call.
					StreamHelper.SeekTo(stream2, 0xC0);
					var frames = StreamHelper.ReadFrames(stream2, 0xC1);
					_bufferTale = StreamHelper.ReadToEnd(stream2);
					foreach (var frame in PacketDecoder.DecodePacket(new MemoryStream(frames)))
					{
						var br = new BinaryReader(new MemoryStream(frame.ToArray()));
						// Each decoded frame is handed to the serializer built over the registered
						// packets; its return value is not used here.
						_packetSerializer.Deserialize(br);
					}
				}
				catch (Exception e)
				{
					Converter.Logger.EventsLogger.Error(this, e, "{036AFF0B-0A96-44FE-BC6D-05FA5C763F00}");
				}
				finally
				{
					_parameters.ParameterChanged += ParameterChanged;
				}
			}
		}

		private void ParameterChanged(object sender, PropertyChangedEventArgs e)
		{
		}

		/// <summary>
		/// Clears any partial frame from a previous session, queues the inform packet first and
		/// then starts queueing the init packet immediately and every 1000 ms after that.
		/// </summary>
		private void ConnectionConnected(object sender, EventArgs e)
		{
			_bufferTale = new byte[0];
			_packetQueue.Enqueue(_informPacket);
			_timer = new Timer(state =>
			{
				_packetQueue.Enqueue(_initPacket);
			});
			_timer.Change(0, SendSupportPacketInterval);
		}

		/// <summary>
		/// Stops the periodic init packet; with no timer yet created there is nothing to stop.
		/// </summary>
		private void ConnectionDisconnected(object sender, EventArgs e)
		{
			if (_timer == null)
			{
				return;
			}
			_timer.Dispose();
		}

		#region ILcDevice Implementation

		string ILcDevice.Id => Id;

		public event PropertyChangedEventHandler PropertyChanged;

		public string Name => DeviceName;

		public FlatParams Parameters => _parameters;

		/// <summary>
		/// Command 0 starts and command 1 stops; SendCommand always addresses cell 1 and queues the
		/// packet directly, without the 100 ms delay used for mapped packets.
		/// </summary>
		public void StartAnalysis()
		{
			SendCommand(0);
		}

		public void StopAnalysis()
		{
			SendCommand(1);
		}

		private void SendCommand(byte command)
		{
			var commandPacket = new CommandPacket
			{
				NumCell = 1,
				Command = command
			};
			_packetQueue.Enqueue(commandPacket);
		}

		public void RunMethod()
		{
		}

		/// <summary>
		/// Readiness depends on which cells EnableCells selects: 0 is always ready, 1 and 2 need
		/// StateI or StateII equal to 1, 3 needs both. For example EnableCells 3 with StateI 1 and
		/// StateII 0 gives false, and any value above 3 gives false.
		/// </summary>
		public bool IsReady
		{
			get
			{
				switch (_deviceWrapper.EnableCells)
				{
					case 0:
							return true;
					case 1:
						return _deviceWrapper.StateI == 1;
					case 2:
						return _deviceWrapper.StateII == 1;
					case 3:
						return (_deviceWrapper.StateI == 1) && (_deviceWrapper.StateII == 1);
					default:
						return false;
				}
			}
		}

		public ILcConnection Connection => _connection;

		public string Serial => _deviceWrapper.Serial.ToString();

		/// <summary>
		/// Previous diagnostics results in the wrapper are reset first so the old values do not
		/// stay shown while the new run is pending. The configured test values are then copied into
		/// the start packet, which is queued directly.
		/// </summary>
		void ILcDiagnosticSupport.Diagnostic()
		{
			_deviceWrapper.Diagnostics_U_Plus_V = 0;
			_deviceWrapper.Diagnostics_U_Plus_XII = 0;
			_deviceWrapper.Diagnostics_U_MinusXII = 0;
			_deviceWrapper.Diagnostics_Heater1 = 0;
			_deviceWrapper.Diagnostics_Heater2 = 0;
			_deviceWrapper.DiagnosticsHeaterPower = 0;
			_deviceWrapper.DiagnosticsCommon = 0;
			_deviceWrapper.DiagnosticsErrorCode = ErrorCode.None;
			_startDiagnosticsPacket.Heater1 = _deviceWrapper.DiagnosticsConfig_Heater1;
			_startDiagnosticsPacket.Heater2 = _deviceWrapper.DiagnosticsConfig_Heater2;
			_startDiagnosticsPacket.HeaterPower = _deviceWrapper.DiagnosticsConfigHeaterPower;
			_startDiagnosticsPacket.U_Plus_V = _deviceWrapper.DiagnosticsConfig_U_Plus_V;
			_startDiagnosticsPacket.U_Plus_XII = _deviceWrapper.DiagnosticsConfig_U_Plus_XII;
			_startDiagnosticsPacket.U_Minus_XII = _deviceWrapper.DiagnosticsConfig_U_MinusXII;
			_packetQueue.Enqueue(_startDiagnosticsPacket);
		}

		public event Action<ILcDiagnosticsLogSupport, ArraySegment<byte>, string> Rx;
		public event Action<ILcDiagnosticsLogSupport, ArraySegment<byte>, string> Tx;
		public event Action<ILcLeakControlDevice> OnLeakDetected;

		/// <summary>
		/// The handler is copied to a local before the null check so an unsubscribe between check
		/// and call cannot cause a null invocation; the text argument is always passed as null.
		/// </summary>
		protected virtual void RaiseRx(ILcDiagnosticsLogSupport arg1, ArraySegment<byte> arg2)
		{
			var handler = Rx;
			if (handler != null)
			{
				handler(arg1, arg2, null);
			}
		}

		protected virtual void RaiseTx(ILcDiagnosticsLogSupport arg1, ArraySegment<byte> arg2)
		{
			var handler = Tx;
			if (handler != null)
			{
				handler(arg1, arg2, null);
			}
		}

		#endregion
	}
}
