using System.Net;
using System.Net.Sockets;
using Rennodex.Panel.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;
using Xunit;
using Oven = Rennodex.Panel.HPLC.Calnoren.Oven9030;
using Pda = Rennodex.Panel.HPLC.Calnoren.PDA;

namespace Rennodex.Tests.Plugins;

public class CalnorenPluginTests
{
    private const string Device = "Oven9030";

    [Fact]
    public void OvenPluginCreatesInstrumentThatListsItsParams()
    {
        using var instrument = new Oven.Plugin().GetInstrument();

        Assert.Equal(Oven.Plugin.Id, instrument.PluginId);
        Assert.NotNull(instrument.Params[Device, 1, "StatePacket_Temperature"]);
        Assert.NotNull(instrument.Params[Device, 1, "ConfigPacket_MaxTemperature"]);
    }

    /// <summary>
    /// The oven's state packet (code 0x00090004 behind the 24-byte header) sets the measured
    /// temperature.
    /// </summary>
    [Fact]
    public void StateFrameSetsMeasuredTemperature()
    {
        using var device = new FakeDevice();
        // State body: 0x18 bytes, the temperature a float at 0x10.
        var body = new byte[0x18];
        BitConverter.GetBytes(42.5f).CopyTo(body, 0x10);
        device.Send(Frame(0x0009_0004, body));

        var temperature = device.Instrument.Params[Device, 1, "StatePacket_Temperature"];
        Assert.True(SpinWait.SpinUntil(() => Convert.ToSingle(temperature.Measured) == 42.5f, 5000));
    }

    /// <summary>
    /// A frame whose length prefix is split between two reads, the first of them ending the frame
    /// before it, is still put together.
    /// </summary>
    [Fact]
    public void StateFrameWithLengthSplitAcrossReadsSetsMeasuredTemperature()
    {
        using var device = new FakeDevice();
        var first = Frame(0x0009_0004, new byte[0x18]);
        var body = new byte[0x18];
        BitConverter.GetBytes(42.5f).CopyTo(body, 0x10);
        var second = Frame(0x0009_0004, body);

        device.Send(first.Take(40).ToArray());
        Thread.Sleep(200);
        device.Send(first.Skip(40).Concat(second.Take(2)).ToArray());
        Thread.Sleep(200);
        device.Send(second.Skip(2).ToArray());

        var temperature = device.Instrument.Params[Device, 1, "StatePacket_Temperature"];
        Assert.True(SpinWait.SpinUntil(() => Convert.ToSingle(temperature.Measured) == 42.5f, 5000));
    }

    /// <summary>
    /// The upper temperature limit set through its param goes to the oven in the config packet
    /// (code 0x00090001) that RunConfig sends.
    /// </summary>
    [Fact]
    public void MaxTemperatureParamIsSentInConfig()
    {
        using var device = new FakeDevice();
        device.Instrument.Params[Device, 1, "ConfigPacket_MaxTemperature"].Assigned = 150f;
        device.Instrument.RunConfig();

        var config = device.ReadFrames().First(f => BitConverter.ToUInt32(f, 8) == 0x0009_0001 && f.Length > 24);
        Assert.Equal(150f, BitConverter.ToSingle(config, 24));
    }

    /// <summary>
    /// The setup packet (code 0x00090002) that RunMethod sends announces every step after the
    /// initial event: a program of two steps has one event packet, and ProgramCount is 1.
    /// </summary>
    [Fact]
    public void RunMethodAnnouncesEveryProgramStep()
    {
        using var device = new FakeDevice();
        var oven = (Oven.Instrument)device.Instrument;
        oven.Program = new List<float> { 0, 40, 0, 0, 5, 50, 0, 0 };
        // RunMethod waits for confirmations the stand-in does not send.
        Task.Run(() => oven.RunMethod());

        var setup = device.ReadFrames().First(f => BitConverter.ToUInt32(f, 8) == 0x0009_0002 && f.Length > 24);
        Assert.Equal(1u, BitConverter.ToUInt32(setup, 24 + 4));
    }

    /// <summary>
    /// The oven reports one error code at a time; a code off the list is shown as its number,
    /// not as the names of codes whose bits it holds.
    /// </summary>
    [Fact]
    public void OvenErrorCodeOffTheListIsShownAsItsNumber()
    {
        Assert.Equal("9", ((Oven.ErrorCode)9).ToString());
    }

    /// <summary>
    /// The detector's set-bandwidth frame carries its 24-byte header once, the bandwidth right
    /// after it, and is padded to 824 bytes.
    /// </summary>
    [Fact]
    public void PdaSetBandwidthFrameHasOneHeader()
    {
        var stream = new MemoryStream();
        new Pda.StatusInfoPacket(null, 5).Serialize(new WriterWrapper(new BinaryWriter(stream)));

        var frame = stream.ToArray();
        Assert.Equal(824, frame.Length);
        Assert.Equal(5f, BitConverter.ToSingle(frame, 24));
    }

    /// <summary>
    /// A detector status frame (code 0x26) that cannot be turned into a stage does not cost the
    /// frame that follows it in the same read: that one, reporting a leak, sets the Error stage.
    /// </summary>
    [Fact]
    public void PdaStatusFrameAfterUnreadableOneInSameReadSetsStage()
    {
        using var device = new FakeDevice(new Pda.Plugin());
        device.Send(PdaStatusFrame(99).Concat(PdaStatusFrame(1)).ToArray());

        var instrument = (ISingleStartInstrument)device.Instrument;
        Assert.True(SpinWait.SpinUntil(() => instrument.InstrumentStage == Rennodex.Panel.Common.Primitives.InstrumentStage.Error, 5000));
    }

    /// <summary>
    /// An 824-byte status frame of the detector with the fault code (a float at 92) set.
    /// </summary>
    private static byte[] PdaStatusFrame(float faultStatus)
    {
        var frame = new byte[824];
        BitConverter.GetBytes(0x26u).CopyTo(frame, 0);
        BitConverter.GetBytes(faultStatus).CopyTo(frame, 92);
        return frame;
    }

    /// <summary>
    /// Header (length, device id, code, event index, slot offset, slot length; uint32 each) and the
    /// packet body.
    /// </summary>
    private static byte[] Frame(uint code, byte[] body)
    {
        var header = new[] { 24 + (uint)body.Length, 0u, code, 0u, 0u, (uint)body.Length };
        return header.SelectMany(BitConverter.GetBytes).Concat(body).ToArray();
    }

    /// <summary>
    /// Loopback stand-in for the oven (or another device), reached over TCP.
    /// </summary>
    private sealed class FakeDevice : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly TcpClient _client;

        public FakeDevice(IPlugin? plugin = null)
        {
            _listener.Start();
            Instrument = (plugin ?? new Oven.Plugin()).GetInstrument();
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
        }

        public IInstrument Instrument { get; }

        public void Send(byte[] data) => _client.GetStream().Write(data, 0, data.Length);

        /// <summary>
        /// The frames the instrument sends; each starts with its whole length.
        /// </summary>
        public IEnumerable<byte[]> ReadFrames()
        {
            var stream = _client.GetStream();
            var length = new byte[4];
            while (true)
            {
                stream.ReadExactly(length, 0, 4);
                var frame = new byte[BitConverter.ToUInt32(length, 0)];
                length.CopyTo(frame, 0);
                stream.ReadExactly(frame, 4, frame.Length - 4);
                yield return frame;
            }
        }

        public void Dispose()
        {
            Instrument.Disconnect();
            Instrument.Dispose();
            _client.Dispose();
            _listener.Stop();
        }
    }
}
