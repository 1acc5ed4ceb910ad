using System.Net;
using System.Net.Sockets;
using Rennodex.ModBus.Helpers;
using Rennodex.ModBusServer.Communication;
using Rennodex.ModBusServer.Model;
using Rennodex.ModBusServer.Model.Panel;
using Rennodex.Panel.Common;
using Xunit;
using Server = Rennodex.ModBus.Helpers.Server;

namespace Rennodex.Tests.ModBus;

/// <summary>
/// A ModBus TCP master on loopback talks to the ModBus slave over the panel's register map: a
/// holding register mapped to a panel param reads the param's value, a write sets it.
/// </summary>
public class ModBusSlaveTests : IDisposable
{
    private readonly Server _server;
    private readonly Rennodex.ModBus.ModBus _modBus;
    private readonly Param _param;
    private readonly ModBusSlave _slave;

    public ModBusSlaveTests()
    {
        var info = new ParamInfo("GC", "Temp", new DeviceInfo("GC", default, "Column oven")) { Name = "Temperature", Type = typeof(double) };
        _param = new Param("GC", 1, "Temp", info) { Assigned = 12.5 };
        _slave = new ModBusSlave();
        _slave.Cache.HoldingRegisters.Add(new ModBusPanelParam
        {
            Address = 10,
            ParamType = PanelParamType.Assigned,
            ValueType = PanelParamValueType.Float,
            Param = _param
        });
        ModBusChannel.Slave = _slave;
        var channel = new ModBusChannel(null, null);

        _server = new Server { Ip = IPAddress.Loopback, Port = FreePort() };
        _modBus = new Rennodex.ModBus.ModBus(_server);
        _modBus.OnReadHoldingRegisters += (_, e) => channel.ReadHoldingRegisters(e);
        _modBus.OnWriteMultipleRegisters += (_, e) => channel.WriteMultipleRegisters(e);
    }

    public void Dispose()
    {
        ModBusChannel.Slave = null;
        _server.Close();
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private byte[] Request(params byte[] pdu)
    {
        using var client = new TcpClient();
        client.Connect(IPAddress.Loopback, _server.Port);
        var stream = client.GetStream();
        stream.ReadTimeout = 5000;
        var frame = new byte[] { 0x00, 0x07, 0x00, 0x00, 0x00, (byte)(pdu.Length + 1), _slave.SlaveId }.Concat(pdu).ToArray();
        stream.Write(frame);
        var header = new byte[7];
        stream.ReadExactly(header);
        Assert.Equal(new byte[] { 0x00, 0x07, 0x00, 0x00 }, header.Take(4));
        var answer = new byte[(header[4] << 8 | header[5]) - 1];
        stream.ReadExactly(answer);
        return answer;
    }

    [Fact]
    public void AMasterReadsTheHoldingRegistersAParamIsMappedTo()
    {
        // Function 3, address 9, three registers: the float 12.5 (0x41480000) stands at 10 and 11,
        // low register first ("CDAB"); register 9 belongs to no param and reads zero.
        var answer = Request(0x03, 0x00, 0x09, 0x00, 0x03);

        Assert.Equal(new byte[] { 0x03, 0x06, 0x00, 0x00, 0x00, 0x00, 0x41, 0x48 }, answer);
    }

    [Fact]
    public void AMasterWritingTheRegistersSetsTheParam()
    {
        // Function 16, address 10, two registers, low register first: the float -2.0 (0xC0000000).
        var answer = Request(0x10, 0x00, 0x0A, 0x00, 0x02, 0x04, 0x00, 0x00, 0xC0, 0x00);

        Assert.Equal(new byte[] { 0x10, 0x00, 0x0A, 0x00, 0x02 }, answer);
        Assert.Equal(-2.0, Convert.ToDouble(_param.Assigned));
    }

    [Fact]
    public void AMasterWritingTheRegisterBeforeAParamLeavesTheParam()
    {
        // Function 16, address 9, one register: the param at 10 keeps its value.
        var answer = Request(0x10, 0x00, 0x09, 0x00, 0x01, 0x02, 0x12, 0x34);

        Assert.Equal(new byte[] { 0x10, 0x00, 0x09, 0x00, 0x01 }, answer);
        Assert.Equal(12.5, Convert.ToDouble(_param.Assigned));
    }

    [Fact]
    public void AStringLongerThanItsRegistersIsCutToThem()
    {
        var info = new ParamInfo("GC", "Name", new DeviceInfo("GC", default, "Column oven")) { Name = "Name", Type = typeof(string) };
        _slave.Cache.HoldingRegisters.Add(new ModBusPanelParam
        {
            Address = 12,
            ParamType = PanelParamType.Assigned,
            ValueType = PanelParamValueType.String,
            Param = new Param("GC", 1, "Name", info) { Assigned = new string('A', 40) }
        });

        // Function 3, address 12, 16 registers: the string's 15 (30 characters) and register 27,
        // which no param holds.
        var answer = Request(0x03, 0x00, 0x0C, 0x00, 0x10);

        Assert.Equal(Enumerable.Repeat((byte)'A', 30), answer.Skip(2).Take(30));
        Assert.Equal(new byte[] { 0x00, 0x00 }, answer.Skip(32));
    }

    [Fact]
    public void AFunctionTheSlaveDoesNotServeIsAnsweredWithIllegalFunction()
    {
        // Function 1 (read coils) has no handler here: exception answer 0x81, code 1.
        var answer = Request(0x01, 0x00, 0x00, 0x00, 0x08);

        Assert.Equal(new byte[] { 0x81, 0x01 }, answer);
    }

    [Fact]
    public void ASchedulerCommandWithNoExecutorIsAnsweredWithItsError()
    {
        _slave.Cache.HoldingRegisters.Add(new SchedulerCommandParam { Address = 20 });

        // Function 16, address 20, one register: command 1 (start) finds no executor, code 0x33.
        var answer = Request(0x10, 0x00, 0x14, 0x00, 0x01, 0x02, 0x00, 0x01);

        Assert.Equal(new byte[] { 0x90, 0x33 }, answer);
    }

    [Fact]
    public void AFailingRegistrationIsTriedAgainOnlyAfterTheWait()
    {
        var attempts = 0;
        var slave = new ModBusSlave { IsActive = true, RegisterFunc = _ => { Interlocked.Increment(ref attempts); throw new InvalidOperationException(); } };

        slave.Connected();
        Thread.Sleep(500);
        slave.Disconnected();

        Assert.InRange(attempts, 1, 2);
    }
}
