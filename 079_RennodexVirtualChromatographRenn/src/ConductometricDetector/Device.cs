/*
 * Drives a conductivity detector over TCP by queuing outgoing packets and decoding incoming frames
 * into a Signal value. A property change on a watched packet puts that packet on a concurrent
 * queue, and a timer started on connect adds an InitPacket every second. Each NeedData callback
 * from the connection sends at most one queued packet. Incoming bytes are joined with the leftover
 * tail of the previous call, cut into frames and deserialized, and state packets are turned into
 * Signal using the mode packet's range.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.ComponentModel;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Rennodex.Converter.Logger;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.Common.Interfaces;
using Rennodex.VirtualChromatograph.Rennodex.Properties;

namespace Rennodex.VirtualChromatograph.Rennodex.ConductometricDetector
{
	/// <summary>
	/// Детектор по электропроводности
	/// </summary>
	internal class Device : NotifyPropertyChanged, ILcRemoteDevice, ILcDiagnosticsLogSupport
	{
		private readonly FlatParams _parameters;
		private readonly TcpConnection _connection;
		private readonly PacketSerializer _packetSerializer;
		private readonly IPacket[] _packets;

		private Timer _timer;
		private const int SendSupportPacketInterval = 1000;
		internal const string ID = "ConductometricDetector";


		public Device()
		{
			// Field initializers further down run before this body, so every entry is already an
			// instance. InitPacket and StartDiagnosticsPacket are left out of this set.
			_packets = new IPacket[]
			{
				_informPacket,
				_configPacket,
				_modePacket,
				_statePacket,
				_diagnosticsPacket,
				_commandPacket,
			};

			_packetSerializer = new PacketSerializer(_packets);

			// The device is listed first, so its own properties sit beside the packets' in one
			// flat parameter set.
			var parameters = new List<object> { this };
			parameters.AddRange(_packets);
			_parameters = new FlatParams(parameters, Id);
			_parameters.ParameterChanged += ParameterChanged;

			_connection = new TcpConnection()
			{
				Ip = new System.Net.IPAddress(new byte[] { 10, 10, 10, 108 }),
				Port = 4242,
			};

			_connection.Connected += Connected;
			_connection.Disconnected += Disconnected;
			_connection.DataReceived += DataReceived;
			_connection.NeedData += NeedData;
		}

		void ParameterChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only packet senders are queued; a change on the device itself, such as Signal, is
			// ignored and never sent.
			var packet = sender as IPacket;
			if (!ReferenceEquals(packet, null))
			{
				_packetQueue.Enqueue(packet);
			}
		}

		private void Connected(object sender, EventArgs e)
		{
			_timer = new Timer(state =>
			{
				_packetQueue.Enqueue(_initPacket);
			});

			// Due time 0 fires the callback at once, then every SendSupportPacketInterval ms,
			// queuing the same InitPacket each time.
			_timer.Change(0, SendSupportPacketInterval);
		}

		private void Disconnected(object sender, EventArgs e)
		{
			// A disconnect can arrive before any connect has created the timer.
			if (ReferenceEquals(_timer, null))
			{
				return;
			}

			_timer.Dispose();
		}

		private void DataReceived(Stream stream)
		{
			// The lock stops overlapping receive callbacks from interleaving, since they share
			// _bufferTale and toggle the ParameterChanged subscription.
			lock (_syncReceive)
			{
				// Deserializing sets packet properties; detaching here keeps those incoming values
				// from being queued and sent back. The finally block reattaches even when decoding
				// throws.
				_parameters.ParameterChanged -= ParameterChanged;

				try
				{
					byte[] buf = new byte[stream.Length];
					stream.Read(buf, 0, buf.Length);

					RaiseRx(this, new ArraySegment<byte>(buf));

					// Leftover bytes from the previous call go in front, so a frame split across
					// two reads is rebuilt; whatever follows the last complete frame is kept for
					// the next call.
					buf = _bufferTale.Concat(buf).ToArray();
					var memStr = new MemoryStream(buf);
					memStr.SeekTo(192);
					var buffer = memStr.ReadFrames(193);
					_bufferTale = memStr.ReadToEnd();

					var decodePackets = PacketDecoder.DecodePacket(new MemoryStream(buffer));

					foreach (var frame in decodePackets)
					{
						using (var binReader = new BinaryReader(new MemoryStream(frame.ToArray())))
						{
							// Only frames that deserialize to a StatePacket are used; any other
							// packet type is skipped here.
							var packet = _packetSerializer.Deserialize(binReader) as StatePacket;
							if (!ReferenceEquals(packet, null))
							{
								// The raw count is scaled by whatever range the mode packet
								// currently holds.
								Signal = SignalCalculator.Calc(_modePacket.Range, packet.Signal);
							}
						}
					}
				}
				catch (Exception ex)
				{
					// Errors are logged, not rethrown.
					EventsLogger.Error(this, ex, "{0FF0D663-5C55-4C1E-80B7-8151F077FFB8}");
				}
				finally
				{
					_parameters.ParameterChanged += ParameterChanged;
				}
			}
		}

		private readonly InitPacket _initPacket = new InitPacket();
		private readonly InformPacket _informPacket = new InformPacket();
		private readonly ConfigPacket _configPacket = new ConfigPacket();
		private readonly ModePacket _modePacket = new ModePacket();
		private readonly StatePacket _statePacket = new StatePacket();
		private readonly StartDiagnosticsPacket _startDiagnosticsPacket = new StartDiagnosticsPacket();
		private readonly DiagnosticsPacket _diagnosticsPacket = new DiagnosticsPacket();
		private readonly CommandPacket _commandPacket = new CommandPacket();
		/// <summary>
		/// Filled by parameter changes, the init timer and start/stop requests; drained one packet
		/// per NeedData call.
		/// </summary>
		private readonly ConcurrentQueue<IPacket> _packetQueue = new ConcurrentQueue<IPacket>();
		private readonly object _syncReceive = new object();
		/// <summary>
		/// Holds the bytes after the last complete frame between DataReceived calls; starts empty.
		/// </summary>
		private byte[] _bufferTale = new byte[0];

		private double _signal;
		[MeasuredParameter(Alias = "Signal")]
		public double Signal
		{
			get { return _signal; }
			set
			{
				_signal = value;
				RaisePropertyChanged("Signal");
			}
		}

		private void NeedData(Stream stream)
		{
			try
			{
				// An empty queue sends nothing; otherwise one packet goes per call, so a backlog
				// drains over successive callbacks.
				if (_packetQueue.Count == 0) return;

				using (var memStream = new MemoryStream())
				using (var writer = new BinaryWriter(memStream))
				{
					IPacket packet;
					_packetQueue.TryDequeue(out packet);
					// TryDequeue leaves packet null if another thread emptied the queue after the
					// count check.
					if (ReferenceEquals(packet, null))
					{
						return;
					}

					_packetSerializer.Serialize(writer, packet);

					// The serializer has written the packet into memStream; EncodePacket turns
					// that buffer into the bytes written to the stream and reported through Tx.
					var data = PacketDecoder.EncodePacket(memStream);

					stream.Write(data, 0, data.Length);

					RaiseTx(this, new ArraySegment<byte>(data));
				}
			}
			catch (Exception ex)
			{
				EventsLogger.Error(this, ex, "{AD7B2FC4-3211-4BC0-828A-42CB7B1B3032}");
			}
		}

		#region ILcRemoteDevice Members

		[IgnoreParameter]
		public string Id
		{
			get { return ID; }
		}

		[IgnoreParameter]
		public string Name
		{
			get { return Resources.ConductometricDetector_DeviceName; }
		}

		[IgnoreParameter]
		public FlatParams Parameters
		{
			get { return _parameters; }
		}

		public void StartAnalysis()
		{
			// A new CommandPacket is queued directly instead of changing _commandPacket.Command.
			_packetQueue.Enqueue(new CommandPacket { Command = 0x00 });
			EventsLogger.Info(this, "Start");
		}

		public void StopAnalysis()
		{
			_packetQueue.Enqueue(new CommandPacket { Command = 0x00 });
			EventsLogger.Info(this, "Stop");
		}

		public void RunMethod()
		{
			// Acts only while the last known state is Analysis; in any other state nothing is
			// queued.
			if (_statePacket.State == InstrumentState.Analysis)
			{
				StopAnalysis();
			}
		}

		public void RunConfig()
		{
		}

		public bool IsReady
		{
			// _state starts at the first enum member, Analysis, so this is false until State is
			// set to Ready.
			get { return _statePacket.State == InstrumentState.Ready; }
		}

		[IgnoreParameter]
		public ILcConnection Connection
		{
			get { return _connection; }
		}

		/// <summary>
		/// Серийный номер прибора
		/// </summary>
		public string Serial
		{
			get { return "NS"; }
		}
		#endregion

		#region ILcDiagnosticsLogSupport Members

		public event Action<ILcDiagnosticsLogSupport, ArraySegment<byte>, string> Rx;
		public event Action<ILcDiagnosticsLogSupport, ArraySegment<byte>, string> Tx;

		protected virtual void RaiseRx(ILcDiagnosticsLogSupport arg1, ArraySegment<byte> arg2)
		{
			// The third argument is always null; listeners get only the device and the raw bytes.
			if (!ReferenceEquals(Rx, null)) Rx(arg1, arg2, null);
		}

		protected virtual void RaiseTx(ILcDiagnosticsLogSupport arg1, ArraySegment<byte> arg2)
		{
			if (!ReferenceEquals(Tx, null)) Tx(arg1, arg2, null);
		}
		#endregion
	}
}
