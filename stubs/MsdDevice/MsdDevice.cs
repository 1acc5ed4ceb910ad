// Stand-in for the mass-spectrometric detector (MSD) hardware, which can't be had here. A plain MSD on TCP
// that speaks the detector protocol of Rennodex.Msd.Communication (frames of 106's FrameProcessor, the frame
// ids and bodies of its Frames namespace): it answers identify, configuration, counters, versions, flash pages
// and the turbo pump pass-through, acknowledges commands, sends its diagnostic block every half second, and
// runs a method: each scan is built from the method's mass range, with calibration gas peaks when a calibration
// valve is open, and sent as scan data frames.
using System.Net;
using System.Net.Sockets;
using Rennodex.Msd.Communication.Frames;
using Rennodex.Msd.Communication.Helpers;
using Rennodex.Msd.Communication.Scanning;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Stubs.MsdDevice;

public sealed class MsdDevice : IDisposable
{
    private const int PageSize = 256;
    private const int ValuesPerFrame = 512;
    private const ushort PartitionsPage = 0xFFFF;

    /// <summary>
    /// The calibration gas peaks (m/z, relative height).
    /// </summary>
    private static readonly (double Mass, double Height)[] CalibrationPeaks =
    {
        (31, 8), (50, 1.2), (69, 100), (70, 1.1), (131, 45), (132, 1.5), (219, 50), (220, 2.2), (264, 10), (414, 3), (415, 0.3), (502, 2.5), (503, 0.3),
    };

    private readonly TcpListener _listener;
    private readonly List<Client> _clients = new();
    private readonly Dictionary<ushort, byte[]> _flash = new();
    private readonly Dictionary<DacChannel, double> _dacs = new();
    private readonly Random _random = new(1);
    private readonly object _sync = new();
    private readonly DateTime _powerOn = DateTime.UtcNow;
    private readonly Dictionary<string, TimeSpan> _counterZero = new();
    private Timer _timer;
    private Thread _analysis;
    private volatile bool _stopAnalysis;
    private volatile bool _isDisposed;

    private string _serial;
    private Stage _stage = Stage.Initializing;
    private DigitalState _digital = DigitalState.PumpOn;
    private VacuumValves _valves = VacuumValves.Roughing;
    private byte[] _method;
    private byte[] _proxy = new byte[0];
    private double _sourceTemperature = 200;
    private double _lineTemperature = 220;
    private double _sourceTarget = double.NaN;
    private double _lineTarget = double.NaN;
    private readonly ConfigurationWritable _configuration = new() { Frequency = 1000, Bender = 200, DcRfRatio = 0.2 };

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public MsdDevice(int port, string serial)
    {
        _serial = serial;
        _listener = new TcpListener(IPAddress.Loopback, port);
        // The partition table: one partition of 512 pages from page 256 (tunes, then the counters' sector).
        WriteFlashTable(new ushort[] { 1, 0x0100, 0x0200 });
    }

    private void WriteFlashTable(ushort[] table)
    {
        var bytes = new List<byte>();
        foreach (var value in table) bytes.AddRange(BitConverter.GetBytes(value));
        var crc = new Crc16();
        crc.Add(bytes);
        bytes.AddRange(BitConverter.GetBytes(crc.Result));
        var page = Enumerable.Repeat((byte)0xFF, PageSize).ToArray();
        bytes.CopyTo(page);
        _flash[PartitionsPage] = page;
    }

    public void Start()
    {
        _listener.Start();
        _listener.BeginAcceptTcpClient(OnAccept, null);
        _timer = new Timer(_ => Tick(), null, 0, 500);
        // Ready after a short start-up.
        new Timer(_ => { lock (_sync) { if (_stage == Stage.Initializing) _stage = Stage.Method; } }, null, 1000, Timeout.Infinite);
    }

    private void OnAccept(IAsyncResult result)
    {
        if (_isDisposed) return;
        try
        {
            var client = new Client(this, _listener.EndAcceptTcpClient(result));
            lock (_clients) _clients.Add(client);
        }
        catch (ObjectDisposedException)
        {
            return;
        }
        _listener.BeginAcceptTcpClient(OnAccept, null);
    }

    private void Broadcast(FrameId id, IFrameBody body)
    {
        Client[] clients;
        lock (_clients) clients = _clients.ToArray();
        foreach (var client in clients) client.Send(id, body);
    }

    private void Remove(Client client)
    {
        lock (_clients) _clients.Remove(client);
    }

    private void Tick()
    {
        lock (_sync)
        {
            // Heaters move 5 degrees toward their set points each tick.
            _sourceTemperature = Approach(_sourceTemperature, _stage == Stage.ShuttingDown ? 25 : _sourceTarget);
            _lineTemperature = Approach(_lineTemperature, _stage == Stage.ShuttingDown ? 25 : _lineTarget);
        }
        Broadcast(FrameId.Diagnostic, Diagnostic());
    }

    private static double Approach(double value, double target)
    {
        // A NaN set point, as before any method has given one, leaves the temperature where it is;
        // example: 200 with a target of 250 goes 205, 210 and so on, reaching 250 after ten ticks.
        return double.IsNaN(target) ? value : value + Math.Max(-5, Math.Min(5, target - value));
    }

    private DiagnosticReadable Diagnostic()
    {
        lock (_sync)
        {
            // Most readings are fixed numbers, not measurements: only the two heater temperatures,
            // the pump rotation and the readbacks that follow the filament, oscillator, bender and
            // reagent flow settings change, and the pressure stays at 2e-3 whatever the valves or
            // stage.
            var diagnostic = new DiagnosticReadable
            {
                Stage = _stage,
                DigitalInOuts = _digital,
            };
            diagnostic.Temperatures.SrcTemp = _sourceTemperature;
            diagnostic.Temperatures.LinTemp = _lineTemperature;
            diagnostic.Temperatures.PsP5Va = 5.0;
            diagnostic.Temperatures.VcbTemp = 35;
            diagnostic.Temperatures.McbTemp = 38;
            diagnostic.Temperatures.DetTemp = 40;
            diagnostic.Temperatures.GenTemp = 42;
            var v = diagnostic.Voltages;
            v.VCore = 1.4; v.VFlash = 1.8; v.VOtp = 2.5; v.VCc = 3.3; v.PsP5VRb = 5.0; v.PsP15VRb = 15; v.PsN15VRb = -15;
            v.PsP24VRb = 24; v.PsP150VRb = 150; v.PsN150VRb = -150; v.PsP19VRb = 19; v.PsN19VRb = -19; v.PsN24VRb = -24;
            v.PsP28VRb = 28; v.PsP36VRb = 36; v.PsP28CurRb = 1.2; v.PsP550VRb = 545; v.PsN550VRb = -545;
            v.IgOutFb = 2.1;
            v.CgOutFb = _digital.HasFlag(DigitalState.FilaOn) ? 1.0 : 0;
            v.BenderRb = _digital.HasFlag(DigitalState.OscillatorOn) ? _configuration.Bender : 0;
            v.CiFlowFb = _dacs.TryGetValue(DacChannel.ReagentFlow, out var flow) ? flow : 0;
            diagnostic.Vacuum.Config = DiagnosticReadableVacuumConfig.TurboPump;
            diagnostic.Vacuum.State = DiagnosticReadableVacuumState.TcaHighSensorIsPresent;
            diagnostic.Vacuum.Valves = _valves;
            diagnostic.Vacuum.PsP12VRb = 12;
            diagnostic.Vacuum.PumpRotation = _stage == Stage.ShuttingDown ? 0 : 100;
            diagnostic.Vacuum.Pressure = 2e-3;
            diagnostic.Tmp.ControllerTemperature = 35;
            diagnostic.Tmp.MotorTemperature = 40;
            return diagnostic;
        }
    }

    private TimeSpan Counter(string name)
    {
        var elapsed = DateTime.UtcNow - _powerOn + TimeSpan.FromHours(1000);
        return _counterZero.TryGetValue(name, out var zero) ? elapsed - zero : elapsed;
    }

    private VacuumCounters Counters()
    {
        lock (_sync)
        {
            return new VacuumCounters
            {
                Power = 1,
                All = Counter("All"), Pump = Counter("Pump"), Oil = Counter("Oil"), Ion = Counter("Ion"),
                Fil1 = Counter("Fil1"), Fil2 = Counter("Fil2"), Mult = Counter("Mult"),
            };
        }
    }

    private void ResetCounters(VacuumCounters reset)
    {
        lock (_sync)
        {
            foreach (var (name, value) in new[] { ("Pump", reset.Pump), ("Oil", reset.Oil), ("Ion", reset.Ion), ("Fil1", reset.Fil1), ("Fil2", reset.Fil2), ("Mult", reset.Mult) })
            {
                // Only fields sent as TimeSpan.MaxValue are reset, and All never is. The new zero
                // is the reading plus the old zero: with 1005 h elapsed and an old zero of 5 h,
                // the reading is 1000 h, the new zero 1005 h, and the counter reads zero at once.
                if (value == TimeSpan.MaxValue) _counterZero[name] = Counter(name) + (_counterZero.TryGetValue(name, out var z) ? z : TimeSpan.Zero);
            }
        }
    }

    /// <summary>
    /// The answer to one request: a frame of the request's id for queries, Ack or Nack with the id for commands.
    /// </summary>
    private (FrameId Id, IFrameBody Body) Answer(FrameId id, ArraySegment<byte> body, Client client)
    {
        switch (id)
        {
            case FrameId.Identify:
                lock (_sync) return (id, new IdentifyReadable { SerialId = _serial, SoftVersion = "MSD stand-in 1.0", Flags = IdentifyFlags.ElectDataInt32 });
            case FrameId.Configuration:
                lock (_sync) return (id, new ConfigurationWritable().CopyFrom(_configuration));
            case FrameId.Counters:
                return (id, Counters());
            case FrameId.VacuumHardware:
                return (id, new VacuumHardware { Name = "Vacuum board stand-in", Version = "1.0" });
            case FrameId.VacuumVersion:
                return (id, new VersionReadable { Version = "1.0" });
            case FrameId.VacuumLoader:
                return (id, new VersionReadable { Version = "1.0 loader" });
            case FrameId.FlashRead:
            {
                var page = FrameBodyExtension.FromBytes<ValueBody<ushort>>(body).Value;
                lock (_flash) return (id, new ProxyReadable { Bytes = _flash.TryGetValue(page, out var bytes) ? bytes.ToArray() : Enumerable.Repeat((byte)0xFF, PageSize).ToArray() });
            }
            case FrameId.PumpQuery:
            {
                var query = Globals.Encoding.GetString(FrameBodyExtension.FromBytes<ProxyReadable>(body).Bytes);
                // The turbo pump pass-through knows this one query; any other text gets an empty
                // answer.
                var answer = query == "?S851\r" ? "=S851 TMP stand-in;1.0;1500\r" : string.Empty;
                return (id, new ProxyReadable { Bytes = Globals.Encoding.GetBytes(answer) });
            }
        }

        var done = Command(id, body);
        return (done ? FrameId.Ack : FrameId.Nack, new ValueBody<byte>((byte)id));
    }

    private bool Command(FrameId id, ArraySegment<byte> body)
    {
        switch (id)
        {
            case FrameId.Method:
                lock (_sync)
                {
                    // A method sent while scanning is refused with Nack; otherwise a NaN
                    // temperature in it keeps the previous set point.
                    if (_stage == Stage.Scanning) return false;
                    _method = body.ToArray();
                    var method = MethodFrameComposer.Parse(_method, out _);
                    _sourceTarget = double.IsNaN(method.IonSourceTemperature) ? _sourceTarget : method.IonSourceTemperature;
                    _lineTarget = double.IsNaN(method.TransitionLineTemperature) ? _lineTarget : method.TransitionLineTemperature;
                    _stage = Stage.Method;
                }
                return true;
            case FrameId.Start:
                return StartAnalysis();
            case FrameId.Stop:
                StopAnalysis();
                return true;
            case FrameId.SendConfiguration:
                lock (_sync) _configuration.CopyFrom(FrameBodyExtension.FromBytes<ConfigurationReadable>(body));
                return true;
            case FrameId.SaveConfiguration:
            case FrameId.ClearAlarms:
            case FrameId.ClearAlerts:
            case FrameId.VacuumInterlock:
                return true;
            case FrameId.ResetCounters:
                ResetCounters(FrameBodyExtension.FromBytes<VacuumCounters>(body));
                return true;
            case FrameId.Dac:
            {
                var dac = FrameBodyExtension.FromBytes<DacBody>(body);
                lock (_sync) _dacs[dac.Channel] = dac.Value;
                return true;
            }
            case FrameId.Digital:
            {
                var digital = FrameBodyExtension.FromBytes<DigitalBody>(body);
                lock (_sync) _digital = (_digital | digital.On) & ~digital.Off;
                return true;
            }
            case FrameId.Valves:
                lock (_sync) _valves = (VacuumValves)FrameBodyExtension.FromBytes<ValueBody<uint>>(body).Value;
                return true;
            case FrameId.FlashWrite:
            {
                var write = FrameBodyExtension.FromBytes<FlashPageBody>(body);
                lock (_flash)
                {
                    // Flash bits only go from 1 to 0: what is written is ANDed with what the page holds.
                    var page = _flash.TryGetValue(write.Page, out var old) ? old : Enumerable.Repeat((byte)0xFF, PageSize).ToArray();
                    for (var i = 0; i < write.Bytes.Length && i < PageSize; i++) page[i] &= write.Bytes[i];
                    _flash[write.Page] = page;
                }
                return true;
            }
            case FrameId.ChangeSerialId:
            {
                var texts = FrameBodyExtension.FromBytes<TextsBody>(body).Texts;
                lock (_sync)
                {
                    if (texts.Length != 2 || texts[0] != _serial || string.IsNullOrEmpty(texts[1])) return false;
                    _serial = texts[1];
                }
                return true;
            }
            case FrameId.ProxyWrite:
                lock (_sync) _proxy = FrameBodyExtension.FromBytes<ProxyReadable>(body).Bytes;
                return true;
            case FrameId.Initialize:
                lock (_sync) _stage = _method == null ? Stage.Stopped : Stage.Method;
                return true;
            case FrameId.Shutdown:
                StopAnalysis();
                lock (_sync) _stage = Stage.ShuttingDown;
                return true;
            default:
                // Address changes and program loading are not done by the stand-in.
                return false;
        }
    }

    private bool StartAnalysis()
    {
        lock (_sync)
        {
            if (_method == null || _stage == Stage.Scanning || _stage == Stage.ShuttingDown) return false;
            _stage = Stage.Scanning;
            _stopAnalysis = false;
            var method = MethodFrameComposer.Parse(_method, out var counts);
            _analysis = new Thread(() => RunAnalysis(method, counts)) { IsBackground = true, Name = "MSD stand-in analysis" };
            _analysis.Start();
        }
        Broadcast(FrameId.Diagnostic, Diagnostic());
        return true;
    }

    private void StopAnalysis()
    {
        _stopAnalysis = true;
        var analysis = _analysis;
        if (analysis != null && analysis != Thread.CurrentThread) analysis.Join();
    }

    /// <summary>
    /// Runs the method. When every segment has a number of repeats, the method is run in passes, each pass
    /// going through the segments that still have repeats; otherwise the segments run in turn, each until the
    /// next one begins or the analysis time ends. Frames number the segments from one when the first segment
    /// begins after the start.
    /// </summary>
    private void RunAnalysis(Method method, uint[] counts)
    {
        uint analyseFrame = 0;
        var start = DateTime.UtcNow;
        var segmentShift = method.GetSegmentEndTime(-1) > TimeSpan.Zero ? 1 : 0;
        var firstCounts = new int[method.Segments.Count];
        // firstCounts[s] is where segment s's first scan sits in counts, which holds one reading
        // count per scan across all segments; example: segments of 2 and 3 scans give 0 and 2.
        for (var s = 1; s < method.Segments.Count; s++) firstCounts[s] = firstCounts[s - 1] + method.Segments[s - 1].Scans.Count;

        void RunSegment(int s)
        {
            var segment = method.Segments[s];
            for (var i = 0; i < segment.Scans.Count && !_stopAnalysis; i++)
            {
                var scan = segment.Scans[i];
                var values = BuildScan(scan, (int)counts[firstCounts[s] + i], segment.IsCatodeOn);
                // A scan waits its duration but at most 2 s, so longer scans come faster than the
                // method's timing.
                Thread.Sleep(TimeSpan.FromSeconds(Math.Min(scan.Duration, 2)));
                // Time is in hundredths of a millisecond since the start: 1.5 s gives 150000.
                var time = (uint)((DateTime.UtcNow - start).TotalMilliseconds * 100);
                // At least one frame goes out even for an empty scan; example: 1200 readings give
                // frames 0, 1 and 2 of 512, 512 and 176 values, only the third flagged as last.
                for (uint frame = 0, offset = 0; offset < values.Length || frame == 0; frame++, offset += ValuesPerFrame)
                {
                    Broadcast(FrameId.ElectData, new ElectDataReadable
                    {
                        AnalyseFrameCounter = analyseFrame++,
                        ScanFrameCounter = frame,
                        IsLastScanFrame = offset + ValuesPerFrame >= values.Length,
                        Time = time,
                        SegmentIndex = s + segmentShift,
                        ScanIndex = i,
                        Values = values.Skip((int)offset).Take(ValuesPerFrame).ToArray(),
                    });
                }
            }
        }

        if (method.Segments.Count > 0 && method.Segments.All(segment => segment.NumRepeats > 0))
        {
            var passes = method.Segments.Max(segment => segment.NumRepeats);
            for (uint pass = 0; pass < passes && !_stopAnalysis; pass++)
            {
                for (var s = 0; s < method.Segments.Count && !_stopAnalysis; s++)
                {
                    if (pass < method.Segments[s].NumRepeats) RunSegment(s);
                }
            }
        }
        else
        {
            for (var s = 0; s < method.Segments.Count && !_stopAnalysis; s++)
            {
                if (method.Segments[s].Scans.Count == 0) continue;
                var end = method.GetSegmentEndTime(s);
                while (!_stopAnalysis && DateTime.UtcNow - start < method.Segments[s].BeginTime) Thread.Sleep(50);
                while (!_stopAnalysis && DateTime.UtcNow - start < end) RunSegment(s);
            }
        }
        lock (_sync)
        {
            _stage = Stage.Method;
            _analysis = null;
        }
        Broadcast(FrameId.Diagnostic, Diagnostic());
    }

    /// <summary>
    /// Readings from the scan's start mass to its end mass: baseline noise, and with the cathode on and a
    /// calibration valve open the calibration peaks (0.25 m/z wide), scaled by the valve's flow and by how far
    /// the ion source lenses are from their best voltages.
    /// </summary>
    private int[] BuildScan(MethodScan scan, int count, bool isCathodeOn)
    {
        var values = new int[Math.Max(count, 0)];
        double flow, lenses;
        lock (_sync)
        {
            // Cal2 open gives full flow, else Cal1 gives 0.3; with the cathode off there are no
            // peaks, only noise of 0 to 3 counts.
            flow = !isCathodeOn ? 0 : _valves.HasFlag(VacuumValves.Cal2) ? 1 : _valves.HasFlag(VacuumValves.Cal1) ? 0.3 : 0;
            lenses = Lens(DacChannel.EIonFoc, -25) * Lens(DacChannel.Lens1, -8) * Lens(DacChannel.Lens2, -25);
        }
        // Example: masses 50 to 550 over 1000 readings give a step of 0.5 and a last reading at
        // 549.5; a single reading gets step 0 and sits at the start mass.
        var step = count > 1 ? (scan.MaxMass - scan.MinMass) / count : 0;
        lock (_random)
        {
            for (var i = 0; i < values.Length; i++)
            {
                var mass = scan.MinMass + i * step;
                var signal = CalibrationPeaks.Sum(peak => peak.Height * Math.Exp(-Math.Pow((mass - peak.Mass) / 0.25, 2) / 2));
                values[i] = Math.Max(0, (int)Math.Round(signal * flow * lenses * 500 + _random.NextDouble() * 3));
            }
        }
        return values;
    }

    private double Lens(DacChannel channel, double best)
    {
        // An unset lens costs nothing; one set 60 V off its best voltage scales the peaks by e^-1,
        // about 0.37.
        return _dacs.TryGetValue(channel, out var voltage) ? Math.Exp(-Math.Pow((voltage - best) / 60, 2)) : 1;
    }

    public void Dispose()
    {
        _isDisposed = true;
        StopAnalysis();
        _timer?.Dispose();
        _listener.Stop();
        Client[] clients;
        lock (_clients) clients = _clients.ToArray();
        foreach (var client in clients) client.Dispose();
    }

    private sealed class Client : IDisposable
    {
        private readonly MsdDevice _device;
        private readonly TcpClient _tcp;
        private readonly NetworkStream _stream;
        private readonly FrameProcessor _frames = new();

        public Client(MsdDevice device, TcpClient tcp)
        {
            _device = device;
            _tcp = tcp;
            _stream = tcp.GetStream();
            _frames.PacketReaded = OnPacket;
            new Thread(Read) { IsBackground = true, Name = "MSD stand-in client" }.Start();
        }

        private void Read()
        {
            var buffer = new byte[4096];
            try
            {
                int count;
                while ((count = _stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    _frames.Read(new ArraySegment<byte>(buffer, 0, count));
                }
            }
            catch (Exception)
            {
            }
            _device.Remove(this);
            Dispose();
        }

        private void OnPacket(ArraySegment<byte> packet)
        {
            // A packet shorter than an id byte plus two trailing bytes is ignored; the body is
            // what lies between the id and the last two bytes.
            if (packet.Count < 3) return;
            var id = (FrameId)packet.Array[packet.Offset];
            var body = new ArraySegment<byte>(packet.Array, packet.Offset + 1, packet.Count - 3).ToArray();
            var (answerId, answer) = _device.Answer(id, body, this);
            Send(answerId, answer);
            if (id == FrameId.Identify)
            {
                // No alert is raised by the stand-in: a new connection hears that once.
                Send(FrameId.Alerts, new AlertsReadable());
                // The text the panel left in the pass-through channel comes back to a new connection.
                byte[] proxy;
                lock (_device._sync) proxy = _device._proxy;
                if (proxy.Length > 0) Send(FrameId.Proxy, new ProxyReadable { Bytes = proxy });
            }
        }

        public void Send(FrameId id, IFrameBody body)
        {
            var frame = _frames.CreatePacket(body.ToBytes(id));
            try
            {
                lock (_stream) _stream.Write(frame.Array, frame.Offset, frame.Count);
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            _tcp.Dispose();
        }
    }
}
