/*
 * Covers the panel communication layer. PacketSerializer writes a header and then a body described
 * by Wrapper calls; on reading, it picks the registered packet instance by Id. FrameProcessor
 * wraps payloads in delimited, escaped frames with two CRC bytes and reassembles them from chunks.
 * The layer also includes the TCP Server, ClientTcp and TcpProxy. The exchange test chains all of
 * these: serialize, frame, send, reassemble, deserialize, answer. Deserialize fills and returns
 * the instance given to the serializer's constructor, which is why the tests compare by reference
 * and read values from those instances.
 */
using System.Net;
using System.Net.Sockets;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Xunit;

namespace Rennodex.Tests.Communication;

public class CommunicationTests
{
    /// <summary>
    /// Two-byte header: the Id, then the body length, one byte each.
    /// </summary>
    private class Header : HeaderPacket<byte>
    {
        public override void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => Id, b => Id = b);
            wrapper.AsByte(() => Length, b => Length = b);
        }
    }

    /// <summary>
    /// The body is a 16-bit value plus a four-byte string, six bytes in all, matching MaxLength.
    /// </summary>
    private class ValuePacket : IPacket<byte>
    {
        public ValuePacket(byte id) => Id = id;

        public byte Id { get; }
        public byte MaxLength => 6;
        public ushort Value { get; set; }
        public string Text { get; set; } = "";

        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsUInt16(() => Value, v => Value = v);
            wrapper.AsString(4, () => Text, s => Text = s);
        }
    }

    /// <summary>Several instances share Id 0x41; the first body byte tells them apart.</summary>
    private class ChannelPacket : IExtraIdPacket<byte>
    {
        public byte Id => 0x41;
        public byte MaxLength => 3;
        public byte Channel { get; set; }
        public ushort Value { get; set; }

        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => Channel, b => Channel = b);
            wrapper.AsUInt16(() => Value, v => Value = v);
        }

        /// <summary>
        /// Peeks at the channel byte, then steps back one byte so the chosen packet's Serialize
        /// reads the body from its start.
        /// </summary>
        public IPacket<byte> SelectPacket(IEnumerable<IPacket<byte>> source, Wrapper wrapper)
        {
            byte channel = 0;
            wrapper.AsByte(() => channel, b => channel = b);
            wrapper.Back(1);
            return source.OfType<ChannelPacket>().FirstOrDefault(p => p.Channel == channel);
        }

        /// <summary>
        /// Two instances count as the same packet when their channels match.
        /// </summary>
        public bool IsEqualsWith(IPacket<byte> packet) => packet is ChannelPacket other && other.Channel == Channel;
    }

    private static int FreeTcpPort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Serializes header and body, then wraps them in a frame ready to send.
    /// </summary>
    private static byte[] Frame(PacketSerializer<byte> serializer, IPacket<byte> packet)
    {
        using var stream = new MemoryStream();
        serializer.Serialize(stream, packet);
        return new FrameProcessor().CreatePacket(stream.ToArray()).ToArray();
    }

    [Fact]
    public void ClientTcpExchangesFramedPacketWithServer()
    {
        var port = FreeTcpPort();
        var serverPacket = new ValuePacket(7);
        var serverSerializer = new PacketSerializer<byte>(() => new Header(), serverPacket);
        using var server = new Server { Ip = IPAddress.Loopback, Port = port };
        // One FrameProcessor per connection, since each keeps its own partial-frame state; the
        // lock guards the dictionary because connect and data events may come on different
        // threads.
        var serverFrames = new Dictionary<ClientStream, FrameProcessor>();
        server.OnClientConnected += (_, clientStream) =>
        {
            lock (serverFrames)
            {
                serverFrames[clientStream] = new FrameProcessor
                {
                    PacketReaded = data =>
                    {
                        using var stream = new MemoryStream(data.ToArray());
                        // Deserialize returns the registered instance, which now holds the
                        // client's values.
                        if (serverSerializer.Deserialize(stream) == serverPacket)
                        {
                            var answer = new ValuePacket(7) { Value = (ushort)(serverPacket.Value + 1), Text = serverPacket.Text + "!" };
                            // The predicate sends the answer only to the connection it came from.
                            server.Write(new ArraySegment<byte>(Frame(serverSerializer, answer)), c => c == clientStream);
                        }
                    }
                };
            }
        };
        server.DataReceived += (data, clientStream) =>
        {
            FrameProcessor frames;
            lock (serverFrames)
            {
                frames = serverFrames[clientStream];
            }
            frames.Read(data);
        };
        server.Open();
        Assert.True(server.IsWorking);

        var clientPacket = new ValuePacket(7);
        var clientSerializer = new PacketSerializer<byte>(() => new Header(), clientPacket);
        var answered = new ManualResetEventSlim();
        var clientFrames = new FrameProcessor
        {
            PacketReaded = data =>
            {
                using var stream = new MemoryStream(data.ToArray());
                if (clientSerializer.Deserialize(stream) == clientPacket)
                {
                    answered.Set();
                }
            }
        };
        var client = new ClientTcp(_ => { }) { Ip = IPAddress.Loopback, Port = port };
        // Incoming chunks go straight to the frame reader, which calls PacketReaded once per
        // complete frame.
        client.DataReceived1 += clientFrames.Read;
        // 0x7D and 0xC0 in the value are escaped inside the frame.
        client.Connected += (_, _) => client.Write(Frame(clientSerializer, new ValuePacket(7) { Value = 0x7DC0, Text = "abc" }));
        client.Open();
        try
        {
            Assert.True(answered.Wait(TimeSpan.FromSeconds(10)));
            // 0x7DC0 + 1 = 0x7DC1, and the text gains "!".
            Assert.Equal(0x7DC1, clientPacket.Value);
            Assert.Equal("abc!", clientPacket.Text);
        }
        finally
        {
            client.Close();
        }
    }

    [Fact]
    public void ClientTcpOpenConnectsAgainAfterServerRestarts()
    {
        var port = FreeTcpPort();
        var server = new Server { Ip = IPAddress.Loopback, Port = port };
        server.Open();
        // A semaphore rather than an event, so the connect after the restart is counted separately
        // from the first.
        var connected = new SemaphoreSlim(0);
        var disconnected = new ManualResetEventSlim();
        var client = new ClientTcp(_ => { }) { Ip = IPAddress.Loopback, Port = port };
        client.Connected += (_, _) => connected.Release();
        client.Disconnected += (_, _) => disconnected.Set();
        client.Open();
        try
        {
            Assert.True(connected.Wait(TimeSpan.FromSeconds(10)));
            // Closing the server must make the client report Disconnected; the client then reaches
            // the reopened server without a second Open.
            server.Close();
            Assert.True(disconnected.Wait(TimeSpan.FromSeconds(10)));
            server.Open();
            Assert.True(connected.Wait(TimeSpan.FromSeconds(10)));
        }
        finally
        {
            client.Close();
            server.Close();
        }
    }

    [Fact]
    public void ForwardingProxyClosesTheUpstreamConnectionWhenTheClientLeaves()
    {
        var upstream = new TcpListener(IPAddress.Loopback, 0);
        upstream.Start();
        // The proxy listens on a free port and forwards to the upstream listener; Start runs on
        // its own background thread.
        var proxy = new global::TcpProxy(FreeTcpPort(), "127.0.0.1", ((IPEndPoint)upstream.LocalEndpoint).Port);
        new Thread(proxy.Start) { IsBackground = true }.Start();
        try
        {
            TcpClient client = null;
            // Retries the connect for up to 10 seconds until the proxy is listening.
            Assert.True(SpinWait.SpinUntil(() =>
            {
                client = new TcpClient();
                try { client.Connect(IPAddress.Loopback, proxy.ListenPort); return true; }
                catch (SocketException) { client.Dispose(); return false; }
            }, 10000));
            using var accepted = upstream.AcceptTcpClient();
            var upstreamStream = accepted.GetStream();
            upstreamStream.ReadTimeout = 10000;
            client.GetStream().Write(new byte[] { 1 });
            // One byte passes through the proxy to show the two connections are linked.
            Assert.Equal(1, upstreamStream.ReadByte());

            client.Close();

            // ReadByte returns -1 once the proxy closes the upstream side after the client leaves;
            // the 10-second read timeout makes the test fail instead of hanging.
            Assert.Equal(-1, upstreamStream.ReadByte());
        }
        finally
        {
            proxy.Stop();
            upstream.Stop();
        }
    }

    [Fact]
    public void FrameOfPayload01IsTheSchedulerProbeRequest()
    {
        // DirectPeripheralManager sends { 0xC0, 0x01, 0xF1, 0xE1, 0xC1 } as its identification request.
        Assert.Equal(new byte[] { 0xC0, 0x01, 0xF1, 0xE1, 0xC1 }, new FrameProcessor().CreatePacket(new byte[] { 0x01 }).ToArray());
    }

    [Fact]
    public void FrameProcessorReadsEscapedPayloadSplitOverChunksAndSkipsNoise()
    {
        // The payload holds 0xC0 and 0x7D, which are escaped inside the frame.
        var payload = new byte[] { 0xC0, 0x7D, 0xC1, 0x05 };
        var frame = new FrameProcessor().CreatePacket(payload).ToArray();
        var received = new List<byte[]>();
        var reader = new FrameProcessor { PacketReaded = data => received.Add(data.ToArray()) };

        // Two noise bytes come before the frame; the first five-byte chunk holds them and the
        // frame's first three bytes, so the frame spans both reads.
        var stream = new byte[] { 0x11, 0x22 }.Concat(frame).ToArray();
        reader.Read(new ArraySegment<byte>(stream, 0, 5));
        reader.Read(new ArraySegment<byte>(stream, 5, stream.Length - 5));

        // The payload comes with its two CRC bytes, which the callers drop.
        var frameRead = Assert.Single(received);
        Assert.Equal(payload.Length + 2, frameRead.Length);
        Assert.Equal(payload, frameRead.Take(payload.Length));
    }

    [Fact]
    public void DeserializePicksExtraIdPacketByBodyAndReturnsNullForUnknownId()
    {
        var first = new ChannelPacket { Channel = 1 };
        var second = new ChannelPacket { Channel = 2 };
        var serializer = new PacketSerializer<byte>(() => new Header(), first, second);

        using var stream = new MemoryStream();
        // The stream holds two packets back to back: channel 2 with value 500, then Id 9, which no
        // registered packet has.
        serializer.Serialize(stream, new ChannelPacket { Channel = 2, Value = 500 });
        serializer.Serialize(stream, new ValuePacket(9) { Value = 1 });
        stream.Position = 0;

        // Channel 2 selects the second instance, and only that instance is filled.
        Assert.Same(second, serializer.Deserialize(stream));
        Assert.Equal(500, second.Value);
        Assert.Equal(0, first.Value);
        // The unknown Id 9 gives null.
        Assert.Null(serializer.Deserialize(stream));
    }

    [Fact]
    public void ReverseClientWritesBodyBigEndianAndHeaderAsIs()
    {
        // No packets are registered; only Serialize is used.
        var serializer = new PacketSerializer<byte>(() => new Header(), Array.Empty<IPacket<byte>>()) { Reverse = ReverseFlag.Client };
        using var stream = new MemoryStream();

        serializer.Serialize(stream, new ValuePacket(3) { Value = 0x0102 });

        // The header bytes 3 (Id) and 6 (length) are written as they are, the value 0x0102 goes
        // big-endian as 01 02, and four zero bytes follow for the empty four-byte string.
        Assert.Equal(new byte[] { 3, 6, 0x01, 0x02, 0, 0, 0, 0 }, stream.ToArray());
    }
}
