/*
 * Connects the panel to a mass-selective detector over a WebSocket client and exchanges binary
 * packets that a header-based packet serializer encodes and decodes. When the connection opens, a
 * burst of requests asks for the protocol version, tune, method, store lists, settings, CAN state
 * and stage. Replies arrive in ClientDataReceived, and ProcessPacket dispatches them by type to
 * update Params, the instrument stage, queue lists, tunes and scans. Scans are converted according
 * to the method's scan format and raised through ScanBuilded unless IsLocked is set. The current
 * method lives in the packet manager's MethodPacket and is converted to and from a JSON UI form or
 * Base64 bytes. Two timers are recreated on each connect, and the ten-second one reconnects with
 * the stored connection string when no data arrives.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using Rennodex.A4MSD.Data.Scans;
using Rennodex.A4MSD.Data.StoreUtils;
using Rennodex.A4MSD.Model.Classes;
using Rennodex.A4MSD.Model.Utils;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Common.Services;
using Rennodex.Panel.Msd;
using Rennodex.Panel.MSD.Helpers;
using Rennodex.Panel.MSD.Model;
using Rennodex.Panel.MSD.Model.Mode;
using Rennodex.Panel.MSD.Model.MRM;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;
using InteractivityCommand = Rennodex.Panel.Common.Services.InteractivityCommand;
using ModeType = Rennodex.Panel.Common.ModeType;
using MSDType = Rennodex.Panel.Common.MSDType;
using Param = Rennodex.Panel.Common.Param;
using ParamInfo = Rennodex.Panel.Common.ParamInfo;
using Timer = System.Threading.Timer;

namespace Rennodex.Panel.MSD;

public class Instrument : NotifyPropertyChanged, IMSDInstrument, ILicenseDependentInstrument
{
    /// <summary>
    /// Settings key for the persisted client identifier. Initialize creates a value on first use,
    /// and GetConnectionParams sends it as the "id" query value with a "PanelMsdClient_" prefix.
    /// </summary>
    private const string clientIdKey = "MsdClientId";
    private readonly Params _params = new();
    private readonly ParamInfoEngine _paramInfoEngine;
    private readonly ParamInfos _paramInfos;
    private readonly RefParamInfos _refParamInfos;
    /// <summary>
    /// Main serializer, used to decode every incoming packet and encode every outgoing one.
    /// ProcessBaseStringPacket sets its ProtocolVersion from the device's reply.
    /// </summary>
    private readonly PacketSerializer<uint> _packetSerializer;
    /// <summary>
    /// Separate serializer that knows only a MethodPacket of its own, not the packet manager's.
    /// GetUiMode uses it to decode stored methods.
    /// </summary>
    private readonly PacketSerializer<uint> _modePacketSerializer;
    private readonly Stopwatch _analysisStopWatch = new Stopwatch();
    private Client? _client;
    private readonly CanParameters _canParameters;
    private readonly PacketsManager _packetManager;
    private readonly CanPacket _canPacket = new();
    private readonly ScanPacket _scanPacket = new();
    private const string MsdDeviceId = "MSD";
    private readonly Param _pumpSpeedParam;
    private readonly Param _maxPumpSpeedParam;
    private readonly Param _q1ThermostatParam;
    private readonly Param _q2ThermostatParam;
    private readonly Param _msdTypeParam;
    /// <summary>
    /// Shared output buffer of about one megabyte. WritePacket locks on it and serializes into a
    /// non-expandable MemoryStream over it, so a packet that does not fit throws, and WritePacket
    /// logs that exception.
    /// </summary>
    readonly byte[] _writeBuffer = new byte[1024000];
    private Timer? _receiveTimer;
    private Timer? _receiveTimeTimer;
    /// <summary>
    /// Ten seconds in milliseconds. The reconnect timer fires after this long without received
    /// data.
    /// </summary>
    private const int ReceiveDataTimeOut = 10 * 1000;
    /// <summary>
    /// When this is set before a connection opens, CreateReceiveTimer creates neither timer, so
    /// silence never triggers a reconnect.
    /// </summary>
    public bool NoReceiveTimer;
    private readonly Stopwatch _receiveWatch = new Stopwatch();
    private string? _connection;
    /// <summary>
    /// Set by ClientDisconnected while the stage is Started and cleared by ClientConnected.
    /// </summary>
    private bool _needRequestScan;
    /// <summary>
    /// Number of the last scan that passed through ProcessScan; -1 means none. While Started,
    /// GetConnectionParams asks to resume at _lastScan + 1, so after scan 41 it sends "42". The
    /// InstrumentStage setter resets this to -1 whenever the stage leaves Started.
    /// </summary>
    private int _lastScan = -1;
    /// <summary>
    /// Default of 0.010 until the device answers GetScanDelay with a float packet of code 13.
    /// </summary>
    public double ScanDelay { get; set; } = 0.010d;

    /// <summary>
    /// Named wait handles for pending requests. "QueuesList" is reset before the queue list is
    /// requested and set when the list arrives in ProcessStorePacket.
    /// </summary>
    readonly ConcurrentDictionary<string, ManualResetEvent> _requestEvents = new ConcurrentDictionary<string, ManualResetEvent>();

    /// <summary>
    /// Set by every run-progress packet and every error packet.
    /// </summary>
    readonly ManualResetEvent _setModeEvent = new ManualResetEvent(false);

    public string SerialNumber { get; private set; } = "NS";

    /// <summary>
    /// Result slot for one tune name. Its Event is set only after the tune's YAML has been read and
    /// its emission current stored in Tune.
    /// </summary>
    class TuneResult
    {
        public string? TuneName { get; set; }
        public ManualResetEvent Event { get; private set; } = new ManualResetEvent(false);
        public TuneDummy Tune { get; private set; } = new TuneDummy();
    }

    /// <summary>
    /// Keyed by the tune name as it arrives in store replies. GetTune looks names up here after
    /// stripping angle brackets.
    /// </summary>
    readonly ConcurrentDictionary<string, TuneResult> _tuneEvents = new ConcurrentDictionary<string, TuneResult>();
    private string[] _calibrationsList = Array.Empty<string>();
    private MsdQueue[] _queuesList = Array.Empty<MsdQueue>();
    /// <summary>
    /// Static, so it is shared by all instances. It becomes true when a queue starts and false when
    /// an item fails during a RunQueue run, and OnClose uses it to choose the final commands.
    /// </summary>
    private static bool _isTuneCompleted;

    static readonly InteractivityCommand CommandOk = new InteractivityCommand
    {
        Id = "CommandOk",
        Name = "OK"
    };

    static readonly InteractivityCommand CommandCancel = new InteractivityCommand
    {
        Id = "CommandCancel",
        Name = "Cancel"
    };

    static readonly InteractivityCommand CommandReport = new InteractivityCommand
    {
        Id = "CommandReport",
        Name = "Report"
    };

    /// <summary>
    /// Static dialog for the queue that is running. It is replaced at each queue start, and
    /// UpdateItem and OnClose change its items and commands.
    /// </summary>
    static Interactivity _msdDiagnosticInteractivity = new Interactivity();
    /// <summary>
    /// Cycle-check state for OnCentroidScan. prev is the previous scan's index in its group, max is
    /// the highest index seen during the first pass of a segment, collect is true while that pass
    /// is being measured, and prevSegment is the previous segment number (-1 before any scan).
    /// </summary>
    private int prev;
    private int max;
    private bool collect;
    private int prevSegment = -1;

    public Instrument()
    {
        // Param infos are loaded from the XML file before any AddParam call, because AddParam
        // resolves each param's Info from _paramInfos and _refParamInfos.
        _paramInfoEngine = new ParamInfoEngine(this);
        ParamInfoEngine.LoadParamInfos(_paramInfos = new ParamInfos(), "MSD_ParamInfos_Rus.xml");
        _refParamInfos = new RefParamInfos(_paramInfos);
        _canParameters = new CanParameters();
        _packetManager = new PacketsManager();

        // Recognizes the shared _canPacket together with every packet of the packet manager.
        // MSDHeaderPacket is the header, and no byte reversal is applied.
        _packetSerializer = new PacketSerializer<uint>(() => new MSDHeaderPacket(), new IPacket<uint>[] { _canPacket }.Concat(_packetManager.Packets).ToArray())
        {
            Reverse = ReverseFlag.None
        };

        _modePacketSerializer = new PacketSerializer<uint>(() => new MSDHeaderPacket(), new IPacket<uint>[] { new MethodPacket() })
        {
            Reverse = ReverseFlag.None
        };

        _q1ThermostatParam = AddParam(MsdDeviceId, 1, "Q1Thermostat", (s, i, p, info) => new Param(s, i, p, info, this));
        _q2ThermostatParam = AddParam(MsdDeviceId, 1, "Q2Thermostat", (s, i, p, info) => new Param(s, i, p, info, this));
        // Starts with Measured set to 1 and IsReal set to true. The MSDType setter overwrites
        // Measured with the detected type.
        _msdTypeParam = AddParam(MsdDeviceId, 1, "MSDTypeInternal", (s, i, p, info) => new Param(s, i, p, info, this) { Measured = 1, IsReal = true });

        // Creates the CAN-derived params and pairs the temperature params. It runs after the
        // thermostat and type params and before the pump params.
        CreateCanParams();

        _pumpSpeedParam = AddParam(MsdDeviceId, 1, "PumpSpeed", (s, i, p, info) => new Param(s, i, p, info, this));
        _maxPumpSpeedParam = AddParam(MsdDeviceId, 1, MaxPumpSpeedPropertyName, (s, i, p, info) => new Param(s, i, p, info, this));
        _shuttingDownParam = AddParam(MsdDeviceId, 1, "ShuttingDown", (s, i, p, info) => new Param(s, i, p, info, this));
    }

    #region Interface methods

    /// <summary>
    /// Stores the settings and makes sure a persistent client id exists, creating a GUID-based one
    /// if the entry is empty. It then restores the method saved under "MsdMode".
    /// GetConnectionParams reads Settings, so Connect relies on this having run.
    /// </summary>
    public void Initialize(InstrumentSettings settings)
    {
        Settings = settings;
        var key = clientIdKey;
        var clientId = settings[key];
        if (string.IsNullOrEmpty(clientId))
        {
            clientId = $"PanelMsdClient_{Guid.NewGuid():N}";
            settings[key] = clientId;
        }

        LoadMode();
    }

    public string PluginId => MsdDeviceId;
    public new InstrumentNamespace NameSpace => InstrumentNamespace.MSD;
    public Params Params => _params;
    public ParamInfos ParamInfos => _paramInfos;
    public void RefreshParamInfos()
    {
    }

    public void RunConfig()
    {
    }

    /// <summary>
    /// Decodes the Base64 text stored by SaveMode and feeds it to the main serializer. An empty or
    /// missing entry leaves the method unchanged. Clearing _analysisTime makes GetAnalysisTime
    /// recompute from the restored packet.
    /// </summary>
    private void LoadMode()
    {
        var mode = Settings["MsdMode"];
        if (string.IsNullOrEmpty(mode))
            return;

        var bytes = Convert.FromBase64String(mode);

        using var stream = new MemoryStream(bytes);

        _packetSerializer.Deserialize(stream);

        _analysisTime = null;
    }

    /// <summary>
    /// Serializes only the packet manager's MethodPacket with the main serializer and stores the
    /// bytes as Base64 under "MsdMode", the key LoadMode reads.
    /// </summary>
    private void SaveMode()
    {
        using var stream = new MemoryStream();

        _packetSerializer.Serialize(stream, new IPacket<uint>[] { _packetManager.MethodPacket });

        var outBytes = new byte[stream.Length];
        stream.Position = 0;
        stream.Read(outBytes, 0, outBytes.Length);

        Settings["MsdMode"] = Convert.ToBase64String(outBytes);
    }

    /// <summary>
    /// Creates one Param per CAN parameter and links each to its source through MeasuredParam.
    /// Number parameters become CanParamPm3. Each flag of a flag parameter becomes its own Param,
    /// named by joining the parameter's name and the flag's name. One-byte flag parameters whose id
    /// is in ErrorCans produce CanErrorParam instead of CanFlagParamPm3.
    /// </summary>
    private void CreateCanParams()
    {
        foreach (var canParameter in _canParameters.CanParams.Values)
        {
            switch (canParameter)
            {
                case CanNumberParam canNumberParam:
                    AddParam(MsdDeviceId, 1, canNumberParam.Name, (s, i, arg3, arg4) => new CanParamPm3(s, i, arg3, _paramInfos, this)).MeasuredParam = canNumberParam;
                    break;
                case CanFlagsParam2B canFlagsParam2B:
                {
                    foreach (var flag in canFlagsParam2B.Flags)
                    {
                        AddParam(MsdDeviceId, 1, canFlagsParam2B.Name + flag.Name, (s, i, arg3, arg4) => new CanFlagParamPm3(s, i, arg3, _paramInfos, this, flag)).MeasuredParam = canFlagsParam2B;
                    }
                }
                    break;
                case CanFlagsParam1B canFlagsParam1B:
                {
                    foreach (var flag in canFlagsParam1B.Flags)
                    {
                        (IsErrorParam(canFlagsParam1B.Id)
                            ? AddParam(MsdDeviceId, 1, canFlagsParam1B.Name + flag.Name, (s, i, arg3, arg4) => new CanErrorParam(s, i, arg3, _paramInfos, this, flag))
                            : AddParam(MsdDeviceId, 1, canFlagsParam1B.Name + flag.Name, (s, i, arg3, arg4) => new CanFlagParamPm3(s, i, arg3, _paramInfos, this, flag))).MeasuredParam = canFlagsParam1B;
                    }
                    break;
                }
            }
        }

        // Pairs each measured temperature param with a controlled param and a tolerance flag. The
        // arguments are matched as substrings of ParamId by PairParams.
        PairParams("1601", "305", "VGH_TOLERANCE_92isTemp")
            .PairParams("1600", "304", "VGH_TOLERANCE_92tlTemp");
    }

    private static bool IsErrorParam(uint id)
    {
        return ErrorCans.Contains(id);
    }

    /// <summary>
    /// Looks up params by substring of ParamId, taking the first match, so "305" matches any id
    /// that contains it. The link is made only when all three lookups find params of the expected
    /// types; otherwise nothing changes. Returns this so that calls can be chained.
    /// </summary>
    private Instrument PairParams(string measured, string controlled, string wrong)
    {
        if (Params.FirstOrDefault(p => p.Id.ParamId.Contains(controlled)) is CanParamPm3 controlledParam)
        {
            if (Params.FirstOrDefault(p => p.Id.ParamId.Contains(measured)) is CanParamPm3 measuredParam &&
                Params.FirstOrDefault(p => p.Id.ParamId.Contains(wrong)) is CanFlagParamPm3 wrongParam)
            {
                measuredParam.ControlledParam = controlledParam.MeasuredParam;
                measuredParam.WrongParam = wrongParam;
            }
        }

        return this;
    }

    /// <summary>
    /// Profile scans skip the cycle check and go straight to ProcessScan.
    /// </summary>
    private void OnProfileScan(ProfileScan scan)
    {
        ProcessScan(scan);
    }

    /// <summary>
    /// Checks scan numbering within groups and logs an error when the sequence breaks; the scan is
    /// forwarded either way. Worked example: a new segment starts collecting, and scans with
    /// indices 1, 2 and 3 set max to 3. The next index 0 ends collecting. After that, each nonzero
    /// index must be the previous one plus 1, and at index 0 the previous index must equal max. So
    /// 0,1,2,3,0 passes, while 0,1,3 logs the "-----" error.
    /// </summary>
    private void OnCentroidScan(CentroidScan scan)
    {
        // проверка цикла
        if (prevSegment != scan.NumSegment)
        {
            // At a segment change, the previous segment's last index is compared with its measured
            // max, and then a new measurement starts.
            if(prev != max)
            {
                EventsLogger.Error(this, new Exception("++++++Цикл нарушен!!!!!!!!!!!!!!!"));
            }
            max = 0;
            collect = true;
        }
        else
        {
            // During the first pass, max follows the latest nonzero index, and index 0 marks the
            // pass as complete.
            if (collect)
            {
                if(scan.NumScanInGroup == 0)
                {
                    collect = false;
                }
                else
                {
                    max = scan.NumScanInGroup;
                }
            }
            else
            {
                // An index of 0 closes a group, so the group must have reached max.
                if(scan.NumScanInGroup == 0)
                {
                    if (prev != max)
                    {
                        EventsLogger.Error(this, new Exception("++++++Цикл нарушен!!!!!!!!!!!!!!!"));
                    }
                }
                else
                {
                    // Within a group, indices must rise by exactly one.
                    var delta = scan.NumScanInGroup - prev;
                    if (delta != 1)
                    {
                        EventsLogger.Error(this, new Exception("-----Цикл нарушен!!!!!!!!!!!!!!!"));
                    }
                }
            }
        }
        prevSegment = scan.NumSegment;
        prev = scan.NumScanInGroup;
        ProcessScan(scan);
    }

    /// <summary>
    /// The scan number is recorded before the lock check, so a reconnect resumes after the newest
    /// scan even while scans are not being raised.
    /// </summary>
    private void ProcessScan(IScan scan)
    {
        _lastScan = scan.Number;
        if (IsLocked)
            return;
        ScanBuilded?.Invoke(this, scan);
    }

    /// <summary>
    /// Closes the client and then detaches this instance's handlers from it.
    /// </summary>
    public void Dispose()
    {
        Disconnect();
        UnsubscribeClient(_client);
    }

    public event Action<IDiagnosticLogSupport, ArraySegment<byte>>? DiagDataRx;
    public event Action<IDiagnosticLogSupport, ArraySegment<byte>>? DiagDataTx;
    public event Action<IDiagnosticLogSupport, string>? DiagDataTextRx;
    public event Action<IDiagnosticLogSupport, string>? DiagDataTextTx;
    /// <summary>
    /// Parses address and port from the connection string and detaches handlers from any previous
    /// client. It then creates a new WebSocket client and subscribes to it before Open, so the
    /// connection events reach this instance. The string is kept in _connection so the reconnect
    /// timer can call this again. ParamsGetter supplies the id and resume-scan values each time the
    /// client opens.
    /// </summary>
    public void Connect(string connection)
    {
        _connection = connection;
        var parameters = ConnectionParameters.Deserialize(connection);

        UnsubscribeClient(_client);

        var webSocketClient = new WebSocketClient((_) => { });
        _client = webSocketClient;

        SubscribeClient(_client);

        webSocketClient.IpAddress = new IPAddress(parameters.Address);
        webSocketClient.Port = parameters.Port;
        webSocketClient.ParamsGetter = GetConnectionParams;

        _client.Open();
    }

    /// <summary>
    /// The scan value is empty unless the stage is Started. When Started with _lastScan at 41 it is
    /// "42"; with _lastScan at -1 it is "0".
    /// </summary>
    private Dictionary<string, string> GetConnectionParams()
    {
        return new Dictionary<string, string>
        {
            { "id" , "PanelMsdClient_" + Settings[clientIdKey] },
            { "scan", InstrumentStage == InstrumentStage.Started ? $"{_lastScan + 1}" : "" }
        };
    }

    /// <summary>
    /// Handlers are attached to the _client field, so both Connect overloads assign the field
    /// before calling this.
    /// </summary>
    private void SubscribeClient(Client? client)
    {
        _client!.DataReceived1 += ClientDataReceived;
        _client.Connected += ClientConnected;
        _client.Disconnected += ClientDisconnected;
        _client.ConnectionFailed += ClientConnectionFailed;
    }

    private void ClientConnectionFailed(object? sender, EventArgs e)
    {
        OnConnectionFailed?.Invoke(this);
    }

    /// <summary>
    /// Disposing the timers stops the silence-driven reconnect until the next successful connect
    /// creates them again.
    /// </summary>
    private void ClientDisconnected(object? sender, EventArgs e)
    {
        if (InstrumentStage == InstrumentStage.Started)
        {
            _needRequestScan = true;
        }

        DestroyReceiveTimer();
        RaiseConnectedStateChanged();
    }

    /// <summary>
    /// Sends the initial request burst, and the replies are handled as they arrive through
    /// ProcessPacket. The reply to the protocol-version request sets ProtocolVersion on both
    /// serializers. Timers are created last, after all requests have been written.
    /// </summary>
    private void ClientConnected(object? sender, EventArgs e)
    {
        _needRequestScan = false;
        RaiseConnectedStateChanged();

        // Узнать версию протокола
        WritePacket(new BaseCommandPacket { Code = BaseCommand_Code.GetProtocolVersion });

        // Enables the device's CAN filter.
        WritePacket(new CanFilterPacket { Enable = true });

        // Послать запросы на получение md настроек
        WritePacket(new BaseCommandPacket { Code = BaseCommand_Code.GetTuneAsParams });
        WritePacket(new BaseCommandPacket { Code = BaseCommand_Code.GetTuneAsStr });

        // Запросы для получения Method
        WritePacket(new BaseCommandPacket { Code = BaseCommand_Code.GetMethod });

        // Запросы для получения калибровок
        WritePacket(new StorePacket { Type = 1, Command = 0 });

        const string settingsKey = "settings.yaml";
        // Requests the settings.yaml store entry. Its reply sets SerialNumber and raises
        // AllParametersLoaded.
        WritePacket(new StorePacket { Type = 5, Command = 1, Args = new[] { StrBuilder.ToStr(settingsKey) } });

        // Sets a request flag inside the CAN parameter's data and then sends that parameter's
        // current four-byte image.
        _canParameters.VGH_MASTER_REQ_302.Set_req.Value = true;
        WritePacket(CreateCanPacket(_canParameters.VGH_MASTER_REQ_302));

        _canParameters.VGH_MASTER_REQ_PUMPSERVICE_1650.Service_req.Value = true;
        WritePacket(CreateCanPacket(_canParameters.VGH_MASTER_REQ_PUMPSERVICE_1650));

        WritePacket(new BaseCommandPacket { Code = BaseCommand_Code.GetStage });
        WritePacket(new BaseCommandPacket { Code = BaseCommand_Code.GetMaxPumpSpeed });
        WritePacket(new BaseCommandPacket { Code = BaseCommand_Code.GetScanDelay });

        // Resets the event before requesting the queue list, so a waiter cannot see a set left
        // over from an earlier connection.
        _requestEvents.GetOrAdd("QueuesList", _ => new ManualResetEvent(false)).Reset();
        WritePacket(new StorePacket { Type = 2, Command = 0 });

        // Disposes any leftover timers before creating new ones, so each connection has exactly
        // one pair.
        DestroyReceiveTimer();
        CreateReceiveTimer();
    }

    /// <summary>
    /// Packs the parameter's 32-bit data into four bytes in machine byte order using BitConverter.
    /// </summary>
    private CanPacket CreateCanPacket(CanParam canParam)
    {
        return new CanPacket { CanType = canParam.Id, Capacity = 4, Data = BitConverter.GetBytes(canParam.Data) };
    }

    private void ClientDataReceived(ArraySegment<byte> data)
    {
        // Each received message pushes back both timers: the ten-second reconnect timer and the
        // one-second timer. Both are created in ClientConnected; data arriving while they are
        // absent leaves them untouched.
        _receiveTimeTimer?.Change(1000, 0);

        _receiveTimer?.Change(ReceiveDataTimeOut, 0);

        // The stream wraps the segment's backing array from index 0. SetLength below limits
        // reading to the first Count bytes.
        using var stream = new MemoryStream(data.Array!);

        DiagDataTextRx?.Invoke(this, string.Join(" ", data.Array!.Take(data.Count).Select(b => b.ToString("X2"))));
        DiagDataRx?.Invoke(this, data);

        stream.SetLength(data.Count);

        // One message can carry several packets, so decoding continues until the stream is
        // exhausted. An unrecognized packet stops processing, and the rest of that message is
        // dropped.
        while (stream.Length > stream.Position)
        {
            var packet = _packetSerializer.Deserialize(stream);
            if (packet == null)
            {
                EventsLogger.Error(this, new Exception("Unkown packet!!!!!!!!!!!!"));
                break;
            }

            ProcessPacket(packet);
        }
    }

    /// <summary>
    /// Packet types without a case here are read and then ignored.
    /// </summary>
    private void ProcessPacket(IPacket<uint> packet)
    {
        switch (packet)
        {
            case ScanPacket scanPacket:
                ScanReaded(scanPacket);
                break;
            case CanPacket canPacket:
                ProcessCanPacket(canPacket);
                break;
            case ErrorPacket errorPacket:
                ProcessErrorPacket(errorPacket);
                break;
            case MethodPacket methodPacket:
                ProcessMethodPacket(methodPacket);
                break;
            case StorePacket storePacket:
                ProcessStorePacket(storePacket);
                break;
            case RunProgressPacket runProgressPacket:
                ProcessRunProgressPacket(runProgressPacket);
                break;
            case StatePacket statePacket:
                ProcessStatePacket(statePacket);
                break;
            case BaseFloatPacket baseFloatPacket:
                ProcessBaseFloatPacket(baseFloatPacket);
                break;
            case BaseStringPacket baseStringPacket:
                ProcessBaseStringPacket(baseStringPacket);
                break;
        }
    }

    /// <summary>
    /// The current method converted to its UI form for the detected MSDType.
    /// </summary>
    public object MsdMode => _packetManager.MethodPacket.ToUiMethod(MSDType, false);

    public object OriginalMethod => _packetManager.MethodPacket;

    /// <summary>
    /// Sends a Cancel command to the device. Queue state is updated only when the device's replies
    /// arrive.
    /// </summary>
    public void CancelQueue()
    {
        WritePacket(new BaseCommandPacket { Code = BaseCommand_Code.Cancel });
    }

    public event Action<MsdQueueEvent>? QueueProgress;

    /// <summary>
    /// Code 11 stores the maximum pump speed and mirrors it into its param; ProcessCanPacket later
    /// divides pump speed by this value. Code 13 updates ScanDelay. Other codes are ignored.
    /// </summary>
    private void ProcessBaseFloatPacket(BaseFloatPacket baseFloatPacket)
    {
        switch (baseFloatPacket.Code)
        {
            case 11:
                MaxPumpSpeed = baseFloatPacket.Value;
                _maxPumpSpeedParam.Measured = MaxPumpSpeed;
                break;
            case 13:
                ScanDelay = baseFloatPacket.Value;
                EventsLogger.Debug(this, $"ScanDelay = {ScanDelay}");
                break;
        }
    }

    /// <summary>
    /// Only code 2 is handled. Its string becomes the ProtocolVersion of both serializers.
    /// </summary>
    private void ProcessBaseStringPacket(BaseStringPacket baseStringPacket)
    {
        switch (baseStringPacket.Code)
        {
            case 2:
                // получили версию. Необходимо записать её в пакетсериалайзер!!!!!
                EventsLogger.Warning(this, "ProtocolVersion = " + StrBuilder.GetString(baseStringPacket.Value));
                _packetSerializer.ProtocolVersion = StrBuilder.GetString(baseStringPacket.Value);
                _modePacketSerializer.ProtocolVersion = StrBuilder.GetString(baseStringPacket.Value);
                break;
        }
    }

    /// <summary>
    /// Maps raw stages 3, 4 and 5 to Preparation, Ok and Started, and maps 0, 1, 2, 6 and 7 to
    /// Error. Any other value keeps the current stage. Stage 7 also marks the ShuttingDown param as
    /// wrong.
    /// </summary>
    private void ProcessStatePacket(StatePacket statePacket)
    {
        switch (statePacket.Stage)
        {
            case 0: InstrumentStage = InstrumentStage.Error; break;
            case 1: InstrumentStage = InstrumentStage.Error; break;
            case 2: InstrumentStage = InstrumentStage.Error; break;
            case 3: InstrumentStage = InstrumentStage.Preparation; break;
            case 4: InstrumentStage = InstrumentStage.Ok; break;
            case 5: InstrumentStage = InstrumentStage.Started; break;
            case 6: InstrumentStage = InstrumentStage.Error; break;
            case 7: InstrumentStage = InstrumentStage.Error; break;
        }

        _shuttingDownParam.Wrong = statePacket.Stage == 7;
    }

    /// <summary>
    /// A negative Index marks the start of a queue, an Index above 1000 marks its end, and any
    /// other Index refers to one item, with Phase 0 for started, 1 for completed and 2 for failed.
    /// For example, Index 2 with Phase 1 marks the dialog row "2" as Completed. Packets for unknown
    /// queue names set _setModeEvent and are then ignored.
    /// </summary>
    private void ProcessRunProgressPacket(RunProgressPacket packet)
    {
        _setModeEvent.Set();

        var queue = _queuesList.FirstOrDefault(q => q.Name == StrBuilder.GetString(packet.Name));
        if (queue == null)
            return;

        if (packet.Index < 0)
        {
            EventsLogger.Info(this, $"Начало выполнения очереди {packet.Name}");
                
            QueueProgress?.Invoke(new MsdQueueEvent { Category = MsdQueueEventCategory.Started });
            _isTuneCompleted = true;
            _msdDiagnosticInteractivity = CreateInteractivity(StrBuilder.GetString(packet.Name));

            // Shows the dialog on a worker thread and waits there for the user's choice. Cancel
            // sends the Cancel command. Report opens a reports page built from the scheme and host
            // of CommandLine.anl_url plus the serial number.
            PanelThreadHelper.QueueUserWorkItem(() =>
            {
                PanelThreadHelper.SetCurrentThreadCulture(null);

                var command = MessageHelper.Interaction(_msdDiagnosticInteractivity).SelectedCommand;

                if (command != null && command.Id == CommandCancel.Id)
                {
                    CancelQueue();
                }

                if (command != null && command.Id == CommandReport.Id)
                {
                    var uri = new Uri(CommandLine.anl_url);
                    LinkFollowingHelper.FollowLink(
                        $"{uri.Scheme}://{uri.Host}/n4/reports?dir=tuner/{SerialNumber}");
                }
            });
        }
        else if (packet.Index > 1000)
        {
            QueueProgress?.Invoke(new MsdQueueEvent { Category = MsdQueueEventCategory.Ended });

            // Replaces the dialog's commands and, after a failure, adds an error row.
            OnClose();
                
            EventsLogger.Info(this, $"Окончание выполнения очереди {packet.Name}");
        }
        else
        {
            // An Index beyond the known items uses an empty item, so the dialog and logging still
            // get an entry.
            var item = packet.Index < queue.Items.Count ? queue.Items[packet.Index] : new MsdQueueItem();
            switch (packet.Phase)
            {
                case 0:
                    _msdDiagnosticInteractivity.Items.Add(new InteractivityItem { Id = $"{packet.Index}", Name = item.Name, Type = "String", Value = "Started" });
                    EventsLogger.Debug(this, $"Name = {item.Name} Index = {packet.Index} Result = {StrBuilder.GetString(packet.Result)} Starting");
                    break;
                case 1:
                    UpdateItem(packet.Index, "Completed");
                    QueueProgress?.Invoke(new MsdQueueEvent { Category = MsdQueueEventCategory.ItemProgress, Item = new MsdQueueEventItem { Name = item.Name, Result = true, Number = packet.Index } });
                    EventsLogger.Debug(this, $"Name = {item.Name} Index = {packet.Index} Result = {StrBuilder.GetString(packet.Result)} Completed");
                    break;
                case 2:
                    UpdateItem(packet.Index, "Failed");
                    QueueProgress?.Invoke(new MsdQueueEvent { Category = MsdQueueEventCategory.ItemProgress, Item = new MsdQueueEventItem { Name = item.Name, Result = false, Number = packet.Index } });
                    EventsLogger.Debug(this, $"Name = {item.Name} Index = {packet.Index} Result = {StrBuilder.GetString(packet.Result)} Failed");
                    // Only a run started by RunQueue loses its report option on failure, because
                    // _autoTuneStarted stays false for diagnostics runs.
                    if (_autoTuneStarted)
                        _isTuneCompleted = false;
                    break;
            }
        }
    }

    private bool _autoTuneStarted;
    /// <summary>
    /// Offers Report alongside OK only when no item failed during an auto-tune run; otherwise it
    /// adds an error row and offers only OK. It also clears the auto-tune flag for the next run.
    /// </summary>
    private void OnClose()
    {
        _autoTuneStarted = false;
        if (_isTuneCompleted)
        {
            _msdDiagnosticInteractivity.Commands = new[] { CommandOk, CommandReport };
        }
        else
        {
            _msdDiagnosticInteractivity.Items.Add(new InteractivityItem {Id = "Error", Name = "There_will_be_no_report_error_detected", Type = "String", Value = "" });
            _msdDiagnosticInteractivity.Commands = new[] { CommandOk };
        }
    }

    /// <summary>
    /// Finds the row whose Id is the item index written in phase 0. If that start row was never
    /// added, nothing changes.
    /// </summary>
    private static void UpdateItem(int id, string phase)
    {
        var item = _msdDiagnosticInteractivity.Items.FirstOrDefault(i => i.Id == $"{id}");
        if (item != null)
            item.Value = phase;
    }

    private static Interactivity CreateInteractivity(string header)
    {
        return new Interactivity
        {
            Id = "MsdDiagnosticInteractivity",
            IsReadOnly = true,
            Header = header,
            AuditAction = AuditAction.CommandExecutedInteractivityReadOnly,
            Commands = new[] { CommandCancel }
        };
    }

    /// <summary>
    /// Decodes key and value as UTF-8 and logs both. A key containing "no active method" is shown
    /// as an information message; any other key is shown as an error.
    /// </summary>
    private void ProcessErrorPacket(ErrorPacket errorPacket)
    {
        _setModeEvent.Set();

        var key = System.Text.Encoding.UTF8.GetString(errorPacket.Key.Bytes);
        var value = System.Text.Encoding.UTF8.GetString(errorPacket.Value.Bytes);

        var message = $"Key: {key} Value: {value}";
        EventsLogger.Error(this, new Exception(message));
        if (key.Contains("no active method"))
        {
            PanelLog.InfoMessage(key);
            return;
        }

        PanelLog.ErrorMessage(key);
    }

    /// <summary>
    /// Each combination of Type and Command is checked on its own. Type 1 / Command 0 is the
    /// calibration list, which triggers one request per name. Type 1 / Command 1 is one tune's
    /// YAML. Type 5 / Command 1 is settings.yaml. Type 2 / Command 0 is the queue list, which
    /// triggers one item request per queue. Type 3 / Command 0 is one queue's items.
    /// </summary>
    private void ProcessStorePacket(StorePacket storePacket)
    {
        EventsLogger.Warning(this, "ProcessStorePacket");
        if (storePacket.Command == 0 && storePacket.Type == 1)
        {
            _calibrationsList = storePacket.Args.Select(s => System.Text.Encoding.UTF8.GetString(s.Bytes)).ToArray();
            foreach (var name in _calibrationsList)
            {
                WritePacket(new StorePacket { Type = 1, Command = 1, Args = new[] { StrBuilder.ToStr(name) } });
            }
        }

        if (storePacket.Command == 1 && storePacket.Type == 1)
        {
            var name = StrBuilder.GetString(storePacket.Args[0]);
            EventsLogger.Warning(this, $"Tune {name} received {Thread.CurrentThread.ManagedThreadId}");

            // Reuses an entry that already exists for the name; otherwise it creates one. The
            // event is set only after the emission current has been stored.
            var item = _tuneEvents.GetOrAdd(name, s => new TuneResult { TuneName = s });
            var sValue = StrBuilder.GetString(storePacket.Args[1]);

            var deserializer = new DeserializerBuilder().WithNamingConvention(CamelCaseNamingConvention.Instance).IgnoreUnmatchedProperties().Build();

            var val = deserializer.Deserialize<TestRes>(new StringReader(sValue));
            // A YAML body that deserializes to null stores 0.
            item.Tune.EmissionCurrent = val?.emissionCurrent ?? 0L;
            item.Event.Set();
        }

        if (storePacket.Command == 1 && storePacket.Type == 5 && StrBuilder.GetString(storePacket.Args[0]) == "settings.yaml")
        {
            var sValue = StrBuilder.GetString(storePacket.Args[1]);
            var deserializer = new DeserializerBuilder().WithNamingConvention(CamelCaseNamingConvention.Instance).IgnoreUnmatchedProperties().Build();

            var val = deserializer.Deserialize<SettingsYamlModel>(new StringReader(sValue));
            EventsLogger.Warning(this, sValue);
            // Falls back to "NS" when the YAML has no serialNumber.
            SerialNumber = val.serialNumber ?? "NS";
            AllParametersLoaded?.Invoke(this);
        }

        if (storePacket.Command == 0 && storePacket.Type == 2)
        {
            // Replaces the whole list with new MsdQueue objects, so items gathered for earlier
            // queues are discarded before the item requests go out.
            _queuesList = storePacket.Args.Select(s => System.Text.Encoding.UTF8.GetString(s.Bytes)).Select(n => new MsdQueue { Name = n }).ToArray();

            if (_requestEvents.TryGetValue("QueuesList", out var manualResetEvent))
            {
                manualResetEvent.Set();
            }

            foreach (var queue in _queuesList)
            {
                WritePacket(new StorePacket { Type = 3, Command = 0, Args = new[] { StrBuilder.ToStr(queue.Name) } });
            }
        }

        if (storePacket.Command == 0 && storePacket.Type == 3)
        {
            var lst = storePacket.Args.Select(s => System.Text.Encoding.UTF8.GetString(s.Bytes)).ToArray();
            if (lst.Length == 0)
                return;

            // The first argument names the queue and the rest are its items. Arguments
            // ["q","a","b"] append items a and b to queue q. A repeated reply appends them again,
            // and an unknown name is ignored.
            var queue = _queuesList.FirstOrDefault(q => q.Name == lst[0]);
            queue?.Items.AddRange(lst.Skip(1).Select(n => new MsdQueueItem { Name = n }));
        }
    }

    /// <summary>
    /// Raises MethodReceived with the JSON UI form built from the packet manager's MethodPacket.
    /// </summary>
    private void ProcessMethodPacket(MethodPacket methodPacket)
    {
        EventsLogger.Debug(this, "MethodPacket Readed");
        var uiMethod = GetMethod();
        MethodReceived?.Invoke(this, uiMethod);
    }

    public event Action<IMSDInstrument, string>? MethodReceived;

    /// <summary>
    /// The lock lets callers on different threads share the single buffer. Any exception, including
    /// one from a missing client or an oversized packet, is logged and not rethrown, so callers
    /// cannot tell that a write failed.
    /// </summary>
    private void WritePacket(IPacket<uint> packet)
    {
        lock (_writeBuffer)
        {
            try
            {
                using (var stream = new MemoryStream(_writeBuffer))
                {
                    _packetSerializer.Serialize(stream, new[] { packet });

                    var segment = new ArraySegment<byte>(_writeBuffer, 0, (int)stream.Position);
                    _client!.Write(segment);
                    DiagDataTx?.Invoke(this, segment);
                    DiagDataTextTx?.Invoke(this, string.Join(" ", _writeBuffer.Take((int)stream.Position).Select(b => b.ToString("X2"))));
                }
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, "{20DD10E1-BEC5-4160-ACCF-11B2C63CB1DC}");
            }
        }
    }

    /// <summary>
    /// Unknown CAN types are ignored. Type 90 sets MSDType from data byte 3. The first four bytes
    /// are then stored as the parameter's UInt32 data. Pump speed becomes a percentage of
    /// MaxPumpSpeed, so 30000 with a maximum of 60000 gives 50. Each plug-temperature channel is
    /// reduced to 0 or 1.
    /// </summary>
    private void ProcessCanPacket(CanPacket can)
    {
        if (!_canParameters.CanParams.TryGetValue(can.CanType, out var canParam))
            return;

        if (can.CanType == 90)
        {
            MSDType = (MSDType)(can.Data[3]);
        }

        canParam.Data = BitConverter.ToUInt32(can.Data);

        if (can.CanType == _canParameters.VGH_PUMP1_SPD_1621.Id)
        {
            _pumpSpeedParam.Measured = canParam.Data / MaxPumpSpeed * 100;
        }

        if (canParam.Name == "VGH_PLUG_TEMP_111CH3")
        {
            _q1ThermostatParam.Measured = canParam.Data == 0 ? 0 : 1;
        }

        if (canParam.Name == "VGH_PLUG_TEMP_111CH4")
        {
            _q2ThermostatParam.Measured = canParam.Data == 0 ? 0 : 1;
        }
    }

    /// <summary>
    /// Scan formats 0 and 1 produce centroid scans, and formats 2 and 3 produce profile scans. Any
    /// other format drops the scan, but the counter log below still runs.
    /// </summary>
    private void ScanReaded(ScanPacket scanPacket)
    {
        switch (_packetManager.MethodPacket.ScanFormat)
        {
            case 0: OnCentroidScan(ScanConverter.ToCentroidScan(scanPacket)); break;
            case 1: OnCentroidScan(ScanConverter.ToCentroidScan(scanPacket)); break;
            case 2: OnProfileScan(ScanConverter.ToProfileScan(scanPacket)); break;
            case 3: OnProfileScan(ScanConverter.ToProfileScan(scanPacket)); break;
        }

        if (scanPacket.Counter % 100 == 0)
        {
            EventsLogger.Debug(this, $"ScanReaded #{scanPacket.Counter}. Centroids={scanPacket.Centroids.Length}; IntLen={scanPacket.Intensities.Length}");
        }
    }

    /// <summary>
    /// Detaches the data and connection handlers from the _client field; a null field is skipped.
    /// </summary>
    private void UnsubscribeClient(Client? client)
    {
        if (_client == null)
        {
            return;
        }

        _client.DataReceived1 -= ClientDataReceived;
        _client.Connected -= ClientConnected;
        _client.Disconnected -= ClientDisconnected;
    }

    /// <summary>
    /// Closes and detaches the current client before adopting the given one. This overload does not
    /// call Open, so the caller controls when the new client connects.
    /// </summary>
    public void Connect(Client? connection)
    {
        if (_client != null)
        {
            _client.Close();
            UnsubscribeClient(_client);
        }

        _client = connection;

        SubscribeClient(connection);
    }

    /// <summary>
    /// Only closes the client. The handlers stay attached, so ClientDisconnected still runs and
    /// disposes the timers.
    /// </summary>
    public void Disconnect()
    {
        _client?.Close();
    }

    public bool IsConnected => _client is {IsConnected: true};

    public bool IsAllParamsLoaded => true;

    public string GetModeText { get; }
    public event EventHandler? ConnectedStateChanged;
    public event Action<IInstrument>? AllParametersLoaded;
    /// <summary>
    /// Returns the packet manager's MethodPacket, serialized by the main serializer, as Base64
    /// text; modeType is not read. SetModeXml accepts this output.
    /// </summary>
    public string GetModeXml(ModeType modeType)
    {
        using var stream = new MemoryStream();

        _packetSerializer.Serialize(stream, new IPacket<uint>[] { _packetManager.MethodPacket });

        var outBytes = new byte[stream.Length];
        stream.Position = 0;
        stream.Read(outBytes, 0, outBytes.Length);
        
        return Convert.ToBase64String(outBytes);
    }

    /// <summary>
    /// Accepts Base64 text such as GetModeXml returns; empty input is ignored. Input whose first
    /// four bytes read as 0x00000100 is decoded after them; any other input is decoded from the
    /// start. Input that does not decode to a MethodPacket is logged and ignored.
    /// </summary>
    public void SetModeXml(ModeType modeType, string xml)
    {
        if (string.IsNullOrEmpty(xml))
            return;

        var bytes = Convert.FromBase64String(xml);

        using var stream = new MemoryStream(bytes);

        var pos = StreamHelper.ReadUInt32(stream, false);
        if(pos != 0x00000100)
        {
            stream.Position = 0; //подстраховка в случае отсутствия метки версии протокола
        }

        if (_packetSerializer.Deserialize(stream) is not MethodPacket methodPacket)
        {
            EventsLogger.Debug(this, "Unknown Method format");
            return;
        }

        var ui = methodPacket.ToUiMethod(MSDType,false);

        // Writes the UI form back through ToOriginalMethodEx, with the TOF flag set for the
        // TofLowMass and TofHighMass types. This refreshes _mrmWritable, and the cached analysis
        // time is then cleared.
        ui.ToOriginalMethodEx(this, methodPacket, MSDType == MSDType.TofLowMass || MSDType == MSDType.TofHighMass, out _mrmWritable);
        MethodReceived?.Invoke(this, ui.JsonSerializeToString());
        _analysisTime = null;
    }

    public IInstrumentUnits Units { get; }
    public Params LoadModeParams(string xml)
    {
        return null;
    }

    /// <summary>
    /// Returns the param already stored under the same device, number and id without calling the
    /// factory. Otherwise the factory creates one, Info is resolved through the engine, and the
    /// result is stored. If an existing param is of a different type, the cast to T throws.
    /// </summary>
    public T AddParam<T>(string deviceId, int number, string paramId, Func<string, int, string, ParamInfo, T> factory) where T : Param
    {
        Param param = _params[deviceId, number, paramId];
        if (param == null)
        {
            param = factory(deviceId, number, paramId, new ParamInfo(deviceId, paramId, new DeviceInfo(deviceId, DeviceCategory.Other, string.Empty)));
            param.Info = _paramInfoEngine.GetInfo(param, Params, _paramInfos, _refParamInfos, factory);
            _params[deviceId, number, paramId] = param;
        }

        return (T)param;
    }

    public void RemoveParam(Param param)
    {
        _params.Remove(param);
    }
    public object Tag { get; set; }
    public string Version { get; }

    public void ResendData()
    {
    }

    public InstrumentSettings Settings { get; private set; }
    /// <summary>
    /// The channel argument is not read; the result depends only on whether the stage is Started.
    /// </summary>
    public bool IsOnAnalysis(int channel)
    {
        return InstrumentStage == InstrumentStage.Started;
    }
    public string Model { get; }
    public bool IsVacuumInterlockPresent => true;
    public bool IsVacuumInterlockStarted => false;

    public IEnumerable<UnitVersion> GetVersions()
    {
        return new List<UnitVersion>();
    }
    public event Action<IInstrument>? OnShutDown;
    public event Action<IInstrument>? OnConnectionFailed;
    public event Action<IInstrument>? OnDataCorrupted;
    public string? CheckMode(ModeType modeType, string xml, int startChannel)
    {
        return null;
    }

    #endregion

    protected virtual void RaiseConnectedStateChanged()
    {
        ConnectedStateChanged?.Invoke(this, EventArgs.Empty);
    }

    public MSDType MSDType
    {
        get => _msdType;
        // Also mirrors the value into the MSDTypeInternal param, so UI bindings follow the
        // detected type.
        set
        {
            _msdType = value;
            _msdTypeParam.Measured = value;
        }
    }

    public string GetMethod()
    {
        return _packetManager.MethodPacket.ToUiMethod(MSDType, false).JsonSerializeToString();
    }

    /// <summary>
    /// Only updates the local MethodPacket and _mrmWritable; nothing is sent. RunMethod is what
    /// sends the packet to the device.
    /// </summary>
    public void SetMethod(string uiMethod)
    {
        var msdUiMethod = uiMethod.JsonDeserializeFromString<UiMsdMethod>();

        msdUiMethod.ToOriginalMethodEx(this, _packetManager.MethodPacket,
            MSDType == MSDType.TofLowMass || MSDType == MSDType.TofHighMass, out _mrmWritable);

        _analysisTime = null;
    }

    /// <summary>
    /// Empty input returns default settings. Otherwise the Base64 bytes are read by
    /// MSDSettingsUtils with UTF-8 encoding.
    /// </summary>
    private static A4MSDSettings LoadSettings(string? settings)
    {
        if (string.IsNullOrEmpty(settings))
            return new A4MSDSettings();

        var bArr = Convert.FromBase64String(settings);

        return MSDSettingsUtils.LoadFromReader(new BinaryReader(new MemoryStream(bArr), System.Text.Encoding.UTF8));
    }

    /// <summary>
    /// Serializes the settings uncompressed and returns them as Base64, the form LoadSettings
    /// reads.
    /// </summary>
    private static string? SaveSettings(A4MSDSettings? settings)
    {
        using var ms = new MemoryStream();
        MSDSettingsUtils.SaveToBinStreamUncompressed(settings, ms);

        var arr = new byte[ms.Length];
        ms.Position = 0;
        ms.Read(arr, 0, arr.Length);

        return Convert.ToBase64String(arr);
    }

    /// <summary>
    /// Runs on a worker thread because Stop blocks while it waits on the stage; Shutdown is sent
    /// only after that wait ends.
    /// </summary>
    public void StopMsd()
    {
        PanelThreadHelper.QueueUserWorkItem(() =>
        {
            Stop();
            WritePacket(
                new BaseCommandPacket { Code = BaseCommand_Code.Shutdown }); // Послать запросы на выключения М
        });
    }

    /// <summary>
    /// Cancels whatever is running and then starts the "diagnostics" queue with errors ignored.
    /// _autoTuneStarted stays unchanged, so this call alone does not let a failure remove the
    /// Report option.
    /// </summary>
    public void RunDiagnostics()
    {
        WritePacket(new BaseCommandPacket { Code = BaseCommand_Code.Cancel });
        WritePacket(new RunPacket { Name = StrBuilder.ToStr("diagnostics"), IgnoreErrors = true });
    }

    /// <summary>
    /// Lists every queue except "diagnostics", using the name as both key and value.
    /// </summary>
    public KeyValuePair<string, string>[] GetQueues()
    {
        return _queuesList.Where(q => q.Name != "diagnostics").Select(n => new KeyValuePair<string, string>(n.Name, n.Name)).ToArray();
    }

    /// <summary>
    /// Item numbers are list positions, which match the Index values in run-progress packets.
    /// Returns null for an unknown name.
    /// </summary>
    public MsdQueueEventItem[]? GetQueue(string name)
    {
        var queue = _queuesList.FirstOrDefault(q => q.Name == name);
        if (queue == null)
            return null;
        return queue.Items.Select((item, i) => new MsdQueueEventItem { Name = item.Name, Number = i }).ToArray();
    }

    /// <summary>
    /// Uses the method-only serializer and, unlike SetModeXml, skips no leading bytes. Returns null
    /// for empty input or when decoding does not produce a MethodPacket.
    /// </summary>
    public string GetUiMode(string xml)
    {
        if (string.IsNullOrEmpty(xml))
            return null;

        var bytes = Convert.FromBase64String(xml);

        using var stream = new MemoryStream(bytes);
        if (_modePacketSerializer.Deserialize(stream) is not MethodPacket methodPacket)
        {
            EventsLogger.Debug(this, "Unknown Method format");
            return null;
        }

        var ui = methodPacket.ToUiMethod(MSDType, false);
        return ui.JsonSerializeToString();
    }

    public string[] GetTunes()
    {
        return Array.Empty<string>();
    }

    /// <summary>
    /// "&lt;tuneA&gt;" becomes "tuneA" before the lookup. An unknown name returns a new empty
    /// TuneDummy without waiting for any reply.
    /// </summary>
    public TuneDummy GetTune(string tuneName)
    {
        tuneName = tuneName.Replace("<", "").Replace(">", "");
        return _tuneEvents.TryGetValue(tuneName, out var item) ? item.Tune : new TuneDummy();
    }

    /// <summary>
    /// An empty name does nothing. Otherwise the current run is cancelled and the queue is started
    /// with errors ignored, with the excluded indices sent as Skips. The auto-tune flag is set so
    /// that a failed item removes the Report option.
    /// </summary>
    public void RunQueue(string autoTune, int[] excludes)
    {
        if (string.IsNullOrEmpty(autoTune))
        {
            return;
        }

        WritePacket(new BaseCommandPacket { Code = BaseCommand_Code.Cancel });
        WritePacket(new RunPacket { Name = StrBuilder.ToStr(autoTune), IgnoreErrors = true, Skips = excludes.Select(e => (uint)e).ToArray() });
        _autoTuneStarted = true;
    }

    public MsdConfigInfo GetConfig()
    {
        return new MsdConfigInfo
        {
            SerialNumber = SerialNumber,
            MsdType = MSDType,
            ScanDelay = ScanDelay,
        };
    }

    public void StartVacuumInterlock()
    {
    }

    /// <summary>
    /// Returns 1 when the FIL1_ flag is false and 0 otherwise, based on the last CAN 206 data
    /// received.
    /// </summary>
    public int GetCathodeActivity()
    {
        return _canParameters.FCTRL_SELFIL_206.FIL1_.Value == false ? 1 : 0;
    }

    /// <summary>
    /// Sends CAN type 206 directly. Cathode 0 puts 1 in the first byte, and any other value puts 2
    /// there.
    /// </summary>
    public void SetCathodeActivity(int cathode)
    {
        WritePacket(new CanPacket { CanType = 206, Capacity = 4, Data = cathode == 0 ? new byte[] { 1, 0, 0, (0) } : new byte[] { 2, 0, 0, (0) } });
    }

    /// <summary>
    /// Reads the raw stage from the packet manager's state packet. InstrumentStage cannot be used
    /// here because it maps stage 6 to Error.
    /// </summary>
    public bool IsTuneRunning => _packetManager.StatePacket.Stage == 6;

    public object? MrmWritable => _mrmWritable;

    public event Action<IMSDInstrument, object>? ScanBuilded;

    /// <summary>
    /// Round-trips the method through its JSON UI form to produce A4 settings, with the TOF flag
    /// set for the TOF types.
    /// </summary>
    public object MsdSettings =>
        GetMethod()!.JsonDeserializeFromString<UiMsdMethod>()!.ToA4Settings(
            MSDType == MSDType.TofLowMass || MSDType == MSDType.TofHighMass, false);

    public object? DeviceMethod
    {
        get
        {
            // DeviceMethod is the device form of those A4 settings.
            return (MsdSettings as A4MSDSettings).ToDeviceMethod();
        }
    }

    public InstrumentStage InstrumentStage
    {
        get => _instrumentStage;
        set
        {
            // PropertyChanged is raised on every assignment, but StageChanged is raised only for a
            // real change. Leaving Started resets _lastScan so that a later connect does not ask
            // to resume.
            var oldValue = _instrumentStage;
            _instrumentStage = value;
            RaisePropertyChanged(nameof(InstrumentStage));
            if (oldValue != value)
            {
                StageChanged?.Invoke(this, new StageChangedEventArgs(StageChangedEventArgs.StageNumber.Stage1, oldValue, value));
                if (value != InstrumentStage.Started)
                    _lastScan = -1;
            }
        }
    }

    public double MaxPumpSpeed
    {
        get => _maxPumpSpeed;
        set => SetProperty(ref _maxPumpSpeed, value, MaxPumpSpeedPropertyName);
    }

    public const string MaxPumpSpeedPropertyName = "MaxPumpSpeed";

    public event StageChangedEventHandler? StageChanged;

    /// <summary>
    /// Does nothing when GlobalFlagsManager reports IsAnyGCFound. Otherwise it sends StartScan and
    /// restarts the analysis stopwatch.
    /// </summary>
    public void Start()
    {
        if(GlobalFlagsManager.Instance.IsAnyGCFound())
        {
            return;
        }
        WritePacket(new BaseCommandPacket { Code = BaseCommand_Code.StartScan });

        _analysisStopWatch.Reset();
        _analysisStopWatch.Start();
    }

    /// <summary>
    /// Sends Cancel and then blocks while the raw stage is 0 or 2, passing 500 and 20 to
    /// WaitHelper. The final delegate ends the wait early once the client is no longer connected.
    /// </summary>
    public void Stop()
    {
        WritePacket(new BaseCommandPacket {Code = BaseCommand_Code.Cancel});

        EventsLogger.Info(this, "Жду Stage == Idle");
        WaitHelper.WaitWhile(() => _packetManager.StatePacket.Stage is 2 or 0, 500, 20, () => { }, () => !_client.IsConnected);
        EventsLogger.Info(this, "Stage == Idle OK");

        _analysisStopWatch?.Stop();
    }

    /// <summary>
    /// Выполнить метод с ожиданием изменения стадии
    /// </summary>
    public ManualResetEvent? RunMethod()
    {
        // For raw stage 7 it first sends Initialization. Stop then cancels and waits, alarms are
        // reset, and the locally stored method packet is sent. The result is always null, so
        // callers get no wait handle.
        if (_packetManager.StatePacket.Stage == 7)
        {
            WritePacket(new BaseCommandPacket { Code = BaseCommand_Code.Initialization }); 
        }

        Stop();

        WritePacket(new BaseCommandPacket { Code = BaseCommand_Code.ResetAlarms });

        WritePacket(_packetManager.MethodPacket); //Положить переданный метод
        return null;
    }

    /// <summary>
    /// Returns the names from the last calibration list reply, or an empty array before any reply
    /// has arrived.
    /// </summary>
    public string[] GetCalibrations()
    {
        return _calibrationsList;
    }

    public bool IsLocked { get; set; }
    public TimeSpan InstrumentTime { get; set; }
    public event Action<TimeSpan> StageTimeChanged;
    public event Action<IInstrument> Stopped;
    private readonly Param _shuttingDownParam;
    private double _maxPumpSpeed;
    private double? _analysisTime;
    private MSDType _msdType;
    private InstrumentStage _instrumentStage = InstrumentStage.Ok;
    private MrmWritable? _mrmWritable;

    /// <summary>
    /// Converts minutes with MsdTimeHelper into the packet's AnalysisTime10us field. It then
    /// publishes the updated UI method and clears the cached value.
    /// </summary>
    public void SetAnalysisTime(double time)
    {
        _packetManager.MethodPacket.AnalysisTime10us = MsdTimeHelper.FromMinutesTo10UsTime(time);
        MethodReceived?.Invoke(this, _packetManager.MethodPacket.ToUiMethod(MSDType, false).JsonSerializeToString());
        _analysisTime = null;
    }

    /// <summary>
    /// Computed once and cached until SetMethod, SetModeXml, SetAnalysisTime or LoadMode clears the
    /// cache. The result is 0 when the UI method reports IsChromAnalysisTime; otherwise it is the
    /// packet's time in minutes.
    /// </summary>
    public double GetAnalysisTime()
    {
        return _analysisTime ??=_packetManager.MethodPacket.ToUiMethod(MSDType, false).IsChromAnalysisTime ? 0 : MsdTimeHelper.ToNormalTimeMinutes(_packetManager.MethodPacket.AnalysisTime10us); 
    }

    #region Timeout Process(Временное решение проблемы с потерей и зависанием соединения)

    /// <summary>
    /// The reconnect timer is one-shot, and each received message pushes it back by ten seconds.
    /// When it fires it logs, raises OnDataCorrupted if the stage is Started, disconnects and
    /// reconnects with the stored string. The second timer starts at once with a 500 ms period and
    /// logs when _receiveWatch shows more than half a second. ClientDataReceived re-arms it as a
    /// single tick one second after each message.
    /// </summary>
    private void CreateReceiveTimer()
    {
        if (NoReceiveTimer)
            return;
        _receiveTimer = new Timer((state) =>
        {
            var logMessage = $"МСД {_client} Не ответил в течение {ReceiveDataTimeOut / 1000} секунд. ";
            PanelLog.InfoMessage(logMessage);
            EventsLogger.Info(this, logMessage);
            if (InstrumentStage == InstrumentStage.Started)
                OnDataCorrupted?.Invoke(this);
            Disconnect();
            Connect(_connection);
        });

        _receiveTimer.Change(ReceiveDataTimeOut, 0);

        _receiveTimeTimer = new Timer(state =>
        {
            if (_receiveWatch.Elapsed.TotalSeconds > 0.5)
            {
                EventsLogger.Debug(this, $"Нет пакетов в течении {_receiveWatch.Elapsed.TotalSeconds:F1} секунд.");
            }
        });

        _receiveTimeTimer.Change(0, 500);
    }

    /// <summary>
    /// Disposes both timers and sets them to null, so the null-conditional calls in
    /// ClientDataReceived skip them until the next connect.
    /// </summary>
    private void DestroyReceiveTimer()
    {
        if (_receiveTimer != null)
        {
            _receiveTimer.Dispose();
            _receiveTimer = null;
        }

        if (_receiveTimeTimer != null)
        {
            _receiveTimeTimer.Dispose();
            _receiveTimeTimer = null;
        }
    }

    #endregion

    /// <summary>
    /// Lower-camel property names match the camelCase convention of the YAML deserializer, which
    /// also ignores keys it does not know. Only serialNumber is read in this class.
    /// </summary>
    public class SettingsYamlModel
    {
        public int msdType { get; set; }
        public string lang { get; set; }
        public string serialNumber { get; set; }
    }

    /// <summary>
    /// Receives the emissionCurrent value from a tune's YAML; any other keys are ignored.
    /// </summary>
    public class TestRes
    {
        public long emissionCurrent { get; set; }
    }

    /// <summary>
    /// CAN ids of one-byte flag parameters whose flags become CanErrorParam instead of
    /// CanFlagParamPm3.
    /// </summary>
    private static readonly uint[] ErrorCans = { 10, 14, 49, 91, 96, 97, 98, 99, 100, 101, 102, 103, 104, 105, 106, 107 };
}
