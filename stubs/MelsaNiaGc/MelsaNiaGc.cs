// Stand-in for the MelsaNia gas chromatograph, which can't be had here. A plain GC on TCP that
// speaks the plugin's protocol with the plugin's own packets, serializer and framing (083): it
// answers the identity and instrument information requests (an FID in front, a capillary inlet, one
// autosampler), takes the heater, detector, system and post-run packets, heats its heaters towards
// the temperatures set and reports them, and while a run is started sends detector data (a
// baseline with peaks). Its autosampler (front) takes the method and sequence packets, and on the
// start action goes to the vial, samples, injects and comes back, reporting each step.
using System.Net;
using System.Net.Sockets;
using System.Text;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.MelsaNia;
using Rennodex.Panel.MelsaNia.Communication;
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;
using ZensaTia.Peripheral;

namespace Rennodex.Stubs.MelsaNiaGc;

public sealed class MelsaNiaGc : IDisposable
{
    private const byte FrontDetectorCode = 0x60;
    private const int DataPeriodMs = 100;
    private const int SamplesPerPacket = 8;
    private static readonly Heaters[] HeaterList = { Heaters.Oven, Heaters.Inlet1, Heaters.FrontDetector };

    private readonly TcpListener _listener;
    private readonly string _serialNumber;
    private readonly List<Session> _sessions = new();
    private readonly Dictionary<Heaters, HeaterState> _heaters = HeaterList.ToDictionary(h => h, _ => new HeaterState());
    private readonly Timer _heatingTimer;
    private readonly Timer _dataTimer;
    private DateTime _runStart;
    private bool _isRunning;

    public MelsaNiaGc(int port, string serialNumber)
    {
        _listener = new TcpListener(IPAddress.Loopback, port);
        _serialNumber = serialNumber;
        _heatingTimer = new Timer(_ => Heat(), null, Timeout.Infinite, Timeout.Infinite);
        _dataTimer = new Timer(_ => SendData(), null, Timeout.Infinite, Timeout.Infinite);
    }

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public void Start()
    {
        _listener.Start();
        _listener.BeginAcceptTcpClient(Accepted, null);
        _heatingTimer.Change(500, 500);
        _dataTimer.Change(DataPeriodMs, DataPeriodMs);
    }

    private void Accepted(IAsyncResult result)
    {
        TcpClient client;
        try
        {
            client = _listener.EndAcceptTcpClient(result);
        }
        catch (ObjectDisposedException)
        {
            return;
        }
        catch (SocketException)
        {
            return;
        }

        var session = new Session(this, client);
        lock (_sessions)
        {
            _sessions.Add(session);
        }
        session.Run();
        _listener.BeginAcceptTcpClient(Accepted, null);
    }

    private Session[] Sessions
    {
        get
        {
            lock (_sessions)
            {
                _sessions.RemoveAll(s => s.IsClosed);
                return _sessions.ToArray();
            }
        }
    }

    /// <summary>
    /// Each heater moves towards its target by up to 10 degrees a tick; all are reported.
    /// </summary>
    private void Heat()
    {
        lock (_heaters)
        {
            foreach (var state in _heaters.Values)
            {
                // No heater is measured here: one switched off drifts back towards 25 degrees, by
                // up to 10 a tick.
                var goal = state.IsOn ? state.Target : 25;
                state.Current += Math.Clamp(goal - state.Current, -10, 10);
            }
        }
        foreach (var session in Sessions)
            session.SendHeaters();
    }

    /// <summary>
    /// While a run is started, the front detector's samples of the last period.
    /// </summary>
    private void SendData()
    {
        if (!_isRunning)
            return;
        var packet = new DetectorDataPacket(DetectorType.FID, SamplesPerPacket);
        var elapsed = (DateTime.UtcNow - _runStart).TotalSeconds;
        for (var i = 0; i < SamplesPerPacket; i++)
            packet.Samples[i] = Signal(elapsed + i * DataPeriodMs / 1000.0 / SamplesPerPacket);
        foreach (var session in Sessions)
            session.Send(packet);
    }

    /// <summary>
    /// A baseline of 1 with a peak of height 100 every 4 s of the run, the first at 2 s.
    /// </summary>
    private static double Signal(double seconds)
    {
        // Example: at 2 s t is 0 and the value is 101; at 2.3 s t is 1 and it is about 61.7; at
        // 3.5 s t is 5 and it is back near 1.
        var t = (seconds % 4 - 2) / 0.3;
        return 1 + 100 * Math.Exp(-t * t / 2);
    }

    public void Dispose()
    {
        _heatingTimer.Dispose();
        _dataTimer.Dispose();
        _listener.Stop();
        foreach (var session in Sessions)
            session.Close();
    }

    private sealed class HeaterState
    {
        public double Target;
        public double Current = 25;
        public bool IsOn;
    }

    /// <summary>
    /// One connected panel: the packets it may send are read into the instances registered here.
    /// </summary>
    private sealed class Session
    {
        private readonly MelsaNiaGc _gc;
        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly ProtocolEncoder _encoder = new();
        private readonly PacketSerializer _serializer;
        private readonly object _sendSync = new();

        private readonly GcIdentityInformationPacket _identityRequest = new();
        private readonly InstrumentInformationRequestPacket _informationRequest = new();
        private readonly RequestDataFromGcPacket _dataRequest = new();
        private readonly ActionNotificationPacket _action = new(FrontDetectorCode);
        private readonly DetectorAuxParameterSetupPacket _detectorSwitch = new(FrontDetectorCode);
        private readonly AsActionNotificationPacket _samplerAction = new() { AutoSampler = AutoSamplerNumber.Front };
        private readonly AsActionNotificationPacket _sequenceAction = new() { AutoSampler = (AutoSamplerNumber)3 };
        private readonly AsSequenceSetupPacket _sequence = new() { Autosampler = AutoSamplerNumber.Front };
        private readonly Dictionary<Heaters, WorkingPatternPacket> _workingPatterns =
            HeaterList.ToDictionary(h => h, h => new WorkingPatternPacket { Heater = h });

        public Session(MelsaNiaGc gc, TcpClient client)
        {
            _gc = gc;
            _client = client;
            _stream = client.GetStream();
            _serializer = new PacketSerializer(new IPacket[]
                {
                    _identityRequest, _informationRequest, _dataRequest, _action, _detectorSwitch,
                    new DetectorParameterSetupPacket(FrontDetectorCode), new DetectorADParameterSetupPacket(FrontDetectorCode),
                    new DetectorFlameSetupPacket(FrontDetectorCode), new SystemPacket(), new PostRunPacket(),
                    _samplerAction, _sequenceAction, _sequence, new AsGetConfigurationInformation(), new AsCalibrationPacket(),
                    new AsBasicSetupPacket { Autosampler = AutoSamplerNumber.Front }, new AsMethodSetup23 { Autosampler = AutoSamplerNumber.Front },
                    new AsMethodSetup24 { Autosampler = AutoSamplerNumber.Front }, new AsMethodSetup25 { Autosampler = AutoSamplerNumber.Front },
                    new AsMethodSetupPacket26 { Autosampler = AutoSamplerNumber.Front },
                }
                .Concat(_workingPatterns.Values)
                .Concat(HeaterList.Select(h => new TemperatureProgramSetupPacket { Heater = h })));
            _encoder.PacketReaded = PacketReaded;
        }

        public bool IsClosed { get; private set; }

        public void Run()
        {
            new Thread(Receive) { IsBackground = true, Name = "MelsaNia GC session" }.Start();
        }

        private void Receive()
        {
            var buffer = new byte[4096];
            try
            {
                int read;
                while ((read = _stream.Read(buffer, 0, buffer.Length)) > 0)
                    _encoder.AddBytes(new ArraySegment<byte>(buffer, 0, read));
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            Close();
        }

        private void PacketReaded(ArraySegment<byte> frame)
        {
            // A frame whose CRC fails is dropped without an answer; the last two bytes, the CRC,
            // are left out of what is deserialized.
            if (!Crc.CheckCrc(frame))
                return;
            IPacket packet;
            using (var stream = new MemoryStream(frame.Array, frame.Offset, frame.Count - 2, false))
                packet = _serializer.Deserialize(stream);

            if (packet == _identityRequest)
                SendIdentity();
            else if (packet == _informationRequest)
                Send(new InstrumentInformationPacket
                {
                    FrontDetector = DetectorType.FID,
                    Inlet1Column = ColumnType.CapillaryColumn,
                    Autosampler1 = AutosamplerType.Injector,
                });
            else if (packet == _dataRequest)
                SendHeaters();
            else if (packet is WorkingPatternPacket pattern)
                SetHeater(pattern);
            else if (packet == _action)
                RunAction(_action.Command);
            else if (packet == _samplerAction && _samplerAction.ControlValue == (byte)RunningControl.Start)
                new Thread(Inject) { IsBackground = true }.Start();
            else if (packet == _samplerAction || packet == _sequenceAction)
                SendSampler(AsRunningStatus.Ready, 0);
        }

        /// <summary>
        /// The front autosampler's steps for the vial of the sequence, a fifth of a second each.
        /// </summary>
        private void Inject()
        {
            var vial = _sequence.FirstSample;
            foreach (var status in new[]
                     {
                         AsRunningStatus.GoToVial, AsRunningStatus.Sampling, AsRunningStatus.ReturnToInjectionPosition,
                         AsRunningStatus.DippingSample, AsRunningStatus.BackToZeroPosition, AsRunningStatus.Ready,
                     })
            {
                SendSampler(status, vial);
                Thread.Sleep(200);
            }
        }

        private void SendSampler(AsRunningStatus status, byte vial)
        {
            Send(new AsStatusNotification { Autosampler = AutoSamplerNumber.Front, RunningStatus = status, CurrentSampleNo = vial });
        }

        /// <summary>
        /// The four identity answers: each the request code and an 11-byte text.
        /// </summary>
        private void SendIdentity()
        {
            var texts = new Dictionary<GcIdentityRequestCode, string>
            {
                [GcIdentityRequestCode.GCType] = "MelsaNia GC",
                [GcIdentityRequestCode.Manufacturer] = "MelsaNia",
                [GcIdentityRequestCode.FirmwareVersion] = "1.0",
                [GcIdentityRequestCode.GCSerialNumber] = _gc._serialNumber,
            };
            var requested = _identityRequest.RequestCode;
            foreach (var text in texts.Where(t => requested == GcIdentityRequestCode.RequestAllIdentityInformation || t.Key == requested))
            {
                using var body = new MemoryStream();
                var header = (IPacket)_identityRequest;
                body.Write(new[] { header.M, header.P, header.C });
                var wrapper = new WriterWrapper(body, ReverseFlag.None);
                wrapper.AsByte(() => (byte)text.Key, _ => { });
                wrapper.AsBytes(11, () => Encoding.ASCII.GetBytes(text.Value), _ => { });
                Write(body.ToArray());
            }
        }

        private void SetHeater(WorkingPatternPacket pattern)
        {
            lock (_gc._heaters)
            {
                var state = _gc._heaters[pattern.Heater];
                state.Target = pattern.Temperature;
                state.IsOn = pattern.Command != 0;
            }
            SendHeaters();
        }

        /// <summary>
        /// 33 starts the run, 34 stops it; the action is sent back as done.
        /// </summary>
        private void RunAction(byte command)
        {
            // Any other command is sent back the same way, with no effect on the run.
            if (command == 33)
            {
                _gc._runStart = DateTime.UtcNow;
                _gc._isRunning = true;
            }
            else if (command == 34)
            {
                _gc._isRunning = false;
            }
            Send(new ActionNotificationPacket(FrontDetectorCode) { Command = command });
        }

        public void SendHeaters()
        {
            HeatingStatusNotificationPacket[] packets;
            lock (_gc._heaters)
            {
                // Example: a heater on with target 150 and current 145 reports NotReady; the next
                // tick brings it to 150 and Ready. A heater that is off reports target 0 and Stop.
                packets = _gc._heaters.Select(h => new HeatingStatusNotificationPacket
                {
                    Heater = h.Key,
                    TargetTemperature = h.Value.IsOn ? h.Value.Target : 0,
                    CurrentTemperature = h.Value.Current,
                    Status = !h.Value.IsOn ? HeaterStatus.Stop
                        : Math.Abs(h.Value.Target - h.Value.Current) < 1 ? HeaterStatus.Ready : HeaterStatus.NotReady,
                }).ToArray();
            }
            foreach (var packet in packets)
                Send(packet);
        }

        public void Send(IPacket packet)
        {
            using var body = new MemoryStream();
            _serializer.Serialize(body, packet);
            Write(body.ToArray());
        }

        private void Write(byte[] payload)
        {
            var frame = _encoder.EncodePacket(new ArraySegment<byte>(payload));
            try
            {
                lock (_sendSync)
                    _stream.Write(frame.Array, frame.Offset, frame.Count);
            }
            catch (IOException)
            {
                Close();
            }
            catch (ObjectDisposedException)
            {
                Close();
            }
        }

        public void Close()
        {
            IsClosed = true;
            _client.Dispose();
        }
    }
}
