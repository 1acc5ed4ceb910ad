/*
 * Checks two passive plugins: the terminal instrument's telemetry parameter list, and a hydrogen
 * generator that connects to a loopback TCP listener and reads one ASCII line from it. The second
 * test uses the instrument directly, with no Initialize call, and polls with SpinWait because the
 * parsed values arrive asynchronously.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Rennodex.Panel.Common;
using Xunit;
using HydrogenPlugin = Rennodex.Panel.Passive.HydrogenGeneratorUltra.Plugin;
using TerminalPlugin = Rennodex.Panel.Passive.Terminal.Plugin;

namespace Rennodex.Tests.Plugins;

public class PassivePluginTests
{
    [Fact]
    public void TerminalInstrumentListsItsTelemetryParams()
    {
        using var instrument = new TerminalPlugin().GetInstrument();

        // The ParamId of every parameter, whatever its device.
        var ids = instrument.Params.Select(p => p.Id.ParamId).ToArray();

        Assert.Contains("Time", ids);
        Assert.Contains("T1M", ids);
        Assert.Contains("T2PWM", ids);
    }

    /// <summary>
    /// A loopback device sends one working line (16 fields: stage S3, error E0, warnings W9);
    /// the instrument shows its stage and the warnings as parameters.
    /// </summary>
    [Fact]
    public void HydrogenGeneratorLineSetsStageAndWarnings()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // Read after Start, since port 0 only gets a real port once bound.
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        var instrument = new HydrogenPlugin().GetInstrument();
        try
        {
            Assert.Contains(instrument.Params, p => p.Id.ParamId == "Stage");
            instrument.Connect(new ConnectionParameters
            {
                ConnectionType = ConnectionType.Tcp,
                Address = (uint)BitConverter.ToInt32(IPAddress.Loopback.GetAddressBytes(), 0),
                Port = port
            }.Serialize());
            using var device = listener.AcceptTcpClient();
            // The line ends in CR LF, as a device line is sent.
            var line = Encoding.ASCII.GetBytes("1.25A 12.0 5.0 24.0 101.3 3600000 30 25 999 10 S3 E0 W9 50 1 102\r\n");
            device.GetStream().Write(line, 0, line.Length);

            var stage = instrument.Params.First(p => p.Id.ParamId == "Stage");
            var refill = instrument.Params.First(p => p.Id.ParamId == "Refill");
            // Stage is set before the warnings within one line.
            Assert.True(SpinWait.SpinUntil(() => Convert.ToInt32(stage.Measured) == 3 && refill.Wrong, 5000));
        }
        finally
        {
            // The instrument is not in a using block, so it is disposed here even when an
            // assertion throws.
            instrument.Dispose();
            listener.Stop();
        }
    }
}
