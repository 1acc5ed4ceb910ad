using System.Net;
using System.Net.Sockets;
using Rennodex.Panel.Common;
using Xunit;
using Uvd = Rennodex.Panel.HPLC.EasySep.UVD;

namespace Rennodex.Tests.Plugins;

public class EasySepUvdPluginTests
{
    [Fact]
    public void PluginCreatesInstrumentThatListsItsParams()
    {
        using var instrument = new Uvd.Plugin().GetInstrument();

        Assert.Equal(Uvd.Plugin.ID, instrument.PluginId);
        Assert.NotNull(instrument.Params["Instrument", 1, "DeuteriumLamp"]);
        Assert.NotNull(instrument.Params["Instrument", 1, "WaveLength"]);
    }

    /// <summary>
    /// The detector's status reply (0x5B: two energies, lamp byte, two lamp times) sets the
    /// measured lamp state.
    /// </summary>
    [Fact]
    public void StatusFrameSetsMeasuredLampState()
    {
        using var device = new FakeDevice();
        var body = new byte[13];
        body[8] = 1;
        device.Send(Frame(0x5B, body));

        var lamp = device.Instrument.Params["Instrument", 1, "DeuteriumLamp"];
        Assert.True(SpinWait.SpinUntil(() => Convert.ToInt32(lamp.Measured) == 1, 5000));
    }

    /// <summary>
    /// Resetting the lamp usage through its param sends packet 0x4E in the detector's framing.
    /// </summary>
    [Fact]
    public void ResetLampParamSendsResetPacket()
    {
        using var device = new FakeDevice();
        device.Instrument.Params["Instrument", 1, "ResetLamp"].Assigned = true;

        Assert.Contains(device.ReadFrames(), f => f[5] == 0x4E);
    }

    /// <summary>
    /// FE, then 55, length of the body, source, target, packet id, body; an XOR checksum of all of
    /// those and FD.
    /// </summary>
    private static byte[] Frame(byte id, byte[] body)
    {
        var content = new byte[] { 0x55, (byte)body.Length, 0x01, 0x40, id }.Concat(body).ToArray();
        var crc = content.Aggregate((byte)0, (c, b) => (byte)(c ^ b));
        return new byte[] { 0xFE }.Concat(content).Concat(new[] { crc, (byte)0xFD }).ToArray();
    }

    /// <summary>
    /// Loopback stand-in for the detector, reached over TCP.
    /// </summary>
    private sealed class FakeDevice : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly TcpClient _client;

        public FakeDevice()
        {
            _listener.Start();
            Instrument = new Uvd.Plugin().GetInstrument();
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
        /// The frames the instrument sends, from FE to FD (the sender's bodies hold no FD byte).
        /// </summary>
        public IEnumerable<byte[]> ReadFrames()
        {
            var stream = _client.GetStream();
            var frame = new List<byte>();
            var deadline = DateTime.UtcNow.AddSeconds(5);
            while (DateTime.UtcNow < deadline)
            {
                var b = stream.ReadByte();
                if (b < 0)
                    yield break;
                frame.Add((byte)b);
                if (b == 0xFD)
                {
                    yield return frame.ToArray();
                    frame.Clear();
                }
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
