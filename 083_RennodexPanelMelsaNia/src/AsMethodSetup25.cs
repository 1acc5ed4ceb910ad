/*
 * Holds the air-gap part of an autosampler method. Serialize lays out the sampler number, the
 * method number and four air-gap volumes in a 12-byte body. SelectPacket peeks at the sampler byte
 * so that each sampler keeps its own instance. Volumes travel as 16-bit integers in tenths of a
 * microlitre, which is why the public values are doubles.
 */
using System.Linq;
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

namespace Rennodex.Panel.MelsaNia;

/// <summary>
///     AS 方法设定(1)
/// </summary>
public class AsMethodSetup25 : PacketBase, IExtraIdPacket, IAutosamplerPacket
{
    public const string AutoSamplerPropertyName = nameof(Autosampler);
    AutoSamplerNumber _autoSampler;

    public const string MethodNumberPropertyName = nameof(MethodNumber);
    byte _methodNumber;

    public const string AirgapVolumePropertyName = nameof(AirgapVolume);
    double _airgapVolume;

    public const string L1AirgapVolumePropertyName = nameof(L1AirgapVolume);
    double _l1AirgapVolume;

    public const string L2AirgapVolumePropertyName = nameof(L2AirgapVolume);
    double _l2AirgapVolume;

    public const string L3AirgapVolumePropertyName = nameof(L3AirgapVolume);
    double _l3AirgapVolume;

    protected override byte P => 0x0B;

    protected override byte C => 0x25;

    public override void Serialize(Wrapper wrapper)
    {
        wrapper.AsByte(() => (byte) Autosampler, b => Autosampler = (AutoSamplerNumber) b);
        wrapper.AsByte(() => MethodNumber, b => MethodNumber = b);
        // Scaled by 10 for the wire: 2.5 uL goes out as 25, and a received value is divided by 10.
        // The body adds up to 12 bytes: 1 + 1 + 4×2, plus 2 skipped bytes.
        wrapper.AsUInt16(() => AirgapVolume * 10, b => AirgapVolume = b / 10);
        wrapper.AsUInt16(() => L1AirgapVolume * 10, b => L1AirgapVolume = b / 10);
        wrapper.AsUInt16(() => L2AirgapVolume * 10, b => L2AirgapVolume = b / 10);
        wrapper.AsUInt16(() => L3AirgapVolume * 10, b => L3AirgapVolume = b / 10);
        // Two trailing padding bytes close the body.
        wrapper.Skip(2);

        if (wrapper is ReaderWrapper) RaiseUpdated();
    }

    /// <summary>
    ///     自动进样器编号
    /// </summary>
    public AutoSamplerNumber Autosampler
    {
        get { return _autoSampler; }
        set => SetProperty(ref _autoSampler, value);
    }

    /// <summary>
    ///     分析方法编号
    /// </summary>
    public byte MethodNumber
    {
        get { return _methodNumber; }
        set => SetProperty(ref _methodNumber, value);
    }

    /// <summary>
    ///     气隙体积(uL)
    /// </summary>
    public double AirgapVolume
    {
        get { return _airgapVolume; }
        set => SetProperty(ref _airgapVolume, value);
    }

    /// <summary>
    ///     气隙 L1 体积(uL)
    /// </summary>
    public double L1AirgapVolume
    {
        get { return _l1AirgapVolume; }
        set => SetProperty(ref _l1AirgapVolume, value);
    }

    /// <summary>
    ///     气隙 L2 体积(uL)
    /// </summary>
    public double L2AirgapVolume
    {
        get { return _l2AirgapVolume; }
        set => SetProperty(ref _l2AirgapVolume, value);
    }

    /// <summary>
    ///     L3 体积(uL)
    /// </summary>
    public double L3AirgapVolume
    {
        get { return _l3AirgapVolume; }
        set => SetProperty(ref _l3AirgapVolume, value);
    }

    public IPacket SelectPacket(System.Collections.Generic.IEnumerable<IPacket> source, Wrapper wrapper)
    {
        var number = AutoSamplerNumber.Front;
        // Peeks at the first body byte, the sampler number. Back(1) then rewinds, so Serialize on
        // the chosen packet starts on that byte again. No match gives null.
        wrapper.AsByte(() => 0, b => number = (AutoSamplerNumber) b);
        wrapper.Back(1);

        return source.OfType<AsMethodSetup25>()
            .FirstOrDefault(p => p.Autosampler == number);
    }
}
