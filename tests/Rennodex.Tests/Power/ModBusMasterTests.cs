/*
 * Tests run ModBusMaster against RtuSlave, which records each request and answers from its
 * registers in two pieces. They check the CRC, the request frame, the byte order of registers, and
 * the error results for a spoiled CRC or another slave's answer.
 */
using Rennodex.ModBus.Master;
using Xunit;

namespace Rennodex.Tests.Power;

public class ModBusMasterTests
{
    [Fact]
    public void Crc_IsTheModBusCrcSentLowByteFirst()
    {
        // Example of the ModBus specification: read 3 holding registers from 0x006B of slave 0x11.
        byte[] request = { 0x11, 0x03, 0x00, 0x6B, 0x00, 0x03 };
        // The CRC 0x8776 goes out low byte first, as 0x76 then 0x87, so the frame with those two
        // bytes swapped fails the check.
        Assert.Equal(0x8776, Crc.CalcCrc(request));
        Assert.True(Crc.CheckCrc(new byte[] { 0x11, 0x03, 0x00, 0x6B, 0x00, 0x03, 0x76, 0x87 }));
        Assert.False(Crc.CheckCrc(new byte[] { 0x11, 0x03, 0x00, 0x6B, 0x00, 0x03, 0x87, 0x76 }));
    }

    [Fact]
    public void ReadHoldingRegisters_SendsTheRtuFrameAndReturnsTheRegisterBytes()
    {
        var slave = new RtuSlave { Address = 0x11 };
        // Register 0x6C stays zero, so the three-register read returns 02 2B, 00 00, 00 64.
        slave.Registers[0x6B] = 0x022B;
        slave.Registers[0x6D] = 0x0064;
        var master = new ModBusMaster(slave, 0x11);

        Assert.Equal(ModBusFuncResult.Ok, master.ReadHoldingRegisters(0x006B, 3, out var registers));
        Assert.Equal(new byte[] { 0x11, 0x03, 0x00, 0x6B, 0x00, 0x03, 0x76, 0x87 }, slave.Requests.Single());
        Assert.Equal(new byte[] { 0x02, 0x2B, 0x00, 0x00, 0x00, 0x64 }, registers);
    }

    [Fact]
    public void RegistersReceivedPacket_ReadsEachRegisterHighByteFirst()
    {
        // Reply of the specification example: 3 registers, 6 data bytes, then the CRC.
        var packet = new RegistersReceivedPacket(new byte[] { 0x11, 0x03, 0x06, 0x02, 0x2B, 0x00, 0x00, 0x00, 0x64, 0xC8, 0xBA });
        Assert.Equal(new ushort[] { 0x022B, 0x0000, 0x0064 }, packet.Data);
    }

    [Fact]
    public void Read_ReportsABadCrcAndAnotherSlavesAnswer()
    {
        // Flipping the last CRC byte breaks the checksum.
        var slave = new RtuSlave { Address = 1, Spoil = frame => frame[^1] ^= 0xFF };
        var master = new ModBusMaster(slave, 1);
        Assert.Equal(ModBusFuncResult.ErrorIncorrectCheckSum, master.ReadInputRegisters(0, 2, out _));

        slave.Spoil = frame =>
        {
            // The answer of slave 2, with a valid CRC.
            frame[0] = 2;
            // The CRC is recomputed after the address change, so only the wrong slave address is
            // left to reject.
            var crc = Crc.CalcCrc(frame.Take(frame.Length - 2));
            frame[^2] = (byte)crc;
            frame[^1] = (byte)(crc >> 8);
        };
        Assert.Equal(ModBusFuncResult.ErrorNotExpectedResponse, master.ReadInputRegisters(0, 2, out var registers));
        Assert.Null(registers);
    }
}
