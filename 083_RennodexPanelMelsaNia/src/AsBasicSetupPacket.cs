/*
 * Holds an autosampler's basic setup (syringe type and four depths) and maps it to and from a
 * packet body in Serialize, where each Wrapper call takes a getter used when writing and a setter
 * used when reading. The fields follow a fixed order: autosampler number, syringe type, sampling
 * depth and injection depth as single bytes, solvent depth and waste depth as 16-bit values, then
 * four skipped bytes, twelve bytes in all. SelectPacket peeks at the leading autosampler byte so a
 * caller can route an incoming body to the instance already held for that autosampler before
 * Serialize reads it.
 */
using System.Collections.Generic;
using System.Linq;
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

namespace Rennodex.Panel.MelsaNia;

public class AsBasicSetupPacket : PacketBase, IExtraIdPacket, IAutosamplerPacket
{
    public const string AutosamplerPropertyName = "Autosampler";

    private AutoSamplerNumber _autosampler;

    public const string SyringeTypePropertyName = "SyringeType";

    private SyringeType _syringeType;

    public const string SamplingDepthPropertyName = "SamplingDepth";

    private byte _samplingDepth;

    public const string InjectionDepthPropertyName = "InjectionDepth";

    private byte _injectionDepth;

    public const string SolventDepthPropertyName = "SolventDepth";

    private ushort _solventDepth;

    public const string WasteDepthPropertyName = "WasteDepth";

    private ushort _wasteDepth;

    protected override byte P => 11;
    protected override byte C => 32;

    public override void Serialize(Wrapper wrapper)
    {
        wrapper.AsByte(() => (byte)Autosampler,
            b => Autosampler = (AutoSamplerNumber)b);
        wrapper.AsByte(() => (byte)SyringeType,
            b => SyringeType = (SyringeType)b);
        wrapper.AsByte(() => SamplingDepth,
            b => SamplingDepth = b);
        wrapper.AsByte(() => InjectionDepth,
            b => InjectionDepth = b);
        wrapper.AsUInt16(() => SolventDepth,
            obj => SolventDepth = obj);
        wrapper.AsUInt16(() => WasteDepth,
            obj => WasteDepth = obj);
        wrapper.Skip(4);

        // Only a read raises the update, and only after every field is set, so listeners see a
        // complete setup; writing stays quiet.
        if (wrapper is ReaderWrapper) RaiseUpdated();
    }

    public AutoSamplerNumber Autosampler
    {
        get => _autosampler;
        set => SetProperty(ref _autosampler, value);
    }

    public SyringeType SyringeType
    {
        get => _syringeType;
        set => SetProperty(ref _syringeType, value);
    }

    public byte SamplingDepth
    {
        get => _samplingDepth;
        set => SetProperty(ref _samplingDepth, value);
    }

    public byte InjectionDepth
    {
        get => _injectionDepth;
        set => SetProperty(ref _injectionDepth, value);
    }

    public ushort SolventDepth
    {
        get => _solventDepth;
        set => SetProperty(ref _solventDepth, value);
    }

    public ushort WasteDepth
    {
        get => _wasteDepth;
        set => SetProperty(ref _wasteDepth, value);
    }

    public IPacket SelectPacket(IEnumerable<IPacket> source, Wrapper wrapper)
    {
        AutoSamplerNumber an = AutoSamplerNumber.Front;
        // Reads the first byte of the body, the same autosampler byte Serialize reads first;
        // Back(1) then steps back so Serialize starts from that byte again. FirstOrDefault yields
        // null when no held packet has that autosampler.
        wrapper.AsByte<byte>(() => 0, b => an = (AutoSamplerNumber)b);
        wrapper.Back(1);
        return source.OfType<AsBasicSetupPacket>().FirstOrDefault(p => p.Autosampler == an);
    }
}
