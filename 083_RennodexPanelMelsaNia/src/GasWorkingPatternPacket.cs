/*
 * Holds the working mode and flow settings of one gas path and maps them to and from binary data
 * through a Wrapper. The first byte is the channel, and Serialize switches on it to choose one of
 * four layouts: inlet, detector, auxiliary EPC and the NAInlet group. Only the properties of that
 * group travel, and the rest keep their values. On a read the channel is set from the stream
 * before the switch, so the incoming byte decides the layout. SelectPacket peeks at that same
 * channel byte to find the existing packet for the channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

namespace Rennodex.Panel.MelsaNia;

/// <summary>
/// 气体工作模式与气路特征
/// </summary>
internal class GasWorkingPatternPacket : PacketBase, IExtraIdPacket, IBinarySerializable
{
    /// <summary>
    /// Each setter passes its matching name to SetProperty together with its backing field.
    /// </summary>
    public const string GasChannelPropertyName = "GasChannel";

    private GasChannelEx _gasChannel;

    public string GasTypePropertyName = "GasType";

    private MakeupGasType _gasType;

    public const string MakeupGasFlowPropertyName = "MakeupGasFlow";

    private double _makeupGasFlow;

    public const string H2FlowPropertyName = "H2Flow";

    private double _h2Flow;

    public const string AirFlowPropertyName = "AirFlow";

    private double _airFlow;

    public const string GasModePropertyName = "GasMode";

    private GasMode _gasMode;

    public const string UseProgramPropertyName = "UseProgram";

    private bool _useProgram;

    public const string AnalyzeColumnPropertyName = "AnalyzeColumn";

    private double _analyzeColumn;

    public string PreColumnPropertyName = "PreColumn";

    private double _preColumn;

    public string GasSaverPropertyName = "GasSaver";

    private bool _gasSaver;

    public string PFSPropertyName = "PFS";

    private double _pfs;

    public string GasSaverFlowPropertyName = "GasSaverFlow";

    private double _gasSaverFlow;

    public string GasSaverTimePropertyName = "GasSaverTime";

    private double _gasSaverTime;

    public string SeptumPurgeFlowPropertyName = "SeptumPurgeFlow";

    private double _septumPurgeFlow;

    /// <inheritdoc />
    protected override byte P => 8;

    /// <inheritdoc />
    protected override byte C => 0x20;

    /// <inheritdoc />
    public override void Serialize(Wrapper wrapper)
    {
        // The channel comes first on the wire, so SelectPacket can read it at the current position
        // and the switch below can rely on it.
        wrapper.AsByte(() => (byte)GasChannel, b => GasChannel = (GasChannelEx)b);
        // Counting a UInt16 as two bytes, every branch covers 11 bytes after the channel byte, so
        // every channel gives a body of the same length. A new field in one branch has to take the
        // place of skipped bytes to keep that length.
        switch (GasChannel)
        {
            case GasChannelEx.InletColumn1:
            case GasChannelEx.InletColumn2:
            case GasChannelEx.InletColumn3:
                wrapper.AsByte(() => (byte)GasType, b => GasType = (MakeupGasType)b);
                wrapper.AsByte(() => (byte)GasMode, b => GasMode = (GasMode)b);
                // Written as 1 or 0, and on reading any nonzero byte sets GasSaver.
                wrapper.AsByte(() => GasSaver ? 1 : 0, i => GasSaver = i > 0);
                // Flows here are scaled by 100, so a PFS of 12.5 goes out as 1250.
                wrapper.AsUInt16(() => PFS * 100, d => PFS = d / 100);
                wrapper.AsUInt16(() => GasSaverFlow * 100, d => GasSaverFlow = d / 100);
                // The switching time is scaled by 60 instead, so 1.5 goes out as 90.
                wrapper.AsUInt16(() => GasSaverTime * 60, obj => GasSaverTime = obj / 60);
                wrapper.AsUInt16(() => SeptumPurgeFlow * 100, d => SeptumPurgeFlow = d / 100);
                break;
            case GasChannelEx.Detector1:
            case GasChannelEx.Detector2:
            case GasChannelEx.Detector3:
                wrapper.AsByte(() => (byte)GasType, b => GasType = (MakeupGasType)b);
                // Detector data has two skipped bytes after the gas type, then the three flows,
                // then two more skipped bytes.
                wrapper.Skip(2);
                wrapper.AsUInt16(() => MakeupGasFlow * 100, d => MakeupGasFlow = d / 100);
                wrapper.AsUInt16(() => H2Flow * 100, d => H2Flow = d / 100);
                wrapper.AsUInt16(() => AirFlow * 100, d => AirFlow = d / 100);
                wrapper.Skip(2);
                break;
            case GasChannelEx.AuxEPC1:
            case GasChannelEx.AuxEPC2:
            case GasChannelEx.AuxEPC3:
            case GasChannelEx.AuxEPC4:
                wrapper.AsByte(() => (byte)GasType, b => GasType = (MakeupGasType)b);
                // Packs two flags into one byte: the first array element says whether GasMode is
                // Flow, and the second carries UseProgram. The remaining six are always written as
                // false.
                wrapper.AsByte(() => new[]
                {
                    GasMode == GasMode.Flow,
                    UseProgram,
                    false,
                    false,
                    false,
                    false,
                    false,
                    false
                }.ToByte(), b =>
                {
                    var array = b.ToBoolArray();
                    // On reading, a set first flag becomes GasMode value 1 and a clear one becomes
                    // 0, so this byte carries only whether the mode is Flow.
                    GasMode = (GasMode)(array[0] ? 1 : 0);
                    UseProgram = array[1];
                });
                // One skipped byte comes next, then the two column values scaled by 100, then four
                // skipped bytes that fill out the fixed length.
                wrapper.Skip(1);
                wrapper.AsUInt16(() => AnalyzeColumn * 100, d => AnalyzeColumn = d / 100);
                wrapper.AsUInt16(() => PreColumn * 100, d => PreColumn = d / 100);
                wrapper.Skip(4);
                break;
            case GasChannelEx.NAInletColumn1:
            case GasChannelEx.NAInletColumn2:
            case GasChannelEx.NAInletColumn3:
                wrapper.AsByte(() => (byte)GasType, b => GasType = (MakeupGasType)b);
                wrapper.AsByte(() => (byte)GasMode, b => GasMode = (GasMode)b);
                // Only gas type, mode and PFS are carried for these channels, and the byte after
                // the mode and the last six bytes are skipped.
                wrapper.Skip(1);
                wrapper.AsUInt16(() => PFS * 100, d => PFS = d / 100);
                wrapper.Skip(6);
                break;
            default:
                // Any other channel value throws, after the channel byte is already consumed and,
                // on a read, after GasChannel is already set.
                throw new ArgumentOutOfRangeException();
        }

        // RaiseUpdated runs only after a read, once every field of the chosen layout has been set.
        if (wrapper is ReaderWrapper)
            RaiseUpdated();
    }

    /// <summary>
    /// 气路/气体通道
    /// </summary>
    public GasChannelEx GasChannel
    {
        get => _gasChannel;
        set => SetProperty(ref _gasChannel, value, GasChannelPropertyName);
    }

    /// <summary>
    /// 气体种类
    /// </summary>
    public MakeupGasType GasType
    {
        get => _gasType;
        set => SetProperty(ref _gasType, value, GasTypePropertyName);
    }

    /// <summary>
    /// [检测器]原流量
    /// </summary>
    public double MakeupGasFlow
    {
        get => _makeupGasFlow;
        set => SetProperty(ref _makeupGasFlow, value, MakeupGasFlowPropertyName);
    }

    /// <summary>
    /// [检测器]氢气流量
    /// </summary>
    public double H2Flow
    {
        get => _h2Flow;
        set => SetProperty(ref _h2Flow, value, H2FlowPropertyName);
    }

    /// <summary>
    /// [检测器]空气流量
    /// </summary>
    public double AirFlow
    {
        get => _airFlow;
        set => SetProperty(ref _airFlow, value, AirFlowPropertyName);
    }

    /// <summary>
    /// 工作模式(气体压力/流量)
    /// </summary>
    public GasMode GasMode
    {
        get => _gasMode;
        set => SetProperty(ref _gasMode, value, GasModePropertyName);
    }

    /// <summary>
    /// [辅助EPC]使用程序
    /// </summary>
    public bool UseProgram
    {
        get => _useProgram;
        set => SetProperty(ref _useProgram, value, UseProgramPropertyName);
    }

    /// <summary>
    /// [辅助EPC]分析柱流量 /kPa
    /// </summary>
    public double AnalyzeColumn
    {
        get => _analyzeColumn;
        set => SetProperty(ref _analyzeColumn, value, AnalyzeColumnPropertyName);
    }

    /// <summary>
    /// [辅助EPC]前柱流量 /kPa
    /// </summary>
    public double PreColumn
    {
        get => _preColumn;
        set => SetProperty(ref _preColumn, value, PreColumnPropertyName);
    }

    /// <summary>
    /// [进样口]尾吹气节省器
    /// </summary>
    public bool GasSaver
    {
        get => _gasSaver;
        set => SetProperty(ref _gasSaver, value, GasSaverPropertyName);
    }

    /// <summary>
    /// [进样口&不分流进样口]压力控制模式 /kpa
    /// </summary>
    public double PFS
    {
        get => _pfs;
        set => SetProperty(ref _pfs, value, PFSPropertyName);
    }

    /// <summary>
    /// [进样口]尾吹气节省器流量滤值 /ml/min
    /// </summary>
    public double GasSaverFlow
    {
        get => _gasSaverFlow;
        set => SetProperty(ref _gasSaverFlow, value, GasSaverFlowPropertyName);
    }

    /// <summary>
    /// [进样口]尾吹气节省器切换时间 /min
    /// </summary>
    public double GasSaverTime
    {
        get => _gasSaverTime;
        set => SetProperty(ref _gasSaverTime, value, GasSaverTimePropertyName);
    }

    /// <summary>
    /// [进样口]垫子吹扫流量 /ml/min
    /// </summary>
    public double SeptumPurgeFlow
    {
        get => _septumPurgeFlow;
        set => SetProperty(ref _septumPurgeFlow, value, SeptumPurgeFlowPropertyName);
    }

    /// <inheritdoc />
    public IPacket SelectPacket(IEnumerable<IPacket> source, Wrapper wrapper)
    {
        // The byte read next replaces this start value.
        var gasChannel = GasChannelEx.AuxEPC1;
        wrapper.AsByte(() => gasChannel, channel => gasChannel = channel);
        // Steps back over the peeked byte so that the chosen packet reads the channel again
        // itself.
        wrapper.Back(1);
        // Returns the first packet for that channel, or null when there is none yet.
        return source.OfType<GasWorkingPatternPacket>()
            .FirstOrDefault(s => s.GasChannel == gasChannel);
    }
}
