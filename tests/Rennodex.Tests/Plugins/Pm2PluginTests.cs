using System.Net;
using System.Net.Sockets;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.PM2;
using Xunit;

namespace Rennodex.Tests.Plugins;

public class Pm2PluginTests
{
    // Frames by hand, as the device sends them: length byte (id + body), packet id, body.
    // Identify (0x53): four codes, eight bytes; the first code 0 is the instrument type.
    private static readonly byte[] IdentifyFrame = { 13, 0x53, 0, 2, 3, 4, 0, 0, 0, 0, 0, 0, 0, 0 };

    // Oven measured packet (address 32): counter, one sample: service byte 0x01 (code 1 = measured
    // temperature), 150.0 as 1500000 in three bytes.
    private static readonly byte[] OvenFrame = { 6, 32, 7, 0x01, 0x16, 0xE3, 0x60 };

    [Fact]
    public void PluginCreatesInstrumentThatListsItsParams()
    {
        using var instrument = new Plugin().GetInstrument();

        Assert.Equal("PM2", instrument.PluginId);
        Assert.Contains(instrument.Params, p => p.Id.DeviceId == "C" && p.Id.ParamId == "Pressure1");
        Assert.Contains(instrument.Params, p => p.Id.DeviceId == "H" && p.Id.DeviceNumber == 2 && p.Id.ParamId == "AnalysisTime");
    }

    /// <summary>
    /// A regulator packet goes out as a frame and is read back into the registered packet with the
    /// same regulator index.
    /// </summary>
    [Fact]
    public void RegulatorPacketSerialisesAndParsesBack()
    {
        var sent = new GasRegulatorPacket { RegulatorIndex = 2, GasMode = GasMode.Flow, Pressure = 150.5, SavingsTime = 2.5, Vacuum = GasVacuum.On };
        var stream = new MemoryStream();
        new PacketSerializer<byte>(() => new Pm2HeaderPacket()).Serialize(stream, sent);
        var frame = stream.ToArray();

        Assert.Equal(frame.Length - 1, frame[0]);
        Assert.Equal(0x41, frame[1]);
        Assert.Equal(2, frame[2]);

        var other = new GasRegulatorPacket { RegulatorIndex = 1 };
        var received = new GasRegulatorPacket { RegulatorIndex = 2 };
        var result = new PacketSerializer<byte>(() => new Pm2HeaderPacket(), other, received).Deserialize(new MemoryStream(frame));

        Assert.Same(received, result);
        Assert.Equal(GasMode.Flow, received.GasMode);
        Assert.Equal(150.5, received.Pressure, 3);
        Assert.Equal(2.5, received.SavingsTime, 3);
        Assert.Equal(GasVacuum.On, received.Vacuum);
        Assert.Equal(0d, other.Pressure);
    }

    /// <summary>
    /// The frames come split across two writes; the oven temperature parameter shows the reading.
    /// </summary>
    [Fact]
    public void MeasuredOvenTemperatureArrivesOverTcp()
    {
        using var device = new FakeDevice();
        var data = IdentifyFrame.Concat(OvenFrame).ToArray();
        device.Send(data.Take(16).ToArray());
        Thread.Sleep(100);
        device.Send(data.Skip(16).ToArray());

        Param oven = null;
        Assert.True(SpinWait.SpinUntil(() => (oven = Find(device.Instrument, "O", 1, "Temperature")) != null
                                           && Convert.ToDouble(oven.Measured) == 150.0, 5000));
        Assert.True(device.Instrument.IsConnected);
    }

    /// <summary>
    /// A valve's start position goes to the device in the config packet's sign flags.
    /// </summary>
    [Fact]
    public void ValveStartPositionIsSentInConfig()
    {
        using var device = new FakeDevice();
        device.Send(IdentifyFrame);
        Param startPosition = null;
        Assert.True(SpinWait.SpinUntil(() => (startPosition = Find(device.Instrument, "Valve", 1, "StartPosition")) != null, 5000));

        startPosition.Assigned = 1;
        device.Instrument.RunConfig();

        var config = new ConfigPacket();
        var serializer = new PacketSerializer<byte>(() => new Pm2HeaderPacket(), config);
        var received = device.ReadFrames().First(f => f[1] == 0x44);
        serializer.Deserialize(new MemoryStream(received));
        Assert.True(config.Sign2.HasFlag(ConfigSign2.Valve1Opened));
        Assert.False(config.Sign2.HasFlag(ConfigSign2.Valve1Closed));
    }

    /// <summary>
    /// The third-party start channel read from the config packet goes back to the device unchanged.
    /// </summary>
    [Fact]
    public void ThirdPartyStartChannelRoundTripsThroughConfig()
    {
        using var device = new FakeDevice();
        var sent = new ConfigPacket();
        sent.Starts[7] = (Start)3;
        var stream = new MemoryStream();
        new PacketSerializer<byte>(() => new Pm2HeaderPacket()).Serialize(stream, sent);
        device.Send(IdentifyFrame.Concat(stream.ToArray()).ToArray());

        Param channel = null;
        Assert.True(SpinWait.SpinUntil(() => (channel = Find(device.Instrument, "C", 1, "ThirdPartyStartChannel")) != null
                                           && Convert.ToInt32(channel.Assigned) > 0, 5000));
        Assert.Equal(2, Convert.ToInt32(channel.Assigned));

        device.Instrument.RunConfig();
        var config = new ConfigPacket();
        new PacketSerializer<byte>(() => new Pm2HeaderPacket(), config)
            .Deserialize(new MemoryStream(device.ReadFrames().First(f => f[1] == 0x44)));
        Assert.Equal((Start)3, config.Starts[7]);
    }

    /// <summary>
    /// The instrument adds parameters on its receiving thread, under a lock on Params.
    /// </summary>
    private static Param Find(IInstrument instrument, string deviceId, int number, string paramId)
    {
        lock (instrument.Params)
        {
            return instrument.Params[deviceId, number, paramId];
        }
    }

    /// <summary>
    /// Loopback stand-in for the chromatograph: the instrument connects to it over TCP.
    /// </summary>
    private sealed class FakeDevice : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly TcpClient _client;

        public FakeDevice()
        {
            _listener.Start();
            Instrument = new Plugin().GetInstrument();
            Instrument.Initialize(new InstrumentSettings());
            Instrument.Connect(new ConnectionParameters
            {
                ConnectionType = ConnectionType.Tcp,
                Address = (uint)BitConverter.ToInt32(IPAddress.Loopback.GetAddressBytes(), 0),
                Port = ((IPEndPoint)_listener.LocalEndpoint).Port
            }.Serialize());
            _client = _listener.AcceptTcpClient();
            _client.ReceiveTimeout = 5000;
        }

        public IInstrument Instrument { get; }

        public void Send(byte[] data) => _client.GetStream().Write(data, 0, data.Length);

        public IEnumerable<byte[]> ReadFrames()
        {
            var stream = _client.GetStream();
            while (true)
            {
                var length = stream.ReadByte();
                if (length < 0)
                    yield break;
                var frame = new byte[length + 1];
                frame[0] = (byte)length;
                stream.ReadExactly(frame, 1, length);
                yield return frame;
            }
        }

        public void Dispose()
        {
            Instrument.Dispose();
            _client.Dispose();
            _listener.Stop();
        }
    }
}
