/*
 * Maps a solvent or waste entry (its number, a type byte and a volume) to and from a packet body
 * in Serialize: three single bytes followed by nine skipped ones. Unlike the other setup packets
 * here, it has no SelectPacket, so nothing in it routes a body to an instance by autosampler.
 */
using System;
using System.Linq;
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

namespace Rennodex.Panel.MelsaNia;

public class AsSolventWastePacketFL1092C : PacketBase
{
    public const string SolventWasteNoPropertyName = "SolventWasteNo";

    private byte _solventWasteNo;

    public const string TypePropertyName = "Type";

    private byte _type;

    public const string VolumePropertyName = "Volume";

    private double _volume;

    protected override byte P => 11;
    protected override byte C => 34;

    public override void Serialize(Wrapper wrapper)
    {
        wrapper.AsByte(() => SolventWasteNo,
            b => SolventWasteNo = b);

        wrapper.AsByte(() => Type,
            b => Type = b);

        // Volume travels in tenths in a single byte, so 5.5 goes out as 55, and only volumes from
        // 0 to 25.5 fit.
        wrapper.AsByte(() => Volume * 10,
            d => Volume = d / 10);
        wrapper.Skip(9);

        if (wrapper is ReaderWrapper) RaiseUpdated();
    }

    public byte SolventWasteNo
    {
        get => _solventWasteNo;
        set => SetProperty(ref _solventWasteNo, value);
    }

    public byte Type
    {
        get => _type;
        set => SetProperty(ref _type, value);
    }

    public double Volume
    {
        get => _volume;
        set => SetProperty(ref _volume, value);
    }
}
