/*
 * Bridges the first MsdOld instrument on the active aggregator to SignalR clients, keeping almost
 * all state in static members. A timer fires once a second and drains a queue of parameter
 * changes. Each change becomes an AddParams, RemoveParams or UpdateParams push to clients that
 * registered through GetParams. Processor callbacks and queue progress are serialized into binary
 * packets and broadcast as "OnData". Clients send binary packets back through SetData, which
 * dispatches run, store, command, string and scan requests and replies with a serialized packet or
 * an empty array. The remaining hub methods set tune values, device flags, configuration, counters
 * and firmware directly on the connected instrument.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Rennodex.Converter.Logger;
using Rennodex.Msd.AutoTune;
using Rennodex.Msd.AutoTune.Fakes;
using Rennodex.Msd.AutoTune.Helpers;
using Rennodex.Msd.AutoTune.Tests;
using Rennodex.Msd.Communication;
using Rennodex.Msd.Communication.Connections;
using Rennodex.Msd.Communication.Frames;
using Rennodex.Msd.Communication.Helpers;
using Rennodex.Msd.Communication.Scanning;
using Rennodex.Msd.Communication.Web;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.MSD;
using Rennodex.Panel.MSD.Helpers;
using Rennodex.Panel.ProxyModel;
using Rennodex.Panel3.Helpers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Range = Rennodex.Panel.MSD.Range;
using ConnectionInfo = Rennodex.Msd.Communication.Connections.ConnectionInfo;

namespace Rennodex.Panel3.Communication
{
	public class MsdChannel : Hub
	{
		public const string ReportLang = "MSD_Report_Language";
		/// <summary>
		/// Connection ids of clients that called GetParams, used as a set (the value is always
		/// true). ProcessParams reads it to pick the receivers of parameter pushes.
		/// </summary>
		private static readonly ConcurrentDictionary<string, bool> Contexts = new ConcurrentDictionary<string, bool>();
		/// <summary>
		/// Set up in the static constructor to run Update immediately and then every 1000 ms.
		/// </summary>
		private static readonly Timer _timer;
		/// <summary>
		/// Hand-off between property and collection change events and the timer's Update. A param
		/// may be queued several times before it is drained.
		/// </summary>
		private static ConcurrentQueue<KeyValuePair<Param, ParamAction>> _paramsForUpdate =
			new ConcurrentQueue<KeyValuePair<Param, ParamAction>>();
		
		/// <summary>
		/// Holds the shared packet instances that SetData compares each deserialized result
		/// against.
		/// </summary>
		public static PacketsManager _packetManager = new PacketsManager();
		private static readonly PacketSerializer<uint> _packetSerializer;
		/// <summary>
		/// Queue name from the last RunPacket. Every RunProgressPacket is stamped with it, and it
		/// is cleared when progress reports index int.MaxValue.
		/// </summary>
		private static string LastQueueName;
		
		private const string DiagnosticsQueueName = "diagnostics";
		/// <summary>
		/// SignalR builds hub instances per call, and each construction stores the injected hub
		/// context in HubContextProvider for the static push methods. Pushes guarded by a null
		/// check on it do nothing while it is still null.
		/// </summary>
		public MsdChannel(IHubContext<MsdChannel> hubContext, IHttpContextAccessor httpContextAccessor)
		{
			HubContextProvider.MsdChannel = hubContext;
		}

		/// <summary>
		/// Runs once before the class is first used; Init exists to trigger it. Removing each
		/// handler before adding it keeps a single registration. Subscribe is called here as well,
		/// so an instrument already present at startup is wired without waiting for a Connected
		/// event.
		/// </summary>
		static MsdChannel()
		{
			AggregatorManager.Instance.Connected -= AggregatorConnected;
			AggregatorManager.Instance.Connected += AggregatorConnected;
			AggregatorManager.Instance.Disconnected -= AggregatorDisconnected;
			AggregatorManager.Instance.Disconnected += AggregatorDisconnected;
			_timer = PanelThreadHelper.CreateTimer(Update);
			_timer.Change(0, 1000);
			// The serializer knows the MSD header and every packet held by _packetManager; both
			// SetData and SerializePacket go through it.
			_packetSerializer = new PacketSerializer<uint>(() => new MSDHeaderPacket(),
				new IPacket<uint>[0].Concat(_packetManager.Packets).ToArray())
			{ Reverse = ReverseFlag.Client };
			Subscribe();
		}
		
		/// <summary>
		/// Timer callback. Draining into a dictionary keeps only the last action per param: Add
		/// then Update for the same param within one tick sends just Update. The survivors are then
		/// sent as one push per action kind, in ascending ParamAction order.
		/// </summary>
		private static void Update()
		{
			if (_paramsForUpdate.Count > 0)
			{
				var _enqueuedParams = new Dictionary<Param, ParamAction>();
				while (true)
				{
					if (!_paramsForUpdate.TryDequeue(out var p))
					{
						break;
					}

					_enqueuedParams[p.Key] = p.Value;
				}

				var groups = _enqueuedParams.GroupBy(p => p.Value);
				foreach (var g in groups.OrderBy(g => g.Key))
				{
					UpdateParams(g.Select(g => g.Key).ToArray(), g.Key);
				}
			}
		}

		/// <summary>
		/// Returns early while no hub context has been captured; otherwise routes to the public
		/// pusher for that action.
		/// </summary>
		private static void UpdateParams(ICollection<Param> @params, ParamAction action)
		{
			if (HubContextProvider.MsdChannel == null)
			{
				return;
			}

			switch (action)
			{
				case ParamAction.Add:
					AddParams(@params.ToArray());
					break;
				case ParamAction.Remove:
					RemoveParams(@params.ToArray());
					break;
				case ParamAction.Update:
					UpdateParams(@params.ToArray());
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// The client method name comes from nameof, so renaming these three methods changes the
		/// names clients must listen for.
		/// </summary>
		public static void UpdateParams(Param[] @params)
		{
			ProcessParams(@params, (clients, pms) => clients.SendAsync(nameof(UpdateParams), pms));
		}

		public static void AddParams(Param[] @params)
		{
			ProcessParams(@params, (proxy, pms) => proxy.SendAsync(nameof(AddParams), pms));
		}

		public static void RemoveParams(Param[] @params)
		{
			ProcessParams(@params, (proxy, pms) => proxy.SendAsync(nameof(RemoveParams), pms));
		}

		/// <summary>
		/// Skips null or empty input. Receivers are only the connections registered in Contexts,
		/// not all clients, and each Param is converted to a ParamProxy before sending.
		/// </summary>
		private static void ProcessParams(Param[] @params, Func<IClientProxy, ParamProxy[], Task> process)
		{
			if (@params == null || @params.Length == 0)
			{
				return;
			}

			process(HubContextProvider.MsdChannel?.Clients.Clients(Contexts.Keys), @params.Select(p => p.ToParamProxy())
				.ToArray());
		}

		/// <summary>
		/// Detaches from the instrument first, then tells every client, with the engine profile id,
		/// that the MSD is gone.
		/// </summary>
		private static void AggregatorDisconnected(AggregatorEngine engine)
		{
			Unsubscribe();
			HubContextProvider.MsdChannel?.Clients.All.SendAsync("MsdDisconnected", engine.Profile.Id);
		}

		/// <summary>
		/// Mirror of AggregatorDisconnected: rewires handlers and callbacks, then broadcasts
		/// MsdConnected with the profile id.
		/// </summary>
		private static void AggregatorConnected(AggregatorEngine engine)
		{
			Subscribe();
			HubContextProvider.MsdChannel?.Clients.All.SendAsync("MsdConnected", engine.Profile.Id);
		}

		/// <summary>
		/// Returns without wiring when no MsdOld instrument exists. Collection and queue events use
		/// remove-then-add, so repeated calls leave one handler. Processor callbacks are plain
		/// assignments, so each call replaces the previous delegate. Exceptions are logged rather
		/// than thrown, which keeps a failure here from surfacing as a type initialization error of
		/// the static constructor.
		/// </summary>
		private static void Subscribe()
		{
			try
			{
				var msd = GetMsd();
				if (msd == null)
				{
					return;
				}

				msd.Params.CollectionChanged -= ParamsCollectionChanged;
				msd.Params.CollectionChanged += ParamsCollectionChanged;
				msd.Params.ProcessAll(SubscribeParam);
				msd.Processor.OnInitGraph = OnInitGraph;
				msd.Processor.OnInitLayout = OnInitLayout;
				msd.Processor.OnInitTable = OnInitTable;
				msd.Processor.OnUpdateGraph = OnUpdateGraph;
				msd.Processor.OnUpdateTable = OnUpdateTable;
				msd.Processor.OnReportGenerated = OnReportGenerated;
				QueueExecutor.OnProgress -= OnQueueProgress;
				QueueExecutor.OnProgress += OnQueueProgress;
			}
			catch (Exception ex)
			{
				EventsLogger.Error(nameof(MsdChannel), ex);
			}
		}

		/// <summary>
		/// Posts a generated report file to the save_from_tuner endpoint on the host of
		/// CommandLine.anl_url. The file is opened with FileShare.ReadWrite so it can be read while
		/// another handle still has it open for writing. A missing file is logged and skipped.
		/// </summary>
		private static void OnReportGenerated(string path, string serial, string timestamp)
		{
			try
			{
				EventsLogger.Info(nameof(MsdChannel), $"{nameof(OnReportGenerated)}+");
				if (!File.Exists(path))
				{
					EventsLogger.Info(nameof(MsdChannel), $"File {path} does not exists.");
					return;
				}
				else
				{
					using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
					var buffer = new byte[fs.Length];
					fs.Position = 0;
					fs.Read(buffer);

					// The target keeps the scheme and host of CommandLine.anl_url. Its local path
					// is stripped and a fixed API path is set; Port = -1 makes UriBuilder omit the
					// port, so the scheme's default port is used.
					var uri = new Uri(CommandLine.anl_url);
					var uriBldr = new UriBuilder(new Uri(uri.ToString().Replace(uri.LocalPath, "")))
						{ Path = "/api/n4/v1/reports/save_from_tuner", Port = -1 };

					// The JSON body carries the serial, the timestamp, the whole file decoded as
					// UTF-8 text and the report language stored by the last RunPacket.
					var result = HttpHelper.Post(uriBldr.ToString(),
						new
							{
								serialId = serial,
								time = timestamp,
								content = Encoding.UTF8.GetString(buffer),
								lang = GlobalFlagsManager.Instance[ReportLang]
							}
							.JsonSerializeToString());
					// The language flag is one-shot: it is cleared after the post, so a later
					// report sent without a language does not inherit this one.
					GlobalFlagsManager.Instance[ReportLang] = null;
					EventsLogger.Info(nameof(MsdChannel), $"{nameof(OnReportGenerated)} ResponseCode = {result.StatusCode}");
				}
			}
			catch (Exception ex)
			{
				EventsLogger.Error(nameof(MsdChannel), ex);
			}

			EventsLogger.Info(nameof(MsdChannel), $"{nameof(OnReportGenerated)}-");
		}

		/// <summary>
		/// This and the processor callbacks below turn Web-layer values into packets and broadcast
		/// them through WritePacket; strings become Str via ToStr.
		/// </summary>
		private static void OnInitLayout(uint col, params uint[] indexes)
		{
			var packet = new LayoutGridPacket { Col = col, Indexes = indexes };
			WritePacket(packet);
		}

		private static void OnInitGraph(uint layoutIndex, string labelX, string labelY, string header)
		{
			var packet = new GraphInitPacket()
			{ Index = layoutIndex, Header = header.ToStr(), LabelX = labelX.ToStr(), LabelY = labelY.ToStr() };
			WritePacket(packet);
		}

		private static void OnUpdateGraph(uint layoutIndex, bool append, params Rennodex.Msd.Communication.Web.GraphSeq[] seqs)
		{
			// Null Labels, Xs or Ys become empty arrays, so the serializer always receives arrays.
			// Style is narrowed to a byte.
			var packet = new GraphDataPacket { Index = layoutIndex, Append = append, Seqs = seqs.Select(s => new Panel.MSD.GraphSeq()
			{
				Color = s.Color,
				Labels = s.Labels?.Select(l => l.ToStr()).ToArray() ?? new Str[0],
				MarkPoints = s.MarkPoints,
				Style = (byte)s.Style,
				Xs = s.Xs ?? new double[0],
				Ys = s.Ys ?? new double[0]
			}).ToArray() };
			WritePacket(packet);
		}

		private static void OnInitTable(uint layoutIndex, params string[] headers)
		{
			var packet = new TableInitPacket() { Index = layoutIndex, Headers = headers.Select(h => h.ToStr()).ToArray() };
			WritePacket(packet);
		}

		private static void OnUpdateTable(uint layoutIndex, bool append, params Rennodex.Msd.Communication.Web.TableCell[] cells)
		{
			var packet = new TableDataPacket()
			{
				Index = layoutIndex, Append = append, Cells = cells.Select(c => new Panel.MSD.TableCell()
				{
					Color = c.Color, Info = c.Info.ToStr(), Value = c.Value.ToStr()
				}).ToArray()
			};
			WritePacket(packet);
		}

		/// <summary>
		/// Progress is broadcast first, tagged with LastQueueName. Index int.MaxValue clears the
		/// name only after its packet is written, so that final packet still carries it. A Finished
		/// phase on a real item index, neither int.MinValue nor int.MaxValue, also pushes the queue
		/// state's tune to clients.
		/// </summary>
		private static void OnQueueProgress(QueueState state, IQueueItem<QueueState> item, int index, QueueItemPhase phase)
		{
			var packet = new RunProgressPacket { Index = index, Phase = (sbyte)phase, Name = LastQueueName.ToStr()};
			WritePacket(packet);
			
			if (index == int.MaxValue)
			{
				LastQueueName = "";
			}

			if (phase == QueueItemPhase.Finished && index != int.MinValue && index != int.MaxValue)
			{
				SendTuneAsParams(state.Tune);
			}
		}

		/// <summary>
		/// Undoes Subscribe; unlike Subscribe, it does not catch exceptions.
		/// </summary>
		private static void Unsubscribe()
		{
			var msd = GetMsd();
			if (msd == null)
			{
				return;
			}

			msd.Params.CollectionChanged -= ParamsCollectionChanged;
			msd.Params.ProcessAll(UnsubscribeParam);
			msd.Processor.OnInitGraph = null;
			msd.Processor.OnInitLayout = null;
			msd.Processor.OnInitTable = null;
			msd.Processor.OnUpdateGraph = null;
			msd.Processor.OnUpdateTable = null;
			msd.Processor.OnReportGenerated = null;
			QueueExecutor.OnProgress -= OnQueueProgress;
		}

		/// <summary>
		/// New items are subscribed and queued as Add; old items are unsubscribed and queued as
		/// Remove. A replace event carries both lists and so yields one of each.
		/// </summary>
		private static void ParamsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null)
			{
				var newItems = e.NewItems.OfType<Param>();
				newItems.ProcessAll(p =>
				{
					SubscribeParam(p);
					_paramsForUpdate.Enqueue(new KeyValuePair<Param, ParamAction>(p, ParamAction.Add));
				});
			}

			if (e.OldItems != null)
			{
				var oldItems = e.OldItems.OfType<Param>();
				oldItems.ProcessAll(p =>
				{
					UnsubscribeParam(p);
					_paramsForUpdate.Enqueue(new KeyValuePair<Param, ParamAction>(p, ParamAction.Remove));
				});
			}
		}

		/// <summary>
		/// Removing before adding keeps one handler even when a param is subscribed twice, for
		/// example by Subscribe and by a later Add event.
		/// </summary>
		private static void SubscribeParam(Param param)
		{
			param.PropertyChanged -= ParamPropertyChanged;
			param.PropertyChanged += ParamPropertyChanged;
		}

		private static void UnsubscribeParam(Param param)
		{
			param.PropertyChanged -= ParamPropertyChanged;
		}

		/// <summary>
		/// Every property change queues an Update; repeated changes within one tick collapse into a
		/// single push in Update.
		/// </summary>
		private static void ParamPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			_paramsForUpdate.Enqueue(new KeyValuePair<Param, ParamAction>(sender as Param, ParamAction.Update));
		}

		/// <summary>
		/// First MsdOld instrument among the active aggregator engine's instruments, or null when
		/// there is none.
		/// </summary>
		private static Panel.MsdOld.Instrument GetMsd()
		{
			return GetAllInstruments<Panel.MsdOld.Instrument>().FirstOrDefault();
		}

		private static T[] GetAllInstruments<T>() where T : Panel.Common.IInstrument
		{
			return AggregatorManager.Instance.ActiveAggregator.Engine.Instruments.Select(i => i.Value).OfType<T>()
				.ToArray();
		}

		public override Task OnConnectedAsync()
		{
			return base.OnConnectedAsync();
		}
		
		/// <summary>
		/// Drops the connection from Contexts, so parameter pushes stop targeting it.
		/// </summary>
		public override Task OnDisconnectedAsync(Exception exception)
		{
			RemoveContext();

			return base.OnDisconnectedAsync(exception);
		}
		
		/// <summary>
		/// Registers the caller as a receiver of later param pushes before returning the current
		/// params. Returns null when there is no MsdOld instrument.
		/// </summary>
		public ParamProxy[] GetParams()
		{
			SetContext();

			var msd = GetMsd();
			return msd?.Params.Select(p => p.ToParamProxy()).ToArray();
		}

		private void SetContext()
		{
			Contexts[Context.ConnectionId] = true;
		}

		private void RemoveContext()
		{
			Contexts.TryRemove(Context.ConnectionId, out _);
		}

		/// <summary>
		/// Entry point for binary requests. Each int is cast to a byte, so clients send one byte
		/// per element. The deserialized packet is compared with each instance held by
		/// _packetManager to pick a handler, and the handler's reply, or null, goes back as ints.
		/// An unmatched packet gets an error packet reading "Wrong data", and any exception yields
		/// an error packet carrying the exception text.
		/// </summary>
		public int[] SetData(int[] ints)
		{
			try
			{
				var bytes = ints.Select(i => (byte)i).ToArray();
				using (var ms = new MemoryStream(bytes))
				{
					var packet = _packetSerializer.Deserialize(ms);
					if (_packetManager.RunPacket == packet)
					{
						return ProcessRunPacket(_packetManager.RunPacket)?.Select(Convert.ToInt32).ToArray();
					}

					if (_packetManager.StorePacket == packet)
					{
						return ProcessStorePacket(_packetManager.StorePacket)?.Select(Convert.ToInt32).ToArray();
					}

					if (_packetManager.BaseCommandPacket == packet)
					{
						return ProcessBaseCommandPacket(_packetManager.BaseCommandPacket)?.Select(Convert.ToInt32).ToArray();
					}

					if (_packetManager.BaseStringPacket == packet)
					{
						return ProcessBaseStringPacket(_packetManager.BaseStringPacket)?.Select(Convert.ToInt32).ToArray();
					}

					if (_packetManager.SimpleMethodPacket == packet)
					{
						return ProcessSimpleMethodPacket(_packetManager.SimpleMethodPacket)?.Select(Convert.ToInt32).ToArray();
					}

					return SerializePacket(new ErrorPacket { Key = "400".ToStr(), Value = "Wrong data".ToStr() })?.Select(Convert.ToInt32).ToArray();
				}
			}
			catch (Exception ex)
			{
				EventsLogger.Error(this, ex);
				return SerializePacket(new ErrorPacket { Key = "500".ToStr(), Value = ex.ToString().ToStr()})?.Select(Convert.ToInt32).ToArray();
			}
		}

		public string SetDataBase64(string b64)
		{
			try
			{
				var bytes = Convert.FromBase64String(b64);

				return "";
			}
			catch (Exception ex)
			{
				EventsLogger.Error(this, ex);
				return null;
			}
		}

		/// <summary>
		/// Configures the processor's ScanNowFake from the packet, turning each mass range into a
		/// {Min, Max} pair. The settings are stored even when a queue is already running; in that
		/// case null is returned and no scan starts. Otherwise the scan starts asynchronously with
		/// the current Msd and Tune, and an empty array acknowledges it.
		/// </summary>
		private byte[] ProcessSimpleMethodPacket(SimpleMethodPacket packet)
		{
			var msd = GetMsd();
			var scanParams = msd.Processor.ScanNowFake;
			var settings = new ScanNowSettings()
			{
				ScanRate = packet.ScanRate,
				Masses = packet.Masses.Select(m => new[] {m.Min, m.Max}).ToArray(),
				Centroids = packet.Centroids,
				Labels = packet.Labels,
				Raw = packet.Raw,
			};
			scanParams.Settings = settings;
			if (QueueExecutor.Instance.IsRunning)
			{
				return null;
			}

			QueueExecutor.ScanAsync(scanParams, new QueueState(Msd, Tune, true));
			return new byte[0];
		}

		/// <summary>
		/// Only code 0 is handled: it looks up a tune by name in Msd.Tunes, makes it current and
		/// pushes its values. Any other code yields null.
		/// </summary>
		private byte[] ProcessBaseStringPacket(BaseStringPacket packet)
		{
			string str;
			switch (packet.Code)
			{
				case 0://set tune name
					str = packet.Value.GetString();
					Tune = Msd.Tunes[str, false];
					SendTuneAsParams(Tune);
					break;
				default:
					return null;
			}

			return new byte[0];
		}

		/// <summary>
		/// Broadcasts a tune to all clients as SetFloat and SetBool calls, run on a worker thread,
		/// and does nothing while no hub context exists. The float index is a property's position
		/// among Tune's readable and writable double properties, so clients must use the same
		/// order. Position 21 is left out when IsElectronicsOld holds. DetectorGain goes through
		/// SetFloatStatic, which also pushes the derived MultiplierVoltage.
		/// </summary>
		private static void SendTuneAsParams(Tune tune)
		{
			if (Rpc == null)
			{
				return;
			}

			PanelThreadHelper.QueueUserWorkItem(() =>
			{
				var pis = typeof(Tune).GetProperties().Where(p => p.CanRead && p.CanWrite && p.PropertyType == typeof(double)).ToArray();
				for (var i = 0; i < pis.Length; i++)//set params
				{
					if (i != 21 || !IsElectronicsOld)
					{
						Rpc.SendAsync(nameof(SetFloat), i, (double)pis[i].GetValue(tune) );
					}
				}

				// 'C' and -1 are the same encodings that SetBool writes into the tune.
				Rpc.SendAsync(nameof(SetBool), BoolCode.ChemicalIonization, tune.IonizationType == 'C');
				Rpc.SendAsync(nameof(SetBool), BoolCode.NegativeIonization, tune.IonizationPolarity == -1);

				SetFloatStatic(FloatCode.DetectorGain, tune.DetectorGain);
			});
		}

		/// <summary>
		/// The filament and flush codes, like any unlisted code, fall through to an empty
		/// acknowledgement. ProcessBaseStringPacket, by contrast, returns null for codes it does
		/// not know.
		/// </summary>
		private byte[] ProcessBaseCommandPacket(BaseCommandPacket packet)
		{
			var msd = GetMsd();
			switch (packet.Code)
			{
				case BaseCommand_Code.Execute_Cancel:
					QueueExecutor.Cancel();
					break;
				case BaseCommand_Code.Restore_Tune:
					SendTuneAsParams(Tune);
					break;
				case BaseCommand_Code.Backup_Tune:
					// The backup reply is a StorePacket shaped like a tune read (Command 1, Type
					// 1): a name slot, left empty here, followed by the tune's ToString text.
					var json = Tune.ToString();
					var storePacket = new StorePacket { Command = 1, Type = 1, Args = new Str[] { "".ToStr(), json.ToStr() } };
					return SerializePacket(storePacket);
				case BaseCommand_Code.Save_Tune:
					Msd.Tunes.Save(Tune, true);
					break;
				case BaseCommand_Code.Execute_FilamentOn:
					break;
				case BaseCommand_Code.Execute_FilamentOff:
					break;
				case BaseCommand_Code.Execute_FlushPurgeDegasAndBackflush:
					break;
			}

			return new byte[0];
		}

		/// <summary>
		/// Answers store requests by rewriting packet.Args and serializing the same packet back.
		/// Command picks listing (0), reading (1) or deleting (3); Type picks tunes (1), queue
		/// names (2), queue items (3) or reports (4). Unhandled combinations echo the request
		/// unchanged. Any exception, such as reading Args[0] when Args is empty, yields an error
		/// packet instead.
		/// </summary>
		private byte[] ProcessStorePacket(StorePacket packet)
		{
			try
			{
				var msd = GetMsd();
				switch (packet.Command)
				{
					case 0:
						switch (packet.Type)
						{
							//tunes
							case 1:
								packet.Args = msd.GetTunes().Select(t => t.ToStr()).ToArray();
								break;
							case 2:
								// The diagnostics queue name is appended so clients can pick it
								// like a stored queue.
								packet.Args = QueueStorage.GetNames(Msd).Select(n => n.Key.ToStr())
									.Append(DiagnosticsQueueName.ToStr()).ToArray();
							break;
							case 3:
								// A name containing "diagnostics" in any letter case maps to
								// ReportTest's default items instead of stored ones;
								// "Diagnostics-2" would match as well.
								if (packet.Args[0].GetString().IndexOf(DiagnosticsQueueName, StringComparison.InvariantCultureIgnoreCase) >= 0)
								{
									packet.Args = ReportTest.DefaultQueueItems.Select(i => i.Name.ToStr()).ToArray();
								}
								else
								{
									var name = packet.Args[0].GetString();
									packet.Args = QueueStorage.LoadAsQueueItems(name).Select(i => i.Name.ToStr()).ToArray();
								}

								break;
							case 4:
								// When the reports folder does not exist, Args stays as the client
								// sent it.
								if (Directory.Exists(ReportStorage.GetReportsPath(Msd.Connection.Identify.SerialId)))
								{
									packet.Args = ReportStorage.GetNames(Msd.Connection.Identify.SerialId)
										.Select(i => i.ToStr()).ToArray();
								}
								break;
						}

						break;
					case 1:
						switch (packet.Type)
						{
							//tunes
							case 1:
								// The reply alternates name and content: {n1, c1, n2, c2, ...}.
								var list = new List<Str>();
								foreach (var str in packet.Args)
								{
									list.Add(str);
									list.Add(Msd.Tunes[str.GetString(), false].ToString().ToStr());
								}

								packet.Args = list.ToArray();
								break;
							case 4:
								var list4 = new List<Str>();
								foreach (var str in packet.Args)
								{
									list4.Add(str);
									list4.Add(ReportStorage.Load(Msd.Connection.Identify.SerialId, str.GetString()).ToStr());
								}

								packet.Args = list4.ToArray();
								break;
						}

						break;
					case 3:
						switch (packet.Type)
						{
							//tunes
							case 1:
								// Each deletion is attempted on its own; a failure is logged and
								// the remaining names are still processed.
								foreach (var str in packet.Args)
								{
									try
									{
										var path = Msd.Tunes.GetFullPath(str.GetString());
										File.Delete(path);
									}
									catch (Exception ex)
									{
										EventsLogger.Error(this, ex);
									}
								}

								// After deleting, Args becomes a single element: the ToString text
								// of the tune looked up under the first requested name with the
								// true flag.
								packet.Args = new[] { Msd.Tunes[packet.Args[0].GetString(), true].ToString().ToStr() };
								break;
							case 4:
								foreach (var str in packet.Args)
								{
									try
									{
										var reportsPath = ReportStorage.GetReportsPath(Msd.Connection.Identify.SerialId);
										// Each name gets ".yml" appended and must resolve inside
										// the reports folder, so a name such as "../x" is logged
										// and skipped.
										var path = Path.Combine(reportsPath, str.GetString() + ".yml");
										if (!IsInsideFolder(reportsPath, path))
										{
											EventsLogger.Info(nameof(MsdChannel), $"Report name {str.GetString()} is outside of the reports folder.");
											continue;
										}

										File.Delete(path);
									}
									catch (Exception ex)
									{
										EventsLogger.Error(this, ex);
									}
								}

								break;
						}

						break;
					case 4:
						break;
				}

				return SerializePacket(packet);
			}
			catch (Exception ex)
			{
				EventsLogger.Error(this, ex);
				return SerializePacket(new ErrorPacket { Key = "500".ToStr(), Value = ex.ToString().ToStr() });
			}
		}

		/// <summary>
		/// Both paths are made absolute and compared as a case-insensitive prefix. The trailing
		/// separator keeps a sibling folder from matching: "/a/r2/x.yml" does not start with
		/// "/a/r/". An empty folder means the current directory.
		/// </summary>
		private static bool IsInsideFolder(string folder, string path)
		{
			var root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
			if (!Path.EndsInDirectorySeparator(root))
			{
				root += Path.DirectorySeparatorChar;
			}

			return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Broadcasts to all clients, not only those in Contexts, as method "OnData", with the
		/// bytes widened to ints.
		/// </summary>
		private static void WritePacket(IPacket<uint> packet)
		{
			HubContextProvider.MsdChannel?.Clients.All.SendAsync("OnData", SerializePacket(packet).Select(Convert.ToInt32).ToArray());
		}

		/// <summary>
		/// Serializes a single packet as a one-element batch, then copies the stream into an array
		/// of exactly its length.
		/// </summary>
		private static byte[] SerializePacket(IPacket<uint> packet)
		{
			using (var ms = new MemoryStream())
			{
				_packetSerializer.Serialize(ms, new[] { packet });
				var buffer = new byte[ms.Length];
				ms.Position = 0;
				ms.Read(buffer, 0, buffer.Length);

				return buffer;
			}
		}

		/// <summary>
		/// The name may carry a report language after '|'. "Daily|en" runs queue "Daily" and stores
		/// "en" for OnReportGenerated; "Daily" alone stores null. The queue name is kept for
		/// progress packets. Skips are item indices marked not runnable, and a bad index is logged
		/// and ignored. The run starts asynchronously with the processor's tune, or a named default
		/// tune when none is set, and the empty reply acknowledges only the start.
		/// </summary>
		private byte[] ProcessRunPacket(RunPacket packet)
		{
			var names = packet.Name.GetString().Split('|');
			var name = names[0]; 
			GlobalFlagsManager.Instance[ReportLang] = names.Length > 1 ? names[1] : null;
			LastQueueName = name;
			var queueItems = name.IndexOf(DiagnosticsQueueName, StringComparison.InvariantCultureIgnoreCase) >= 0 ?
				ReportTest.DefaultQueueItems.ToArray() :
				QueueStorage.LoadAsQueueItems(name);

			foreach (var s in packet.Skips)
			{
				try
				{
					queueItems[s].IsRunnable = false;
				}
				catch (Exception ex)
				{
					EventsLogger.Error(this, ex);
				}
			}

			QueueExecutor.IsSkipErrors = packet.IgnoreErrors;
			QueueExecutor.IsRunInfinite = packet.RunInfinite;
			QueueExecutor.RunAsync(queueItems,
			new QueueState(Msd, GetMsd().Processor.Tune ?? Msd.Tunes["<E+>", true], true));

			return new byte[0];
		}

		/// <summary>
		/// Casts the processor's Msd. Most hub methods use it and so need an MsdOld instrument to
		/// be present.
		/// </summary>
		private static Rennodex.Msd.Communication.Msd Msd => (Rennodex.Msd.Communication.Msd)GetMsd().Processor.Msd;

		/// <summary>
		/// Reads and writes the processor's live tune, so SetFloatStatic and SetBool change the
		/// tune in use.
		/// </summary>
		private static Tune Tune
		{
			get => GetMsd().Processor.Tune;
			set => GetMsd().Processor.Tune = value;
		}

		/// <summary>
		/// Calling this static no-op forces the static constructor to run.
		/// </summary>
		public static void Init()
		{
		}

		/// <summary>
		/// Broadcast proxy to all clients; it is null while no hub context exists.
		/// </summary>
		private static IClientProxy Rpc => HubContextProvider.MsdChannel?.Clients.All;
		private static bool IsElectronicsOld => Rennodex.Msd.Communication.Msd.IsElectronicsOld;
		private static QueueExecutor QueueExecutor => QueueExecutor.Instance;

		/// <summary>
		/// Copies the current device configuration, applies the change to the copy and sends it.
		/// The result of SendConfiguration is returned.
		/// </summary>
		private static bool SaveConfig(Action<ConfigurationWritable> change)
		{
			var cfg = new ConfigurationWritable().CopyFrom(Msd.Connection.Configuration);
			change(cfg);
			return Msd.Connection.SendConfiguration(cfg, true);
		}

		/// <summary>
		/// Hub entry point. The static version lets server code such as SendTuneAsParams apply
		/// values as well.
		/// </summary>
		public bool SetFloat(FloatCode code, double value)
		{
			return SetFloatStatic(code, value);
		}

		/// <summary>
		/// Writes the value into the live tune and, for some codes, to the hardware. Codes that
		/// only touch the tune return true. Codes that send a method, set a DAC or save
		/// configuration return that call's result, and unknown codes return false.
		/// </summary>
		public static bool SetFloatStatic(FloatCode code, double value)
		{
			switch (code)
			{
				 case FloatCode.FastResolutionIntercept:
				 	Tune.FastResolutionIntercept = value;
				 	break;
				case FloatCode.SlowResolutionIntercept:
					Tune.SlowResolutionIntercept = value;
					break;
				case FloatCode.FastMassIntercept:
					Tune.FastMassIntercept = value;
					break;
				case FloatCode.SlowMassIntercept:
					Tune.SlowMassIntercept = value;
					break;
				case FloatCode.ResolutionSlope:
					Tune.ResolutionSlope = value;
					break;
				case FloatCode.MassSlope:
					Tune.MassSlope = value;
					break;
				case FloatCode.FastScanRate:
					Tune.FastScanRate = value;
					break;
				case FloatCode.SlowScanRate:
					Tune.SlowScanRate = value;
					break;
				case FloatCode.IonOffsetMax:
					Tune.IonOffsetMax = value;
					break;
				case FloatCode.IonOffsetMin:
					Tune.IonOffsetMin = value;
					break;
				case FloatCode.MaxMass:
					Tune.MaxMass = value;
					break;
				// Setting the gain also broadcasts the multiplier voltage computed from it,
				// rounded to a whole number.
				case FloatCode.DetectorGain:
					Tune.DetectorGain = value;
					var ratio = Tune.CalcMultiplierVoltage(value);
					Rpc.SendAsync(nameof(SetFloat), FloatCode.MultiplierVoltage, Math.Round(ratio));
					break;
				case FloatCode.TransferLineTemperature:
					Tune.TransferLineTemperature = value;
					return Msd.SendMethodAndScan(new Method() { TransitionLineTemperature = value });
				case FloatCode.IonSourceTemperature:
					Tune.IonSourceTemperature = value;
					return Msd.SendMethodAndScan(new Method() { IonSourceTemperature = value });
				case FloatCode.PrefilterOffset:
					Tune.PrefilterOffset = value;
					break;
				// The lens codes map onto DAC channels as Lens3 to Lens2, Lens2 to Lens1 and Lens1
				// to EIonFoc. CalcNoise restores the lenses with the same mapping, so the two
				// places must change together.
				case FloatCode.Lens3Voltage:
					Tune.Lens3Voltage = value;
					return Msd.Connection.SetDac(DacChannel.Lens2, value);
				case FloatCode.Lens2Voltage:
					Tune.Lens2Voltage = value;
					return Msd.Connection.SetDac(DacChannel.Lens1, value);
				case FloatCode.Lens1Voltage:
					Tune.Lens1Voltage = value;
					return Msd.Connection.SetDac(DacChannel.EIonFoc, value);
				case FloatCode.ElectronLensVoltage:
					Tune.ElectronLensVoltage = value;
					return Msd.Connection.SetDac(DacChannel.ElectronLens, value);
				case FloatCode.EmissionCurrent:
					Tune.EmissionCurrent = value;
					break;
				case FloatCode.ElectronEnergy:
					Tune.ElectronEnergy = value;
					return Msd.Connection.SetDac(DacChannel.ElectronEnergy, value);
				case FloatCode.DcRfGain:
					Tune.DcRfGain = value;
					// Only on old electronics is DcRfGain also saved to configuration as
					// DcRfRatio; otherwise it lives only in the tune. GetConfigAsParams uses the
					// same condition.
					if (IsElectronicsOld)
					{
						return SaveConfig(v => v.DcRfRatio = value);
					}

					break;
				case FloatCode.RfDetectorTemperature:
					Tune.RfDetectorTemperature = value;
					break;
				// Inverse of the gain-to-voltage relation. The detector polynomial is inverted in
				// log space at log(value), with the log of the current gain as third argument, and
				// the result is exponentiated. A NaN result leaves the tune untouched and returns
				// false; otherwise the rounded gain is stored and broadcast.
				case FloatCode.MultiplierVoltage:
					var coeff = Tune.GetDetectorCoeffs();
					var g = Math.Exp(Polynomial.CalcInvValue(coeff, Math.Log(value), Math.Log(Tune.DetectorGain)));
					if (double.IsNaN(g))
					{
						return false;
					}

					Tune.DetectorGain = Math.Round(g);
					Rpc.SendAsync(nameof(SetFloat), FloatCode.DetectorGain, Math.Round(g));
					break;
				case FloatCode.BenderVoltage:
					// && short-circuits, so the configuration is saved only if the DAC write
					// succeeded. Neither the bender voltage nor the frequency is stored in the
					// tune.
					return Msd.Connection.SetDac(DacChannel.Bend, value) && SaveConfig(v => v.Bender = value);
				case FloatCode.GeneratorFrequency:
					return SaveConfig(v => v.Frequency = value);
				default:
					return false;
			}

			return true;
		}

		/// <summary>
		/// Tune flags return true; device flags return the configuration or digital-line result;
		/// unknown codes return false.
		/// </summary>
		public bool SetBool(BoolCode code, bool value)
		{
			switch (code)
			{
				case BoolCode.ChemicalIonization:
					Tune.IonizationType = value ? 'C' : 'E';
					break;
				case BoolCode.NegativeIonization:
					Tune.IonizationPolarity = (sbyte)(value ? -1 : 1);
					break;
				case BoolCode.Cathode2:
					// Cathode2 cannot be changed while a scan is running.
					if (QueueExecutor.IsScanning)
					{
						return false;
					}

					return SaveConfig(v => v.Params = v.Params.Set(ConfigurationParams.SmartFilament, value));
				case BoolCode.DeepVacuumGaugeOn:
					return SaveConfig(v => v.Params = v.Params.Set(ConfigurationParams.VacuumGauge, value));
				// For the digital lines, the flag is passed as the first argument to switch it on
				// and as the second to switch it off.
				case BoolCode.GeneratorOn:
					return !value ? 
						Msd.Connection.SetDigital(DigitalState.None, DigitalState.OscillatorOn) : 
						Msd.Connection.SetDigital(DigitalState.OscillatorOn, DigitalState.None);
				case BoolCode.RodsNegative:
					return SaveConfig(v => v.Params = v.Params.Set(ConfigurationParams.RodsMinus, value));
				case BoolCode.CathodeOn:
					return !value ? 
						Msd.Connection.SetDigital(DigitalState.None, DigitalState.FilaOn) : 
						Msd.Connection.SetDigital(DigitalState.FilaOn, DigitalState.None);
				case BoolCode.DynodeOn:
					return !value ? 
						Msd.Connection.SetDigital(DigitalState.None, DigitalState.DynOn) : 
						Msd.Connection.SetDigital(DigitalState.DynOn, DigitalState.None);
				case BoolCode.MultiplierOn:
					return !value ? 
						Msd.Connection.SetDigital(DigitalState.None, DigitalState.MultOn) : 
						Msd.Connection.SetDigital(DigitalState.MultOn, DigitalState.None);
				default:
					return false;
			}

			return true;
		}

		#region AutoTuneMsdExtension
		public bool SetGasReagentFlow(GasReagent gas, double flow)
		{
			return Msd.Connection.SetDac(DacChannel.ReagentFlow, gas.GasFlow2Voltage(flow));
		}

		/// <summary>
		/// Closes both inlet valves, then opens the chosen one; a channel other than A or B leaves
		/// both closed. Returns false when there is no diagnostic data.
		/// </summary>
		public bool SetGasReagentChannel(GasReagentChannel chan)
		{
			if (Msd.Diagnostic == null)
			{
				return false;
			}

			var oldValves = Msd.Diagnostic.Vacuum.Valves;
			var offValves = oldValves.Set(VacuumValves.InletAValve | VacuumValves.InletBValve, false);
			var newValves = offValves;
			switch (chan)
			{
				case GasReagentChannel.A:
					newValves |= VacuumValves.InletAValve;
					break;
				case GasReagentChannel.B:
					newValves |= VacuumValves.InletBValve;
					break;
			}

			// Switching directly between A and B closes both valves, waits 40 seconds on a
			// background task and then opens the new one. True is returned at once, before the
			// valves change, and the valve results are not reported.
			if (oldValves.HasFlag(VacuumValves.InletAValve) && newValves.HasFlag(VacuumValves.InletBValve) ||
				oldValves.HasFlag(VacuumValves.InletBValve) && newValves.HasFlag(VacuumValves.InletAValve))
			{
				Task.Factory.StartNew(() =>
				{
					Msd.Connection.OpenValves(offValves);
					Thread.Sleep(40_000);
					Msd.Connection.OpenValves(newValves);
				});
			}
			else
			{
				return Msd.Connection.OpenValves(newValves);
			}


			return true;
		}

		public bool SetCalibrationGasFlow(CalibrationGas flow)
		{
			return Msd.SetCalibrationGas(flow);
		}

		/// <summary>
		/// Changes the IP for the current hostname, then reconnects at the new address and saves
		/// the configuration there. The reconnected instance is disposed afterwards.
		/// </summary>
		public bool SetNetwork(string address, string mask, string gate)
		{
			if (!Msd.Connection.ChangeIp(Msd.ConnectionInfo.Hostname, address, mask, gate))
			{
				return false;
			}

			using (var msd = Msd.Reconnect(new ConnectionInfo(address, 5300)))
			{
				return msd != null && msd.Connection.SaveConfiguration();
			}
		}

		public ConnectionInfo GetNetwork()
		{
			return Msd.ConnectionInfo;
		}

		/// <summary>
		/// Each case passes a counters object with only the chosen field set to TimeSpan.MaxValue.
		/// Counters held in flash also receive the current vacuum counters.
		/// </summary>
		public bool ResetUsageCounter(UsageCounter counter)
		{
			switch (counter)
			{
				case UsageCounter.TmpTime:
					return Msd.Connection.ResetCounters(new VacuumCounters() { Pump = TimeSpan.MaxValue });
				case UsageCounter.ForevacuumPumpTime:
					return Msd.Connection.ResetCounters(new VacuumCounters() { Oil = TimeSpan.MaxValue });
				case UsageCounter.IonSourceTime:
					return Msd.Connection.ResetCounters(new VacuumCounters() { Ion = TimeSpan.MaxValue });
				case UsageCounter.Cathode1Time:
					return Msd.Connection.ResetCounters(new VacuumCounters() { Fil1 = TimeSpan.MaxValue });
				case UsageCounter.Cathode2Time:
					return Msd.Connection.ResetCounters(new VacuumCounters() { Fil2 = TimeSpan.MaxValue });
				case UsageCounter.MultiplierTime:
					return Msd.Connection.ResetCounters(new VacuumCounters() { Mult = TimeSpan.MaxValue });
				case UsageCounter.TurboPumpOilCartridgeUse:
					return Msd.Flash.ResetCounters(new FlashCounters { TurboPumpOilCartridgeUse = TimeSpan.MaxValue },
						Msd.Connection.QueryCounters());
				case UsageCounter.TurboPumpBearingUse:
					return Msd.Flash.ResetCounters(new FlashCounters { TurboPumpBearingUse = TimeSpan.MaxValue },
						Msd.Connection.QueryCounters());
				case UsageCounter.VacuumFluidOfDiffusionPumpAge:
					return Msd.Flash.ResetCounters(new FlashCounters { VacuumFluidOfDiffusionPumpAge = TimeSpan.MaxValue }, Msd.Connection.QueryCounters());
				case UsageCounter.ForelinePumpOilUse:
					return Msd.Flash.ResetCounters(new FlashCounters { ForelinePumpOilUse = TimeSpan.MaxValue }, Msd.Connection.QueryCounters());
				case UsageCounter.ForelinePumpOilAge:
					return Msd.Flash.ResetCounters(new FlashCounters { ForelinePumpOilAge = TimeSpan.MaxValue }, Msd.Connection.QueryCounters());
				case UsageCounter.OilFreeForelinePumpAge:
					return Msd.Flash.ResetCounters(new FlashCounters { OilFreeForelinePumpAge = TimeSpan.MaxValue }, Msd.Connection.QueryCounters());
				default:
					return false;
			}
		}

		/// <summary>
		/// Flash counters are derived from the vacuum counters queried first, and both are returned
		/// together.
		/// </summary>
		public CountersBundle GetUsageCounters()
		{
			var counters = Msd.Connection.QueryCounters();
			var flCounters = Msd.Flash.QueryCounters(counters);

			return new CountersBundle(flCounters, counters);
		}

		/// <summary>
		/// Alerts are cleared first, but only the result of clearing the alarms is returned.
		/// </summary>
		public bool ClearAlarms()
		{
			Msd.ClearAlerts(Alerts.None);
			return Msd.ClearAlarms(AlarmsState.None);
		}

		public void Shutdown()
		{
			Msd.Shutdown();
		}

		public void Initialize()
		{
			Msd.Initialize();
		}

		public bool SendMainRom(byte[] bytes)
		{
			return Msd.Connection.SendMainRom(bytes);
		}

		public bool SendVacuumRom(byte[] bytes)
		{
			return Msd.Connection.SendVacuumRom(bytes);
		}

		public bool ExitRom()
		{
			return Msd.Connection.ExitRom();
		}

		public MsdChannelVersions GetVersions()
		{
			if (Msd == null)
			{
				return null;
			}

			return new MsdChannelVersions()
			{
				IdentifyReadable = Msd.Connection.Identify,
				VacuumHardware = Msd.Connection.QueryVacuumHardware(),
				VacuumVersion = Msd.Connection.QueryVacuumVersion(),
				VacuumLoaderVersion = Msd.Connection.QueryVacuumLoader()?.Version,
				TurboMolecularPumpName = Msd.TurboMolecularPump.Name,
				TurboMolecularPumpVersion = Msd.TurboMolecularPump.Version
			};
		}

		/// <summary>
		/// Pushes configuration-held values to all clients as SetFloat and SetBool calls. DcRfGain
		/// is included only on old electronics, the same condition under which SetFloatStatic saves
		/// it.
		/// </summary>
		public void GetConfigAsParams()
		{
			var cfg = Msd.Connection.Configuration;
			Rpc.SendAsync(nameof(SetFloat), FloatCode.GeneratorFrequency, cfg.Frequency);
			Rpc.SendAsync(nameof(SetFloat), FloatCode.BenderVoltage, cfg.Bender);
			if (IsElectronicsOld)
			{
				Rpc.SendAsync(nameof(SetFloat), FloatCode.DcRfGain, cfg.DcRfRatio);
			}

			Rpc.SendAsync(nameof(SetBool), BoolCode.Cathode2, cfg.Params.HasFlag(ConfigurationParams.SmartFilament));
			Rpc.SendAsync(nameof(SetBool), BoolCode.DeepVacuumGaugeOn, cfg.Params.HasFlag(ConfigurationParams.VacuumGauge));
			Rpc.SendAsync(nameof(SetBool), BoolCode.RodsNegative, cfg.Params.HasFlag(ConfigurationParams.RodsMinus));
		}

		public void VacuumInterlock()
		{
			Msd.VacuumInterlock();
		}

		/// <summary>
		/// Returns NaN when the measurement fails. Either way, the tune's electron and lens DAC
		/// values are written back afterwards, using the same channel mapping as SetFloatStatic.
		/// </summary>
		public double CalcNoise()
		{
			var noise = double.NaN;
			if (Msd.SendMethodAndCalcNoise(out var n))
			{
				noise = n;
			}

			var conn = Msd.Connection;
			conn.SetDac(DacChannel.ElectronEnergy, Tune.ElectronEnergy);
			conn.SetDac(DacChannel.ElectronLens, Tune.ElectronLensVoltage);
			conn.SetDac(DacChannel.EIonFoc, Tune.Lens1Voltage);
			conn.SetDac(DacChannel.Lens1, Tune.Lens2Voltage);
			conn.SetDac(DacChannel.Lens2, Tune.Lens3Voltage);
			return noise;
		}

		/// <summary>
		/// Changes the serial id, reconnects with null connection info and saves the configuration
		/// on the new connection.
		/// </summary>
		public bool SetSerialId(string serialId)
		{
			if (!Msd.Connection.ChangeSerialId(Msd.Connection.Identify.SerialId, serialId))
			{
				return false;
			}

			using (var msd = Msd.Reconnect(null))
			{
				return msd != null && msd.Connection.SaveConfiguration();
			}
		}

		/// <summary>
		/// QueryCounters is passed as a delegate rather than as an already queried value.
		/// </summary>
		public bool SetFlashConfig(FlashConfiguration config)
		{
			return Msd.Flash.SetConfiguration(config, new Func<VacuumCounters>(Msd.Connection.QueryCounters));
		}

		public MsdAppConfig GetAppConfig()
		{
			return Msd.AppConfig;
		}

		/// <summary>
		/// Copies only the four filter and control settings onto the live app config and saves it;
		/// other fields of the argument are ignored. Returns false when no app config exists.
		/// </summary>
		public bool SetAppConfig(MsdAppConfig config)
		{
			var appConfig = Msd.AppConfig;
			if (appConfig == null)
			{
				return false;
			}

			appConfig.Spike3DFilterOp = config.Spike3DFilterOp;
			appConfig.SmoothFilterHalfWidth = config.SmoothFilterHalfWidth;
			appConfig.IsMultiplierControl = config.IsMultiplierControl;
			appConfig.IsDynodeControl = config.IsDynodeControl;
			appConfig.Save();
			return true;
		}
		#endregion
	}
}
