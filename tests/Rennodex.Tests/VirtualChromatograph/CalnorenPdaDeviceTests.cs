using System.Net;
using System.Net.Sockets;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.CommonPM3;
using Rennodex.VirtualChromatograph;
using Rennodex.VirtualChromatograph.Common;
using Rennodex.VirtualChromatograph.Wrappers;
using Xunit;

namespace Rennodex.Tests.VirtualChromatograph
{
    public class CalnorenPdaDeviceTests
    {
        private const string PdaId = "OKFHPLCPhotoDiodeArrayDetector";

        /// <summary>
        /// The PDA device plugin, found by the plugin manager, joins the virtual chromatograph: a
        /// system status frame (code 0x26) from the detector, read in several pieces, reaches the PM3
        /// client as the lamp's measured use time.
        /// </summary>
        [Fact]
        public void PdaPlugin_FoundByPluginManager_PassesDetectorStatusToPm3()
        {
            Assert.Contains(DevicePluginManager.Instance.Plugins, p => p.Id == PdaId);

            var detector = new TcpListener(IPAddress.Loopback, 0);
            detector.Start();
            var lc = new LC();
            var wrapper = new LcDeviceWrapper { Id = PdaId, Ip = "127.0.0.1", ConnectionIpPort = ((IPEndPoint)detector.LocalEndpoint).Port };
            lc.LcDevices.Add(wrapper);
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            lc.ServerPm3.Ip = IPAddress.Loopback;
            lc.ServerPm3.Port = ((IPEndPoint)server.LocalEndpoint).Port;
            server.Stop();
            lc.ServerPm3.Open();
            try
            {
                using var pm3 = new TcpClient();
                pm3.Connect(IPAddress.Loopback, lc.ServerPm3.Port);
                pm3.ReceiveTimeout = 200;
                var commands = new List<Command>();
                var frames = new FrameProcessor { PacketReaded = data => commands.AddRange(new CommandSerializer().ReadCommands(data.Take(data.Count - 2).ToArray())) };

                // The host opens the device connections.
                wrapper.Connection.Open();
                using var device = HeldConnection(detector, wrapper);
                var frame = new byte[824];
                BitConverter.GetBytes(0x26u).CopyTo(frame, 0);
                BitConverter.GetBytes(1234f).CopyTo(frame, 24);
                // The frame comes in pieces, as a stream may hand it over: the host finishes it over several reads.
                foreach (var piece in frame.Chunk(300))
                {
                    device.GetStream().Write(piece);
                    Thread.Sleep(50);
                }

                var buffer = new byte[65536];
                var until = DateTime.UtcNow.AddSeconds(10);
                Command useTime = null;
                while (useTime == null && DateTime.UtcNow < until)
                {
                    try
                    {
                        var n = pm3.GetStream().Read(buffer, 0, buffer.Length);
                        frames.Read(new ArraySegment<byte>(buffer, 0, n));
                    }
                    catch (IOException)
                    {
                    }
                    useTime = commands.FirstOrDefault(c => c.Device.Id == PdaId && c.Param.Id.EndsWith("DeuteriumLampUseTime") && c.Param.Type == ParamType.Measured
                        && Convert.ToInt32(c.Data.Item) == 1234);
                }
                Assert.True(useTime != null, string.Join(" ", commands.Where(c => c.Device.Id == PdaId).Select(c => $"{c.Param.Id}{(char)c.Param.Type}{c.Data.Item}")));
            }
            finally
            {
                wrapper.Connection.Close();
                lc.ServerPm3.Close();
                lc.Dispose();
                detector.Stop();
            }
        }

        /// <summary>
        /// The detector's end of the connection the host holds. A connect the host gave up (one slow
        /// to complete, as under load) stays queued at the detector ahead of it.
        /// </summary>
        private static TcpClient HeldConnection(TcpListener detector, LcDeviceWrapper wrapper)
        {
            var until = DateTime.UtcNow.AddSeconds(10);
            while (!wrapper.Connection.IsConnected && DateTime.UtcNow < until)
            {
                Thread.Sleep(10);
            }
            var device = detector.AcceptTcpClient();
            while (detector.Pending())
            {
                device.Dispose();
                device = detector.AcceptTcpClient();
            }
            return device;
        }
    }
}
