using System.Reflection;
using Rennodex.ModBus.Master;
using Rennodex.PowerTools.UpsClients;
using Xunit;

namespace Rennodex.Tests.Power;

/// <summary>
/// The UPS clients open their own serial port (none here: it stays closed); their answers are fed
/// to the client's parser directly (Ippon) or through its ModBus master over an RTU slave (Rucelf).
/// </summary>
public class UpsClientTests
{
    private static object Call(object target, string method, params object[] args) =>
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(target, args);

    [Fact]
    public void Ippon_ParsesTheQ1Answer()
    {
        using var ups = new IpponUpsClient("/dev/null-ups");
        var frames = new List<string>();
        var frameProcessor = new FrameProcessor
        {
            PacketReaded = s => frames.Add(System.Text.Encoding.ASCII.GetString(s.Array!, s.Offset, s.Count))
        };
        frameProcessor.Read(new ArraySegment<byte>(System.Text.Encoding.ASCII.GetBytes("(239.7 230.1 230.1 020 46.99 2.28 51.5 10000001\r")));

        Assert.True((bool)Call(ups, "ParseQ1", frames.Single()));
        Assert.True(ups.Data.UpsPresent);
        Assert.Equal(239.7, ups.Data.InputVoltage);
        Assert.Equal(46.99, ups.Data.InputFrequency);
        Assert.Equal(0.75, ups.Data.Percentage, 6);
        // Status bit 7 (first character): utility fail.
        Assert.False(ups.Data.AC);

        Assert.True((bool)Call(ups, "ParseQ1", "(239.7 230.1 230.1 020 46.99 2.28 51.5 01000001"));
        Assert.True(ups.Data.AC);

        // A spoilt status field is refused and the last state kept.
        Assert.False((bool)Call(ups, "ParseQ1", "(100.0 230.1 230.1 020 46.99 2.28 51.5 0100000X"));
        Assert.Equal(239.7, ups.Data.InputVoltage);
    }

    [Fact]
    public void Rucelf_ReadsInputsAndRegisters()
    {
        var slave = new RtuSlave { Address = 1 };
        slave.Registers[12] = 2305;
        slave.Registers[18] = 500;
        slave.Registers[55] = 873;
        slave.Inputs[82] = true;
        using var ups = new RucelfUpsClient("/dev/null-ups");
        typeof(RucelfUpsClient).GetField("_modBusMaster", BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(ups, new ModBusMaster(slave, 1));

        Assert.True((bool)Call(ups, "ReadData"));
        Assert.Equal(new byte[] { 1, 2, 0, 0, 0, 96 }, slave.Requests[0].Take(6));
        Assert.Equal(new byte[] { 1, 4, 0, 0, 0, 78 }, slave.Requests[1].Take(6));
        Assert.True(ups.Data.UpsPresent);
        Assert.False(ups.Data.AC);
        Assert.Equal(0.873, ups.Data.Percentage, 6);
        Assert.Equal(230.5, ups.Data.InputVoltage, 6);
        Assert.Equal(50.0, ups.Data.InputFrequency, 6);

        slave.Inputs[82] = false;
        Assert.True((bool)Call(ups, "ReadData"));
        Assert.True(ups.Data.AC);
    }
}
