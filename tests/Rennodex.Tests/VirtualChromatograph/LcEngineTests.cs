/*
 * Exercises the virtual chromatograph LC from outside: most tests open its PM3 TCP server on a
 * free loopback port, connect a Pm3Client that frames and decodes commands, and assert on what the
 * server sends back. Each server test first waits for N CF, the end of the initial parameter set,
 * before sending anything, and closes ServerPm3 and disposes the LC in finally. The remaining
 * tests cover saving and loading a configuration through LcStorage, the UDP discovery answer, and
 * SamplesProcessor averaging when the rate changes mid-group.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.CommonPM3;
using Rennodex.VirtualChromatograph;
using Rennodex.VirtualChromatograph.Common;
using Rennodex.VirtualChromatograph.Helpers;
using Rennodex.VirtualChromatograph.Wrappers;
using Xunit;

namespace Rennodex.Tests.VirtualChromatograph
{
    public class LcEngineTests
    {
        /// <summary>
        /// Binding to port 0 lets the OS pick a free port; the listener is stopped again so that
        /// ServerPm3 can bind the same port afterwards.
        /// </summary>
        private static int FreeTcpPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>PM3 client over a TcpClient: frames through FrameProcessor, commands through CommandSerializer.</summary>
        private sealed class Pm3Client : IDisposable
        {
            /// <summary>
            /// Connects in the constructor, so the server must already be open when a Pm3Client is
            /// created.
            /// </summary>
            private readonly TcpClient _client = new TcpClient();
            private readonly FrameProcessor _frames = new FrameProcessor();
            private readonly CommandSerializer _serializer = new CommandSerializer();
            /// <summary>
            /// Filled by the PacketReaded callback and searched by WaitFor, so every access takes a
            /// lock on this list.
            /// </summary>
            private readonly List<Command> _received = new List<Command>();

            public Pm3Client(int port)
            {
                _client.Connect(IPAddress.Loopback, port);
                // With a 200 ms timeout a Read with no data throws IOException instead of
                // blocking, which lets WaitFor recheck its deadline.
                _client.ReceiveTimeout = 200;
                _frames.PacketReaded = data =>
                {
                    // The last two bytes of each packet are cut off before the bytes are parsed
                    // into commands.
                    lock (_received) _received.AddRange(_serializer.ReadCommands(data.Take(data.Count - 2).ToArray()));
                };
            }

            public void Send(string device, string param, ParamType type, object value)
            {
                using var stream = new MemoryStream();
                // The data type follows the CLR type of the value: a double such as 0.01 goes as
                // FloatAsString, an int such as 1 as IntegerAsString.
                _serializer.WriteCommand(new Command
                {
                    Device = new Device { Id = device, Number = 1 },
                    Param = new Param { Id = param, Type = type },
                    Data = new Data { Type = value is double ? DataType.FloatAsString : DataType.IntegerAsString, Item = value }
                }, stream);
                // The packet comes back as an ArraySegment, so only its Offset..Offset+Count range
                // is written to the socket.
                var frame = _frames.CreatePacket(stream.ToArray());
                _client.GetStream().Write(frame.Array!, frame.Offset, frame.Count);
            }

            /// <summary>
            /// Searches every command received so far, so a match that arrived before the call also
            /// counts; returns null when the timeout passes with no match.
            /// </summary>
            public Command? WaitFor(Func<Command, bool> match, int timeoutMs = 5000)
            {
                var buffer = new byte[4096];
                var until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
                while (DateTime.UtcNow < until)
                {
                    lock (_received)
                    {
                        // Checking before reading returns at once when the command is already
                        // buffered, without waiting out a read timeout.
                        var found = _received.FirstOrDefault(match);
                        if (found != null) return found;
                    }
                    try
                    {
                        var n = _client.GetStream().Read(buffer, 0, buffer.Length);
                        // A read of zero bytes is skipped and the loop keeps going until the
                        // deadline.
                        if (n > 0) _frames.Read(new ArraySegment<byte>(buffer, 0, n));
                    }
                    catch (IOException)
                    {
                    }
                }
                return null;
            }

            public void Dispose() => _client.Dispose();
        }

        [Fact]
        public void ModeParamOfPluginDevice_AppliedAtRunMethod_AndReadBack()
        {
            // The test depends on a plugin with this Id being registered with the plugin manager.
            var plugin = DevicePluginManager.Instance.GetPluginById("RennodexSfd");
            Assert.NotNull(plugin);
            var lc = new LC();
            lc.LcDevices.Add(new LcDeviceWrapper { Id = plugin.Id });
            var port = FreeTcpPort();
            lc.ServerPm3.Ip = IPAddress.Loopback;
            lc.ServerPm3.Port = port;
            lc.ServerPm3.Open();
            try
            {
                using var client = new Pm3Client(port);
                // The whole parameter set ends with N1 CF.
                Assert.NotNull(client.WaitFor(c => c.Device.Id == "N" && c.Param.Id == "CF"));

                // '=' values are held until RunMethod, then applied and reported back.
                client.Send("RennodexSfd", "DataType", ParamType.Config, 1);
                // Waits 700 ms and expects no echo: a Config value must not be applied or reported
                // before RunMethod.
                Assert.Null(client.WaitFor(c => c.Device.Id == "RennodexSfd" && c.Param.Id == "DataType" && Convert.ToInt32(c.Data.Item) == 1, 700));
                client.Send("H", "RunMethod", ParamType.Config, 1);

                var echo = client.WaitFor(c => c.Device.Id == "RennodexSfd" && c.Param.Id == "DataType" && Convert.ToInt32(c.Data.Item) == 1);
                Assert.NotNull(echo);
                // The echo must carry the same device number (1) and Config type as the command
                // that was sent.
                Assert.Equal((1, ParamType.Config), (echo!.Device.Number, echo.Param.Type));
            }
            finally
            {
                lc.ServerPm3.Close();
                lc.Dispose();
            }
        }

        [Fact]
        public void CommandToDevice_ListedAfterWrapperWithoutDevice_IsApplied()
        {
            var lc = new LC();
            // Listed first, this wrapper has an Id that matches no plugin, so it has no device
            // behind it; the test checks that it does not stop the command from reaching the
            // device after it.
            lc.LcDevices.Add(new LcDeviceWrapper { Id = "NoSuchPlugin" });
            lc.LcDevices.Add(new LcDeviceWrapper { Id = "RennodexSfd" });
            var port = FreeTcpPort();
            lc.ServerPm3.Ip = IPAddress.Loopback;
            lc.ServerPm3.Port = port;
            lc.ServerPm3.Open();
            try
            {
                using var client = new Pm3Client(port);
                Assert.NotNull(client.WaitFor(c => c.Device.Id == "N" && c.Param.Id == "CF"));
                client.Send("RennodexSfd", "DataType", ParamType.Config, 1);
                client.Send("H", "RunMethod", ParamType.Config, 1);

                Assert.NotNull(client.WaitFor(c => c.Device.Id == "RennodexSfd" && c.Param.Id == "DataType" && Convert.ToInt32(c.Data.Item) == 1));
            }
            finally
            {
                lc.ServerPm3.Close();
                lc.Dispose();
            }
        }

        [Fact]
        public void CommandAfterDeviceReplaced_ReachesTheNewDevice()
        {
            var lc = new LC();
            var first = new LcDeviceWrapper { Id = "RennodexSfd" };
            lc.LcDevices.Add(first);
            var port = FreeTcpPort();
            lc.ServerPm3.Ip = IPAddress.Loopback;
            lc.ServerPm3.Port = port;
            lc.ServerPm3.Open();
            try
            {
                using var client = new Pm3Client(port);
                Assert.NotNull(client.WaitFor(c => c.Device.Id == "N" && c.Param.Id == "CF"));
                client.Send("RennodexSfd", "DataType", ParamType.Config, 1);
                client.Send("H", "RunMethod", ParamType.Config, 1);
                // The echo of 1 confirms that the first device handled the command before it is
                // replaced.
                Assert.NotNull(client.WaitFor(c => c.Device.Id == "RennodexSfd" && c.Param.Id == "DataType" && Convert.ToInt32(c.Data.Item) == 1));

                lc.LcDevices.Remove(first);
                lc.LcDevices.Add(new LcDeviceWrapper { Id = "RennodexSfd" });
                // The new value 2 tells the new device's echo apart from the earlier echo of 1,
                // which WaitFor would otherwise still find in its history.
                client.Send("RennodexSfd", "DataType", ParamType.Config, 2);
                client.Send("H", "RunMethod", ParamType.Config, 1);

                Assert.NotNull(client.WaitFor(c => c.Device.Id == "RennodexSfd" && c.Param.Id == "DataType" && Convert.ToInt32(c.Data.Item) == 2));
            }
            finally
            {
                lc.ServerPm3.Close();
                lc.Dispose();
            }
        }

        [Fact]
        public void StandBy_AfterTimeoutInReady_StageGoesToStandBy()
        {
            var lc = new LC();
            var port = FreeTcpPort();
            lc.ServerPm3.Ip = IPAddress.Loopback;
            lc.ServerPm3.Port = port;
            lc.ServerPm3.Open();
            try
            {
                using var client = new Pm3Client(port);
                Assert.NotNull(client.WaitFor(c => c.Device.Id == "N" && c.Param.Id == "CF"));
                // Waiting for Stage Ready first means the stand-by timeout starts counting from
                // Ready.
                Assert.NotNull(client.WaitFor(c => c.Device.Id == "H" && c.Param.Id == "Stage" && Convert.ToInt32(c.Data.Item) == (int)Stage.Ready));

                // '~' values apply at once: stand-by on, after 0.01 min in Ready.
                client.Send("C", "StandByTimeOut", ParamType.Regime, 0.01);
                // Sent after the timeout, so stand-by is switched on only once 0.01 min (0.6 s) is
                // already set.
                client.Send("C", "IsStandByActive", ParamType.Regime, 1);

                // Within the default five seconds the stage must become Dfps.
                Assert.NotNull(client.WaitFor(c => c.Device.Id == "H" && c.Param.Id == "Stage" && Convert.ToInt32(c.Data.Item) == (int)Stage.Dfps));
            }
            finally
            {
                lc.ServerPm3.Close();
                lc.Dispose();
            }
        }

        [Fact]
        public void SavedConfiguration_LoadsBackDevicesWithTheirConnection()
        {
            // A unique name in the temp folder with the storage extension, deleted in finally
            // whether or not the test passes.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + LcStorage.StorageExtension);
            try
            {
                using (var lc = new LC())
                {
                    lc.LcDevices.Add(new LcDeviceWrapper { Id = "RennodexSfd", Ip = "127.0.0.5", ConnectionIpPort = 4300, IsEnabled = false });
                    // Saved inside the using block, so this LC is disposed before the file is
                    // loaded back.
                    lc.SaveLc(file);
                }

                using var loaded = LcStorage.LoadLc(file);
                var device = Assert.Single(loaded.LcDevices);
                // After loading, the wrapper must hold a resolved device, not only an Id.
                Assert.NotNull(device.LcDevice);
                Assert.Equal(("RennodexSfd", "127.0.0.5", 4300, false), (device.LcDevice.Id, device.Ip, device.ConnectionIpPort, device.IsEnabled));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void DiscoveryRequest_AnsweredOnUdp2011_WithSerialAndAddress()
        {
            using var lc = new LC();
            // Port 0 lets the OS pick a local port; the 500 ms receive timeout bounds each try.
            using var udp = new UdpClient(new IPEndPoint(IPAddress.Any, 0)) { EnableBroadcast = true };
            udp.Client.ReceiveTimeout = 500;
            var request = Encoding.ASCII.GetBytes("Hello, Mozg!");
            byte[]? answer = null;
            // Up to ten tries of send and receive; a receive timeout throws SocketException, which
            // is swallowed so the next try can resend.
            for (var i = 0; i < 10 && answer == null; i++)
            {
                udp.Send(request, request.Length, new IPEndPoint(IPAddress.Loopback, 2011));
                try
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    answer = udp.Receive(ref from);
                }
                catch (SocketException)
                {
                }
            }
            Assert.NotNull(answer);

            var commands = new List<Command>();
            var frames = new FrameProcessor { PacketReaded = data => commands.AddRange(new CommandSerializer().ReadCommands(data.Take(data.Count - 2).ToArray())) };
            // The UDP answer holds frames in the same format as the TCP stream, so the same parser
            // reads it.
            frames.Read(new ArraySegment<byte>(answer!));
            Assert.StartsWith("LC-", Assert.Single(commands, c => c.Param.Id == "SerialNumber").Data.Item.ToString());
            // The IPAddr command must carry exactly four items.
            Assert.Equal(4, Assert.Single(commands, c => c.Param.Id == "IPAddr").Data.Items.Count);
        }

        [Fact]
        public void SamplesProcessor_OutputRateRaisedMidGroup_KeepsAveragingSamples()
        {
            var averages = new List<float>();
            // 100 Hz readings averaged to 10 Hz: groups of ten.
            var processor = new Rennodex.VirtualChromatograph.EasySep.Helpers.SamplesProcessor(10, 100, 10) { SamplesReaded = s => averages.AddRange(s) };
            // Five readings of 1 are fewer than a group of ten, so nothing is emitted yet.
            processor.WriteSamples(new float[] { 1, 1, 1, 1, 1 });

            // At 50 Hz the groups are of two readings.
            processor.SetFrequency(50);
            processor.WriteSamples(Enumerable.Repeat(2f, 100).ToArray());

            // The asserts require fifty averages in total, the first exactly 1, so the five held
            // readings of 1 are never averaged together with the 2s that follow.
            Assert.Equal(50, averages.Count);
            Assert.Equal(1f, averages[0]);
            Assert.All(averages.Skip(1), a => Assert.Equal(2f, a));
        }
    }
}
