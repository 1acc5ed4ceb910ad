using System.Net;
using System.Net.Sockets;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.HPLC.Rennodex.Helpers;
using Xunit;
using Conductometric = Rennodex.Panel.HPLC.Rennodex.ConductometricDetector;
using MultiplePump = Rennodex.Panel.HPLC.Rennodex.MultiplePump;
using Pump = Rennodex.Panel.HPLC.Rennodex.Pump;

namespace Rennodex.Tests.Plugins;

public class HplcRennodexPluginTests
{
    [Fact]
    public void PumpPluginCreatesInstrumentThatListsItsParams()
    {
        using var instrument = new Pump.Plugin().GetInstrument();

        Assert.Equal(Pump.Plugin.Id, instrument.PluginId);
        Assert.NotNull(instrument.Params["RennodexPump", 1, "StatePacket_Pressure"]);
        Assert.NotNull(instrument.Params["RennodexPump", 1, "FactoryCalibration"]);
    }

    /// <summary>
    /// The pump's state frame (packet 0x07 in C0..C1 framing) sets the pressure parameter and the
    /// stage from the state code.
    /// </summary>
    [Fact]
    public void StateFrameFromPumpSetsMeasuredPressure()
    {
        using var device = new FakeDevice(new Pump.Plugin());
        var state = new Pump.StatePacket { State = 3, Pressure = 12.5 };
        device.Send(Frame(0x07, state));

        var pressure = device.Instrument.Params["RennodexPump", 1, "StatePacket_Pressure"];
        var instrument = (ISingleStartInstrument)device.Instrument;
        Assert.True(SpinWait.SpinUntil(() => instrument.InstrumentStage == Rennodex.Panel.Common.Primitives.InstrumentStage.Start, 5000));
        Assert.Equal(12.5, Convert.ToDouble(pressure.Measured));
    }

    /// <summary>
    /// The conductometric detector's state frame (packet 0x04) reporting an analysis sets the
    /// stage to Run.
    /// </summary>
    [Fact]
    public void StateFrameFromConductometricDetectorSetsStage()
    {
        using var device = new FakeDevice(new Conductometric.Plugin());
        device.Send(Frame(0x04, new Conductometric.StatePacket(() => false) { State = Conductometric.InstrumentState.Analysis }));

        var instrument = (ISingleStartInstrument)device.Instrument;
        Assert.True(SpinWait.SpinUntil(() => instrument.InstrumentStage == Rennodex.Panel.Common.Primitives.InstrumentStage.Run, 5000));
    }

    /// <summary>
    /// Factory calibration switched on through its param goes out as command packet 0x0A with the
    /// command code 6.
    /// </summary>
    [Fact]
    public void FactoryCalibrationParamSendsCommand()
    {
        using var device = new FakeDevice(new Pump.Plugin());
        device.Instrument.Params["RennodexPump", 1, "FactoryCalibration"].Assigned = true;

        var command = device.ReadPayloads().First(p => p[0] == 0x0A);
        Assert.Equal((byte)Pump.Command.FactoryCalibrationOn, command[1]);
    }

    /// <summary>
    /// The dosing pump drives two pumps, the second at the next address; its pressure is the mean
    /// of the two pumps' readings.
    /// </summary>
    [Fact]
    public void MultiplePumpMergesPressureOfBothPumps()
    {
        var second = IPAddress.Parse("127.0.0.2");
        using var device = new FakeDevice(new MultiplePump.Plugin(), second);
        var pressure = device.Instrument.Params["RennodexMultiplePump", 1, "Pressure"];
        Assert.NotNull(pressure);

        device.Send(Frame(0x07, new Pump.StatePacket { Pressure = 100 }));
        device.SendSecond(Frame(0x07, new Pump.StatePacket { Pressure = 120 }));

        Assert.True(SpinWait.SpinUntil(() => Convert.ToDouble(pressure.Measured) == 110, 5000));
    }

    /// <summary>
    /// A switch program whose last step is incomplete keeps its whole steps and drops the rest.
    /// </summary>
    [Fact]
    public void ExtSwitchProgramWithPartialLastStepKeepsWholeSteps()
    {
        var manager = new Pump.ProgramManager { ExtSwitchProgram = new List<double> { 0, 1, 0, 1, 5, 0 } };

        Assert.Equal(new List<double> { 0, 1, 0, 1 }, manager.ExtSwitchProgram);
    }

    /// <summary>
    /// Packet id, then the packet's own layout, framed as the instrument frames what it sends.
    /// </summary>
    private static byte[] Frame(byte id, IBinarySerializable packet)
    {
        var ms = new MemoryStream();
        var writer = new BinaryWriter(ms);
        writer.Write(id);
        packet.Serialize(new WriterWrapper(writer));
        var frame = new FrameProcessor().CreatePacket(ms.ToArray());
        return frame.Array!.Skip(frame.Offset).Take(frame.Count).ToArray();
    }

    /// <summary>
    /// Loopback stand-in for the pump(s): the instrument connects to it over TCP.
    /// </summary>
    private sealed class FakeDevice : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly TcpListener? _secondListener;
        private readonly TcpClient _client;
        private readonly TcpClient? _secondClient;

        /// <param name="second">Address of a second device on the same port, for instruments that
        /// also connect to the next address</param>
        public FakeDevice(IPlugin plugin, IPAddress? second = null)
        {
            _listener.Start();
            if (second != null)
            {
                _secondListener = new TcpListener(second, ((IPEndPoint)_listener.LocalEndpoint).Port);
                _secondListener.Start();
            }
            Instrument = plugin.GetInstrument();
            Instrument.Initialize(new InstrumentSettings());
            Instrument.Connect(new ConnectionParameters
            {
                ConnectionType = ConnectionType.Tcp,
                Address = (uint)BitConverter.ToInt32(IPAddress.Loopback.GetAddressBytes(), 0),
                Port = ((IPEndPoint)_listener.LocalEndpoint).Port
            }.Serialize());
            _client = _listener.AcceptTcpClient();
            _client.ReceiveTimeout = 5000;
            // The instrument's link is up (and its connect handling done) a moment after the accept.
            Assert.True(SpinWait.SpinUntil(() => Instrument.IsConnected, 5000));
            _secondClient = _secondListener?.AcceptTcpClient();
        }

        public IInstrument Instrument { get; }

        public void Send(byte[] data) => _client.GetStream().Write(data, 0, data.Length);

        public void SendSecond(byte[] data) => _secondClient!.GetStream().Write(data, 0, data.Length);

        /// <summary>
        /// The payloads (packet id first) of the frames the instrument sends, their CRC bytes dropped.
        /// </summary>
        public IEnumerable<byte[]> ReadPayloads()
        {
            var payloads = new Queue<byte[]>();
            var reader = new FrameProcessor { PacketReaded = p => payloads.Enqueue(p.ToArray()) };
            var buffer = new byte[1024];
            var stream = _client.GetStream();
            while (true)
            {
                while (payloads.Count > 0)
                {
                    var payload = payloads.Dequeue();
                    yield return payload.Take(payload.Length - 2).ToArray();
                }
                var count = stream.Read(buffer, 0, buffer.Length);
                if (count <= 0)
                    yield break;
                reader.Read(new ArraySegment<byte>(buffer, 0, count));
            }
        }

        public void Dispose()
        {
            Instrument.Disconnect();
            Instrument.Dispose();
            _client.Dispose();
            _secondClient?.Dispose();
            _listener.Stop();
            _secondListener?.Stop();
        }
    }
}
