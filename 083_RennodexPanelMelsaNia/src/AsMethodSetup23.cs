/*
 * Holds one autosampler method's wash and plunger settings and converts them to and from a packet
 * body in Serialize, where each Wrapper call takes a getter for writing and a setter for reading.
 * Every field is one byte, in this order: autosampler, method number, solvent A prewashes,
 * postwashes and wash volume, the same three for solvent B, sample washes and wash volume, then
 * plunger times and volume, twelve bytes with none skipped. SelectPacket keys its lookup only on
 * the autosampler byte, so the method number plays no part in choosing an instance.
 */
using System.Collections.Generic;
using System.Linq;
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

namespace Rennodex.Panel.MelsaNia;

public class AsMethodSetup23 : PacketBase, IExtraIdPacket, IAutosamplerPacket
{
    public const string AutoSamplerPropertyName = "Autosampler";

    private AutoSamplerNumber _autoSampler;

    public const string MethodNumberPropertyName = "MethodNumber";

    private byte _methodNumber;

    public const string SolventAPrewashesPropertyName = "SolventAPrewashes";

    private byte _solventAPrewashes;

    public const string SolventAPostwashesPropertyName = "SolventAPostwashes";

    private byte _solventAPostwashes;

    public const string SolventAWashVolumePropertyName = "SolventAWashVolume";

    private byte _solventAWashVolume;

    public const string SolventBPrewashesPropertyName = "SolventBPrewashes";

    private byte _solventBPrewashes;

    public const string SolventBPostwashesPropertyName = "SolventBPostwashes";

    private byte _solventBPostwashes;

    public const string SolventBWashVolumePropertyName = "SolventBWashVolume";

    private byte _solventBWashVolume;

    public const string SampleWashesPropertyName = "SampleWashes";

    private byte _sampleWashes;

    public const string SampleWashVolumePropertyName = "SampleWashVolume";

    private byte _sampleWashVolume;

    public const string PlungerTimesPropertyName = "PlungerTimes";

    private byte _plungerTimes;

    public const string PlungerVolumePropertyName = "PlungerVolume";

    private byte _plungerVolume;

    protected override byte P => 11;
    /// <summary>
    /// P is the same 11 as in the other packets here; C is 35, distinct from the 32, 33, 34 and 36
    /// used by the basic setup, the two solvent-waste packets and the second method packet.
    /// </summary>
    protected override byte C => 35;

    public override void Serialize(Wrapper wrapper)
    {
        // The autosampler byte has to stay first because SelectPacket reads the first byte of the
        // body as the autosampler number.
        wrapper.AsByte(() => (byte)Autosampler,
            b => Autosampler = (AutoSamplerNumber)b);
        wrapper.AsByte(() => MethodNumber,
            b => MethodNumber = b);
        // Counts and volumes go as raw bytes with no scaling, so each one is limited to 0 through
        // 255.
        wrapper.AsByte(() => SolventAPrewashes,
            b => SolventAPrewashes = b);
        wrapper.AsByte(() => SolventAPostwashes,
            b => SolventAPostwashes = b);
        wrapper.AsByte(() => SolventAWashVolume,
            b => SolventAWashVolume = b);
        wrapper.AsByte(() => SolventBPrewashes,
            b => SolventBPrewashes = b);
        wrapper.AsByte(() => SolventBPostwashes,
            b => SolventBPostwashes = b);
        wrapper.AsByte(() => SolventBWashVolume,
            b => SolventBWashVolume = b);
        wrapper.AsByte(() => SampleWashes,
            b => SampleWashes = b);
        wrapper.AsByte(() => SampleWashVolume,
            b => SampleWashVolume = b);
        wrapper.AsByte(() => PlungerTimes,
            b => PlungerTimes = b);
        wrapper.AsByte(() => PlungerVolume,
            b => PlungerVolume = b);
        // Raised only after a read, once all twelve fields are set, so handlers never see a
        // half-filled method.
        if (wrapper is ReaderWrapper) RaiseUpdated();
    }

    public AutoSamplerNumber Autosampler
    {
        get => _autoSampler;
        set => SetProperty(ref _autoSampler, value);
    }

    public byte MethodNumber
    {
        get => _methodNumber;
        set => SetProperty(ref _methodNumber, value);
    }

    public byte SolventAPrewashes
    {
        get => _solventAPrewashes;
        set => SetProperty(ref _solventAPrewashes, value);
    }

    public byte SolventAPostwashes
    {
        get => _solventAPostwashes;
        set => SetProperty(ref _solventAPostwashes, value);
    }

    public byte SolventAWashVolume
    {
        get => _solventAWashVolume;
        set => SetProperty(ref _solventAWashVolume, value);
    }

    public byte SolventBPrewashes
    {
        get => _solventBPrewashes;
        set => SetProperty(ref _solventBPrewashes, value);
    }

    public byte SolventBPostwashes
    {
        get => _solventBPostwashes;
        set => SetProperty(ref _solventBPostwashes, value);
    }

    public byte SolventBWashVolume
    {
        get => _solventBWashVolume;
        set => SetProperty(ref _solventBWashVolume, value);
    }

    public byte SampleWashes
    {
        get => _sampleWashes;
        set => SetProperty(ref _sampleWashes, value);
    }

    public byte SampleWashVolume
    {
        get => _sampleWashVolume;
        set => SetProperty(ref _sampleWashVolume, value);
    }

    public byte PlungerTimes
    {
        get => _plungerTimes;
        set => SetProperty(ref _plungerTimes, value);
    }

    public byte PlungerVolume
    {
        get => _plungerVolume;
        set => SetProperty(ref _plungerVolume, value);
    }

    public IPacket SelectPacket(IEnumerable<IPacket> source, Wrapper wrapper)
    {
        AutoSamplerNumber an = AutoSamplerNumber.Front;
        // Peeks at the autosampler byte and steps back one byte so Serialize reads it again; if
        // two methods are held for the same autosampler, the first in source wins, and null comes
        // back when none matches.
        wrapper.AsByte<byte>(() => 0, b => an = (AutoSamplerNumber)b);
        wrapper.Back(1);
        return source.OfType<AsMethodSetup23>().FirstOrDefault(p => p.Autosampler == an);
    }
}
