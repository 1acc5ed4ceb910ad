/*
 * Holds one inlet's working mode extension and maps it to and from binary data through a Wrapper.
 * The channel number and inlet type come first. The inlet type then selects either a split layout
 * that carries the split ratio or a splitless layout that carries the septum purge settings. On a
 * read, the type byte just read drives that choice. SelectPacket peeks at the channel number to
 * find the existing packet for that channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

namespace Rennodex.Panel.MelsaNia;

/// <summary>
/// 进样口工作模式扩展
/// </summary>
internal class WorkingModeExtendPacket : PacketBase, IExtraIdPacket, IBinarySerializable
{
    public string ChannelNoPropertyName = "ChannelNo";

    private byte _channelNo;

    public string InletTypePropertyName = "InletType";

    private InletType _inletType;

    public string SplitRatioPropertyName = "SplitRatio";

    private double _splitRatio;

    public string SeptumPurgeModePropertyName = "SeptumPurgeMode";

    private SeptumPurgeMode _septumPurgeMode;

    public string PurgeTimePropertyName = "PurgeTime";

    private double _purgeTime;

    public string PurgeFlowPropertyName = "PurgeFlow";

    private double _purgeFlow;

    /// <inheritdoc />
    protected override byte P => 8;

    /// <inheritdoc />
    protected override byte C => 0x23;

    /// <inheritdoc />
    public override void Serialize(Wrapper wrapper)
    {
        wrapper.AsByte(() => ChannelNo, b => ChannelNo = b);
        wrapper.AsByte(() => (byte)InletType, b => InletType = (InletType)b);
        // Counting a UInt16 as two bytes and a UInt32 as four, both branches fill 10 bytes after
        // the type byte, so every supported type gives the same body length.
        switch (InletType)
        {
            case InletType.Split:
                // One decimal place survives, so a ratio of 25.5 goes out as 255 and reads back as
                // 255 / 10 = 25.5.
                wrapper.AsUInt16(() => SplitRatio * 10, obj => SplitRatio = (double)obj / 10);
                wrapper.Skip(8);
                break;
            case InletType.Splitless:
                wrapper.AsByte(() => (byte)SeptumPurgeMode, b => SeptumPurgeMode = (SeptumPurgeMode)b);
                wrapper.Skip(1);
                // Purge time is scaled by 60000 and purge flow by 100, so a time of 0.75 becomes
                // 45000 and a flow of 2.5 becomes 250.
                wrapper.AsUInt32(() => PurgeTime * 60000, u => PurgeTime = (double)u / 60000);
                wrapper.AsUInt32(() => PurgeFlow * 100, d => PurgeFlow = (double)d / 100);
                break;
            default:
                // Inlet types other than Split and Splitless throw, after the channel and type
                // bytes are already consumed.
                throw new ArgumentOutOfRangeException();
        }

        // RaiseUpdated runs only after a read, once the fields of the chosen layout have been set.
        if (wrapper is ReaderWrapper)
            RaiseUpdated();
    }

    /// <summary>
    /// 气路号
    /// </summary>
    public byte ChannelNo
    {
        get => _channelNo;
        set => SetProperty(ref _channelNo, value, ChannelNoPropertyName);
    }

    /// <summary>
    /// 进样口工作模式
    /// </summary>
    public InletType InletType
    {
        get => _inletType;
        set => SetProperty(ref _inletType, value, InletTypePropertyName);
    }

    /// <summary>
    /// 分流比
    /// </summary>
    public double SplitRatio
    {
        get => _splitRatio;
        set => SetProperty(ref _splitRatio, value, SplitRatioPropertyName);
    }

    /// <summary>
    /// 垫子吹扫模式(恒流/程序)
    /// </summary>
    public SeptumPurgeMode SeptumPurgeMode
    {
        get => _septumPurgeMode;
        set => SetProperty(ref _septumPurgeMode, value, SeptumPurgeModePropertyName);
    }

    /// <summary>
    /// 吹扫时间
    /// </summary>
    public double PurgeTime
    {
        get => _purgeTime;
        set => SetProperty(ref _purgeTime, value, PurgeTimePropertyName);
    }

    /// <summary>
    /// 吹扫流量
    /// </summary>
    public double PurgeFlow
    {
        get => _purgeFlow;
        set => SetProperty(ref _purgeFlow, value, PurgeFlowPropertyName);
    }

    /// <inheritdoc />
    public IPacket SelectPacket(IEnumerable<IPacket> source, Wrapper wrapper)
    {
        var channel = 0;
        // Reads the leading channel number byte, then steps back so that the chosen packet starts
        // from it.
        wrapper.AsByte(() => channel, i => channel = i);
        wrapper.Back(1);
        // Matches on the channel number only, and no match gives null.
        return source.OfType<WorkingModeExtendPacket>()
            .FirstOrDefault(p => p.ChannelNo == channel);
    }
}
