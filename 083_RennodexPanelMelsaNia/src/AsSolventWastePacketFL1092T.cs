/*
 * Maps one autosampler's solvent or waste volume to and from a packet body: autosampler byte,
 * solvent-waste number, a placeholder byte, the volume in tenths, then eight skipped bytes.
 * SelectPacket picks the held instance for the autosampler named in the body's first byte, then
 * steps back so Serialize reads from the start.
 */
using System.Collections.Generic;
using System.Linq;
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

namespace Rennodex.Panel.MelsaNia;

public class AsSolventWastePacketFL1092T : PacketBase, IExtraIdPacket, IAutosamplerPacket
{
    public const string AutosamplerPropertyName = "Autosampler";

    private AutoSamplerNumber _autosampler;

    public const string SolventWasteNoPropertyName = "SolventWasteNo";

    private SolventWasteNo _solventWasteNo;

    public const string SolventWasteVolumePropertyName = "SolventWasteVolume";

    private double _solventWasteVolume;

    protected override byte P => 11;
    protected override byte C => 33;

    public override void Serialize(Wrapper wrapper)
    {
        wrapper.AsByte(() => (byte)Autosampler,
            b => Autosampler = (AutoSamplerNumber)b);

        wrapper.AsByte(() => (byte)SolventWasteNo,
            b => SolventWasteNo = (SolventWasteNo)b);

        // This byte is always written as 0 and its read value is dropped; it keeps the volume at
        // the fourth position.
        wrapper.AsByte(() => 0,
            b => { });

        // A volume of 3.2 goes out as 32, and the read side divides the byte by ten.
        wrapper.AsByte(() => SolventWasteVolume * 10,
            d => SolventWasteVolume = d / 10);
        wrapper.Skip(8);

        if (wrapper is ReaderWrapper) RaiseUpdated();
    }

    public AutoSamplerNumber Autosampler
    {
        get => _autosampler;
        set => SetProperty(ref _autosampler, value);
    }

    public SolventWasteNo SolventWasteNo
    {
        get => _solventWasteNo;
        set => SetProperty(ref _solventWasteNo, value);
    }

    public double SolventWasteVolume
    {
        get => _solventWasteVolume;
        set => SetProperty(ref _solventWasteVolume, value);
    }

    public IPacket SelectPacket(IEnumerable<IPacket> source, Wrapper wrapper)
    {
        AutoSamplerNumber an = AutoSamplerNumber.Front;
        wrapper.AsByte<byte>(() => 0, b => an = (AutoSamplerNumber)b);
        wrapper.Back(1);
        return source.OfType<AsSolventWastePacketFL1092T>().FirstOrDefault(p => p.Autosampler == an);
    }
}
