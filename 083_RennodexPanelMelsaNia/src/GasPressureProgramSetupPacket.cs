/*
 * Carries one gas channel's pressure program step and maps it to and from binary data through a
 * Wrapper. Serialize fixes the field order and the integer scaling, and calls RaiseUpdated after a
 * read. SelectPacket and IsEqualsWith both identify a packet by its gas channel alone.
 */
using System.Collections.Generic;
using System.Linq;
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

namespace Rennodex.Panel.MelsaNia;

internal class GasPressureProgramSetupPacket : PacketBase, IExtraIdPacket, IBinarySerializable
{
    public string SerialNoPropertyName = "SerialNo";

    private byte _serialNo;

    public string GasChannelPropertyName = "GasChannel";

    private GasChannel _gasChannel;

    public string PressureRatePropertyName = "PressureRate";

    private double _pressureRate;

    public string TargetPressurePropertyName = "TargetPressure";

    private double _targetPressure;

    public string HoldTimePropertyName = "HoldTime";

    private double _holdTime;

    /// <inheritdoc />
    protected override byte P => 0;

    /// <inheritdoc />
    protected override byte C => 0x23;

    /// <inheritdoc />
    public override void Serialize(Wrapper wrapper)
    {
        // This call order is the wire order in both directions, and the channel must stay second
        // because SelectPacket reads it from there.
        wrapper.AsByte(() => SerialNo, b => SerialNo = b);
        wrapper.AsByte(() => (byte)GasChannel, b => GasChannel = (GasChannel)b);
        // Scaled by 100 into 16 bits, so 1.25 goes out as 125 and reads back as 125 / 100 = 1.25.
        wrapper.AsUInt16(() => PressureRate * 100, d => PressureRate = (double)d / 100);
        wrapper.AsUInt32(() => TargetPressure * 100, d => TargetPressure = (double)d / 100);
        // Scaled by 60000, so 2.5 becomes 150000, and 150000 / 60000 gives 2.5 back.
        wrapper.AsUInt32(() => HoldTime * 60000, u => HoldTime = (double)u / 60000);

        if (wrapper is ReaderWrapper)
            RaiseUpdated();
    }

    /// <summary>
    /// 序号
    /// </summary>
    public byte SerialNo
    {
        get => _serialNo;
        set => SetProperty(ref _serialNo, value, SerialNoPropertyName);
    }

    /// <summary>
    /// 气体通道
    /// </summary>
    public GasChannel GasChannel
    {
        get => _gasChannel;
        set => SetProperty(ref _gasChannel, value, GasChannelPropertyName);
    }

    /// <summary>
    /// 压力斜率
    /// </summary>
    public double PressureRate
    {
        get => _pressureRate;
        set => SetProperty(ref _pressureRate, value, PressureRatePropertyName);
    }

    /// <summary>
    /// 目标压力
    /// </summary>
    public double TargetPressure
    {
        get => _targetPressure;
        set => SetProperty(ref _targetPressure, value, TargetPressurePropertyName);
    }

    /// <summary>
    /// 保持时间
    /// </summary>
    public double HoldTime
    {
        get => _holdTime;
        set => SetProperty(ref _holdTime, value, HoldTimePropertyName);
    }

    /// <inheritdoc />
    public IPacket SelectPacket(IEnumerable<IPacket> source, Wrapper wrapper)
    {
        // Skips the serial number byte so that the channel byte is read next.
        wrapper.Skip(1);
        var channel = GasChannel.AuxEPC1;
        wrapper.AsByte(() => (byte)channel, b => channel = (GasChannel)b);
        // Rewinds both consumed bytes so that the chosen packet deserializes from the start.
        wrapper.Back(2);
        // The first packet with the same channel wins, whatever its serial number, and no match
        // gives null.
        return source.OfType<GasPressureProgramSetupPacket>()
            .FirstOrDefault(p => p.GasChannel == channel);
    }

    public bool IsEqualsWith(IPacket packet)
    {
        return packet is GasPressureProgramSetupPacket posp &&
               posp.GasChannel == GasChannel;
    }
}
