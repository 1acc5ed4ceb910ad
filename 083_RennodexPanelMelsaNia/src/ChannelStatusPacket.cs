/*
 * Carries one channel's status as a twelve-byte body: channel number, status code, two plain
 * bytes, then two 32-bit counters, in the order Serialize visits them. After a read it raises
 * Updated. SelectPacket and IsEqualsWith match instances by channel number.
 */
using System.Collections.Generic;
using System.Linq;

using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

namespace Rennodex.Panel.MelsaNia;

internal class ChannelStatusPacket : PacketBase, IExtraIdPacket
{
    public string ChannelNumberPropertyName = nameof(ChannelNumber);

    public string StatusPropertyName = nameof(Status);

    public string B2PropertyName = nameof(B2);

    public string B3PropertyName = nameof(B3);

    public string RunningTimePropertyName = nameof(RunningTime);

    public string TotalRunningTimePropertyName = nameof(TotalRunningTime);


    protected override byte M => 0x72;

    protected override byte P => 0x00;

    protected override byte C => 0x41;

    public override void Serialize(Wrapper wrapper)
    {
        wrapper.AsByte(() => ChannelNumber,
                       b => ChannelNumber = b);

        wrapper.AsByte(() => (byte)Status,
                       b => Status = (ChannelStatus)b);

        // B2 and B3 sit at byte positions 2 and 3 and pass through unchanged.
        wrapper.AsByte(() => B2,
                       b => B2 = b);


        wrapper.AsByte(() => B3,
                       b => B3 = b);

        // The two 4-byte counters fill positions 4–7 and 8–11.
        wrapper.AsUInt32(() => RunningTime,
                         u => RunningTime = u);

        wrapper.AsUInt32(() => TotalRunningTime,
                         u => TotalRunningTime = u);

        if (wrapper is ReaderWrapper)
            RaiseUpdated();
    }

    public byte ChannelNumber
    {
        get => _channelNumber;
        set => SetProperty(ref _channelNumber, value, ChannelNumberPropertyName);
    }

    public ChannelStatus Status
    {
        get => _status;
        set => SetProperty(ref _status, value, StatusPropertyName);
    }

    public byte B2
    {
        get => _b2;
        set => SetProperty(ref _b2, value, B2PropertyName);
    }

    public byte B3
    {
        get => _b3;
        set => SetProperty(ref _b3, value, B3PropertyName);
    }


    public uint RunningTime
    {
        get => _runningTime;
        set => SetProperty(ref _runningTime, value, RunningTimePropertyName);
    }

    public uint TotalRunningTime
    {
        get => _totalRunningTime;
        set => SetProperty(ref _totalRunningTime, value, TotalRunningTimePropertyName);
    }


    private byte _channelNumber;

    private ChannelStatus _status;

    private byte _b2;

    private byte _b3;

    private uint _runningTime;

    private uint _totalRunningTime;

    /// <summary>
    /// Peeks at the first body byte and steps back one so the selected packet re-reads it. Unlike
    /// the configuration packet, the byte is compared whole, so a channel byte of 6 matches only
    /// ChannelNumber 6.
    /// </summary>
    public IPacket? SelectPacket(IEnumerable<IPacket> source, Wrapper wrapper)
    {
        byte channel = 0;

        wrapper.AsByte(() => channel, b => channel = b);

        wrapper.Back(1);

        return source.OfType<ChannelStatusPacket>().FirstOrDefault(p => p.ChannelNumber == channel);
    }

    /// <summary>
    /// Two status packets match when their channel numbers agree; status and counters are not
    /// compared.
    /// </summary>
    public bool IsEqualsWith(IPacket packet) => packet is ChannelStatusPacket channel && channel.ChannelNumber == ChannelNumber;
}
