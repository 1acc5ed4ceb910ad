/*
 * Tests the pyrolytic evaporator plugin over FakePeripheralCommunication: which byte streams it
 * claims, what it sends when its stage runs and its channel starts, and how it parses state frames
 * that arrive split across reads.
 */
using Rennodex.Panel.Peripheral.Common;
using Rennodex.Periphery.Connection;
using Rennodex.Periphery.PyrolyticEvaporator;
using Xunit;

namespace Rennodex.Tests.Periphery;

public class PyrolyticEvaporatorTests
{
    private static byte[] Frame(params byte[] payload) => payload.WrapCadrByCrc();

    /// <summary>
    /// Single throws unless the frame unwraps to exactly one payload.
    /// </summary>
    private static byte[] Payload(byte[] frame) => frame.GetCadrs().Single();

    [Fact]
    public void CheckSupport_ClaimsOnlyTheEvaporatorsAnswerFrame()
    {
        var plugin = new Plugin();
        // A stray 0x55 byte before a wrapped 02 13 frame is accepted, but the same bytes without
        // the CRC wrapping, or a frame with 0x0D instead, are not.
        Assert.True(plugin.CheckSupport(new byte[] { 0x55 }.Concat(Frame(0x02, 0x13)).ToArray()));
        Assert.False(plugin.CheckSupport(Frame(0x02, 0x0D)));
        Assert.False(plugin.CheckSupport(new byte[] { 0x02, 0x13 }));
        Assert.IsType<Plugin>(PeripheralPluginManager.Instance[Plugin.ID]);
    }

    [Fact]
    public void Execute_SendsTheMethodFrame_ThenStartsTheChannel_AndChannelStartSendsStart()
    {
        var comm = new FakePeripheralCommunication();
        var plugin = new Plugin();
        var device = (PEDevice)plugin.GetPeripheralDevice(comm, "pe");
        var settings = (PESettings)plugin.GetPeripheralSettings(device);
        var method = device.Methods[0];
        method.TDIsotherm = new List<double> { 250, 2, 5 };
        method.CoolingDeviceIsotherm = new List<double> { -20, 1, 0 };
        method.TDMode = 1;
        settings.ModeState = method.Id;
        settings.AnalysisState = ((int)PESampleType.Solid).ToString();
        settings.StartChannel = 1;

        var result = device.Execute(device.GetStages(settings).Single());

        Assert.Equal(PeripheralExecutionResult.Normal, result.Result);
        Assert.Equal(new[] { 1 }, comm.StartedChannels);
        var sent = Payload(Assert.Single(comm.Sent));
        Assert.Equal(0x04, sent[0]);
        // Values are sent as int16 scaled by ten: 250 becomes 2500 right after the command byte
        // 0x04, and -20 becomes -200 fifteen shorts later at byte 31; byte 59 holds TDMode 1.
        Assert.Equal(2500, BitConverter.ToInt16(sent, 1));
        Assert.Equal(-200, BitConverter.ToInt16(sent, 1 + 15 * 2));
        Assert.Equal(1, sent[1 + 29 * 2]);

        device.InformEvent(GCEvents.ChannelStart, 1);
        // The ChannelStart event for channel 1 produces the second frame, with payload 03 01.
        Assert.Equal(new byte[] { 0x03, 0x01 }, Payload(comm.Sent[1]));
    }

    [Fact]
    public void StateFrames_AreParsedIntoState()
    {
        var comm = new FakePeripheralCommunication();
        var device = (PEDevice)new Plugin().GetPeripheralDevice(comm, "pe");
        var parameters = new byte[22];
        parameters[0] = 0x03;
        parameters[1] = 2;
        BitConverter.GetBytes((short)2535).CopyTo(parameters, 3);
        BitConverter.GetBytes((short)-105).CopyTo(parameters, 9);
        var frame = Frame(parameters);

        // The frame is delivered in two pieces, cut after five bytes, so the device has to join
        // them before parsing.
        comm.Receive(frame.Take(5).ToArray());
        comm.Receive(frame.Skip(5).ToArray());
        comm.Receive(Frame(0x01, 0x00, 1, 2, 3, 4));

        Assert.Equal(2, device.State.DeviceType);
        // Both temperatures are int16 values divided by ten: 2535 at byte 3 gives 253.5, and -105
        // at byte 9 gives -10.5.
        Assert.Equal(253.5, device.State.CoolingDeviceTemperature);
        Assert.Equal(-10.5, device.State.TDTemperature);
        Assert.Equal("1.2.3.4", device.State.Version);
    }
}
